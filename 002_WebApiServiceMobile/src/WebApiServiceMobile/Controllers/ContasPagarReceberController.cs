/*
 * Serves a portal client's duplicatas and the Pix QR code for one of them. Each action builds a
 * new DuplicatasCliente and delegates to it. All three actions require the Portal role and turn
 * exceptions into a logged 500 carrying the message. The Pix action chains a bank lookup, checks
 * that answer 403, and a call to InBoleto.GetPix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using static DuplicatasCliente;

namespace WebApiServiceMobile.Controllers
{
    public class ContasPagarReceberController : ApiController
    {
        // Obtém uma lista de duplicatas de um cliente
        [Authorize(Roles = "Portal")]
        public HttpResponseMessage GetDuplicatasCliente(int cliCodigo, Nullable<DateTime> dataInicial = null, Nullable<DateTime> dataFinal = null, Boolean somenteDuplicatasPendentes =  true)
        {
            try
            {
                        List<DuplicatasCliente> lista = new DuplicatasCliente().ListarDuplicatas(cliCodigo, dataInicial, dataFinal, somenteDuplicatasPendentes);
                return Request.CreateResponse(HttpStatusCode.OK, lista);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Portal")]
        [Route("api/lista-boletos")]
        [HttpGet]
        public HttpResponseMessage BuscarBoletosCliente(
            int codigoCliente,
            string situacao = "todas",
            Nullable<DateTime> dataInicial = null,
            Nullable<DateTime> dataFinal = null
        )
        {
            try
            {
                // situacao is lowercased before the check, so values such as Em Aberto or PAGAS
                // pass, while something like abertas gets 403 before any query runs.
                // BuscarDuplicatas still receives the original casing, and a null situacao throws
                // into the 500 path.
                if (!(new[] { "pagas", "em aberto", "todas" }).Contains(situacao.ToLower()))
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Situação inválida, deve ser informado o status 'Todas', 'Pagas' ou 'Em Aberto'");
                }

                List<DuplicatasCliente> lista = new DuplicatasCliente().BuscarDuplicatas(codigoCliente, situacao, dataInicial, dataFinal);

                return Request.CreateResponse(HttpStatusCode.OK, lista);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Portal")]
        [Route("api/boleto/pix")]
        [HttpGet]
        public HttpResponseMessage BuscarPixPorDuplicata(int codInternoDuplicata)
        {
            try
            {
                // Looks up the bank data and credentials of the duplicata identified by its
                // internal code.
                BuscarDuplicataPixResult banco = new DuplicatasCliente().BuscarDuplicataPix(codInternoDuplicata);

                // Only codBanco 900 is accepted; any other bank returns 403 before the credentials
                // are examined.
                if (banco.codBanco != 900)
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Banco não homologado para geração do pix");
                }

                // credencial, chave and iDUnicoPJ must all be non-blank, because they are exactly
                // the arguments GetPix receives.
                if (
                    string.IsNullOrWhiteSpace(banco.credencial) ||
                    string.IsNullOrWhiteSpace(banco.chave) ||
                    string.IsNullOrWhiteSpace(banco.iDUnicoPJ))
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Não foi possível buscar as informações da duplicata");
                }

                string qrcodePix = WebApiServiceMobile.Models.Inboleto.InBoleto.GetPix(banco.iDUnicoPJ, banco.credencial, banco.chave);

                // A blank QR code from GetPix also counts as failure and returns 403. On success,
                // the QR code string is the 200 body.
                if (string.IsNullOrWhiteSpace(qrcodePix))
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Não foi possível obter o QRCODE do boleto, tente novamente mais tarde");
                }

                return Request.CreateResponse(HttpStatusCode.OK, qrcodePix);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
