/*
 * Serves portal endpoints for a client's invoices. One gathers service invoices, product invoices
 * and receipts for a date range, together with two display flags from the portal settings of the
 * client's unit. The others produce a DANFE file name for a note or export XML. The DANFE and XML
 * actions log failures and return 500 with the message, while GetNotasCliente and PostGerarDanfe
 * let exceptions propagate.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class NotasFiscaisController : ApiController
    {
        [Authorize(Roles = "Portal")]
        public NotaFiscal.ObjNotasPortal GetNotasCliente(int cliCodigo, string dtInicial, string dtFinal)
        {
            NotaFiscal.ObjNotasPortal retorno = default(NotaFiscal.ObjNotasPortal);
            // Each date string is parsed again for every list with the current culture, so all
            // three queries use the same range. A string that cannot be parsed fails on the first
            // query.
            retorno.arrNFS = Models.V2.NotasFiscais.listarNFServicos(cliCodigo, Convert.ToDateTime(dtInicial), Convert.ToDateTime(dtFinal));
            retorno.arrNF = NotaFiscal.ListarNFProduto(cliCodigo, Convert.ToDateTime(dtInicial), Convert.ToDateTime(dtFinal));
            retorno.arrRecibos = new NotaFiscal().listarRecibos(cliCodigo, Convert.ToDateTime(dtInicial), Convert.ToDateTime(dtFinal));

            // The subquery selects the unit of the given client, so both flags come from that
            // unit's portal settings. cliCodigo is an int, so only digits are placed in the text.
            var whereClausureConfigUnidade = $"Uni_Codigo = (SELECT Unidade FROM Clientes Where CodCliente = { cliCodigo })";
            // ISNULL turns a null column into 'false', which Convert.ToBoolean reads as false.
            retorno.ocultaLink = Convert.ToBoolean(Funcoes.Pesquisa("ISNULL(ConPor_NfsOcultarLink, 'false')",
                "ConfiguracoesPortal",
                whereClausureConfigUnidade, 
                false));
            retorno.ocultaInfos = Convert.ToBoolean(Funcoes.Pesquisa("ISNULL(ConPor_NfsOcultarInfos, 'false')",
                "ConfiguracoesPortal",
                whereClausureConfigUnidade, 
                false));

            return retorno;
        }

        public string PostGerarDanfe(int cliCodigo, [FromBody] NotaFiscal objNotasFiscais)
        {
            // This route calls GerarDanfe directly, without the protocol check or error handling
            // of the api/portal/gerar-danfe action.
            return NotaFiscal.GerarDanfe(cliCodigo, objNotasFiscais);
        }

        /// <summary>
        /// Gerar a Danfe
        /// </summary>
        /// <param name="gerarDanfeParams">Parâmetros com o código do cliente e a nota fiscal</param>
        /// <returns>Nome do Arquivo a ser aberto.</returns>
        [Authorize(Roles = "Portal")]
        [Route("api/portal/gerar-danfe")]
        [HttpPost]
        public HttpResponseMessage GerarDanfe([FromBody] GerarDanfePortalParams gerarDanfeParams)
        {
            try
            {
                // A note with no protocol text is refused with 403 before any file is generated. A
                // null notaFiscal throws inside the try and returns 500.
                if (string.IsNullOrWhiteSpace(gerarDanfeParams.notaFiscal.notaProcNFE))
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Nota fiscal não possui protocolo, campo NotasFiscaisSaída.ProcNfe");

                var arquivoDANFE = NotaFiscal.GerarDanfe(gerarDanfeParams.cliCodigo, gerarDanfeParams.notaFiscal);
                // The body holds the file name returned by GerarDanfe, which the portal then
                // opens.
                return Request.CreateResponse(HttpStatusCode.OK, arquivoDANFE);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        public HttpResponseMessage PostBaixarXML([FromBody] NotaFiscal.ExportaXMLPortal objNotasFiscais)
        {
            try
            {
                // The listed XMLs and the client are passed together, and the resulting string is
                // returned as-is with 200.
                string aExportaXMLPortal = NotaFiscal.ExportaXML(objNotasFiscais.arrXml, objNotasFiscais.cliente);
                return Request.CreateResponse(HttpStatusCode.OK, aExportaXMLPortal);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// The portal's JSON body binds to these two public fields, so the client code and the note
        /// arrive in one object.
        /// </summary>
        public struct GerarDanfePortalParams
        {
            public int cliCodigo;
            public NotaFiscal notaFiscal;
        }
    }
}
