/*
 * Carries the fields of a Mittu bank slip record. retornaDescontos fills the single discount from
 * the client's settings in the Clientes table and from the slip's value and due date. Percentages
 * and the nominal value are kept as strings, while vlJuros, vlMulta and vlDesconto1 are decimals.
 */
using System;
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    public class MittuDados
    {
        public string nuCPFCNPJ;
        public string filialCPFCNPJ;
        public string ctrlCPFCNPJ;
        public int cdTipoAcesso;
        public int cdTipoContrato;
        public int nuSequenciaContrato;
        public int idProduto;
        public string nuNegociacao;
        public int cdBanco;
        public int tpRegistro;
        public int cdProduto;
        public string nuTitulo;
        public string nuCliente;
        public string dtEmissaoTitulo;
        public string dtVencimentoTitulo;
        public int tpVencimento;
        public string vlNominalTitulo;
        public int cdEspecieTitulo;
        public string tpProtestoAutomaticoNegativacao;
        public string prazoProtestoAutomaticoNegativacao;
        public string controleParticipante;
        public string cdPagamentoParcial;
        public string percentualJuros;
        public decimal vlJuros;
        public int qtdeDiasJuros;
        public string percentualMulta;
        public decimal vlMulta;
        public int qtdeDiasMulta;
        public string nomePagador;
        public string logradouroPagador;
        public string nuLogradouroPagador;
        public string complementoLogradouroPagador;
        public string cepPagador;
        public string complementoCepPagador;
        public string bairroPagador;
        public string municipioPagador;
        public string ufPagador;
        public int cdIndCpfcnpjPagador;
        public string nuCpfcnpjPagador;
        public string endBravezaicoPagador;
        public string percentualDesconto1;
        public decimal vlDesconto1;
        public DateTime dataLimiteDesconto1;

        /// <summary>
        /// The discount is filled only when the client's SemDescontoBoleto value converts to false.
        /// Otherwise the fields keep their previous values. Returns this, so the call can be
        /// chained.
        /// </summary>
        internal WebApiServiceMobile.Models.V2.MittuDados retornaDescontos(Boleto boleto, decimal percentualDesconto)
        {
            // Both lookups use the slip's client code. The discount block runs only when
            // SemDescontoBoleto converts to false.
            if (!Convert.ToBoolean(Funcoes.Pesquisa("SemDescontoBoleto", "Clientes", $"CodCliente={boleto.cedCodigoDoCliente}", false)))
            {
                var numero = Convert.ToDecimal(Funcoes.Pesquisa("PercDescontoBoleto", "Clientes", $"CodCliente={boleto.cedCodigoDoCliente}", false));
                // The client's own percentage wins. The argument is used only when the client's
                // percentage is zero and the argument is positive. When both are zero, the else
                // branch still runs and sets a zero discount.
                if (numero == 0m && percentualDesconto > 0m)
                {
                    percentualDesconto1 = Bancos.Mittu.formataJurosMittu(percentualDesconto);
                    // The amount is the slip value times the percentage over 100: a slip of 200 at
                    // 5 percent gives 10.
                    vlDesconto1 = (boleto.bolValor * percentualDesconto) / 100;
                }
                else
                {
                    percentualDesconto1 = Bancos.Mittu.formataJurosMittu(numero);
                    vlDesconto1 = (boleto.bolValor * numero) / 100;
                }

                // The discount stays valid up to the slip's due date.
                dataLimiteDesconto1 = boleto.bolDataVencimento;
            }

            return this;
        }
    }
}
