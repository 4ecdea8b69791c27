using Inside.Cryptography;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WebApiServiceMobile.Models.V2.IntegraDocs.Commands;
using WebApiServiceMobile.Models.V2.IntegraDocs.Constantes;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Documents behind the IntegraDocs links. The hash is HashBase64 of the three-character
    /// document type (TiposDocumento) followed by the identifier, as Inside.IntegraDocs.GerarLink
    /// builds it.
    /// </summary>
    public static class IntegraDocs
    {
        /// <summary>
        /// Runs on the request thread, since the slip generation reads HttpContext.Current.
        /// </summary>
        public static Task<List<DocumentoCommandResult>> ObterDocumentoAsync(string hash)
        {
            string texto = HashBase64.Decrypt(hash);
            string tipoDocumento = texto.Substring(0, 3);
            int identificador = Convert.ToInt32(texto.Substring(3));

            switch (tipoDocumento)
            {
                // The identifier is the spreadsheet (Planílha) that groups the installments.
                case TiposDocumento.BoletoIndividual:
                    return Task.FromResult(Boleto.GerarBoletoBancario(Boleto.ListaDadosBoleto(identificador)));

                // The identifier is the note's CodInterno in NotasFiscaisSaída.
                case TiposDocumento.NotaFiscalProduto:
                    return Task.FromResult(new List<DocumentoCommandResult> { NotaFiscal.GerarDanfeComXML(identificador, Funcoes.RetornaPastaPDF().TrimEnd('\\')) });

                default:
                    throw new Exception($"Tipo de documento {tipoDocumento} não disponível no IntegraDocs.");
            }
        }
    }
}
