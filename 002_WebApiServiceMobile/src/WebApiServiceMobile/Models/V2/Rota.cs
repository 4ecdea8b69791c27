/*
 * Describes a technician's route: start and end points and company location as text, status, start
 * time and the route's service orders. Coordinates are strings here, unlike the double fields in
 * OSsTecnicos, so consumers must parse them. Copies of a Rota share the ossRota list.
 */
using System.Collections.Generic;
using System;

namespace WebApiServiceMobile.Models.V2
{
    public struct Rota
    {
        public int codRota;

        public int codTecnico;

        public string osNaoConcluidaRotaAnterior;

        public string descricao;

        public string coordsInicio;

        public string coordsFim;
        
        public string rotaAPartir;
        
        public string pontoPartidaDesc;
        
        public string pontoFinalDesc;

        public string latitudeEmpresa;

        public string longitudeEmpresa;

        public string enderecoEmpresa;

        public string enderecoInicialDesc;

        public string enderecoFinalDesc;

        public string status;

        public string nomeTecnico;

        public List<OSs> ossRota;

        public DateTime inicioRota;

        public Tecnico tecnico;

        public int unidade;
    }
}
