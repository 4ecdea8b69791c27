/*
 * Per-technician workload summary: counts of late and open orders, the lists of those orders, and
 * the latest notification and position times. Nothing here keeps numOSsAtrasadas equal to
 * ossAtrasadas.Count, so whoever fills the struct must set both.
 */
using System.Collections.Generic;
using System;



namespace WebApiServiceMobile.Models.V2
{
    public struct Tecnicos
    {
        public int codCliente;

        public string nomeCliente;

        public int numOSsAtrasadas;

        public int numOSsAbertas;

        public string ordem;

        public int clienteOS;

        public string nomeClienteOS;

        public string statusOS;

        public string tipoNotifica;

        public System.DateTime ultimaNotifica;

        public System.DateTime ultimaPosicao;

        public List<OSsTecnicos> ossAtrasadas;

        public List<OSsTecnicos> ossAbertas;

        public int geCom;


    }

}
