/*
 * Value struct holding one seller action record: its codes, separate DateTime fields for date,
 * time and duration, and decimal totals. As a struct, it is copied whole on assignment.
 */
using System;
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    public struct AcaoVendedor
    {
        public int codAcaoDeVenda;
        public int codProspect;
        public int numOrcamento;
        public DateTime data;
        public DateTime hora;
        public DateTime duracao;        
        public decimal totalProdutos;
        public decimal totalServicos;
        public decimal totalRecorrentes;
        public decimal totalOrcamentos;
        public decimal valorComodato;
    }
}
