/*
 * Shape of each boleto returned by ConsultarBoletosQueryHandler, filled from one receivables row
 * plus the related Boleto record.
 */
using System;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers.ConsultarBoletos.Dtos
{
    public class DadosBoletoDto
    {
        public int Cliente { get; set; }
        public String NossoNumero { get; set; }
        public DateTime DataEmissao { get; set; }
        public String Numero { get; set; }
        public DateTime Vencimento { get; set; }
        public decimal ValorDuplicata { get; set; }
        public decimal Saldo { get; set; }
        public decimal ValorAtualizado { get; set; }
        public String NomeFormaPagto { get; set; }
        public int Atraso { get; set; }
        public int CodBanco { get; set; }
        /// <summary>
        /// Depends on the bank code, the portal flag, and whether the due date has passed; the
        /// handler computes it.
        /// </summary>
        public bool Registrado { get; set; }
        public string LinhaDigitavel { get; set; }
        public string EventosDuplicata { get; set; }
        /// <summary>
        /// Full slip data from Boleto.ListaDadosBoleto; its logo bytes are cleared before a DTO is
        /// added to the result.
        /// </summary>
        public Boleto Boleto { get; set; }
        public bool DupProtestada { get; set; }
        public String LinkBoleto { get; set; }
        public String IdInBoleto { get; set; }
    }
}
