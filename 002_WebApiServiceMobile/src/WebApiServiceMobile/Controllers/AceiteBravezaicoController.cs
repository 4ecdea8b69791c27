/*
 * Exposes HTTP endpoints for digital acceptances. Each action reads its input from the route,
 * query, body or a multipart form, logs the call, and hands the work to static `AceiteDigital`
 * members or to a command handler. It then maps the outcome or a caught exception to a status code
 * with a plain message body. The controller keeps no state between requests. Some actions have
 * attribute routes, while the rest rely on conventional routing. Status codes differ by action:
 * the same kind of failure can come back as 200, 300, 400, 403 or 500 depending on the endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using WebApiServiceMobile.Models;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using WebApiServiceMobile.Exceptions;
using System.Reflection;
using WebApiServiceMobile.Handlers;
using System.IO;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class AceiteBravezaicoController : ApiController
    {
        [HttpGet]
        public async Task<HttpResponseMessage> ValidaAceite(string link)
        {
            // The lookup result is read without a null check, so a missing acceptance comes back
            // as an object whose `codigo` is 0, not as null.
            AceiteDigital aceite = await AceiteDigital.RetornaDadosAceite(link);

            if (aceite.codigo == 0)
            {
                return this.Request.CreateResponse(HttpStatusCode.NoContent, "Aceite não Encontrado");
            }
            else
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, aceite);
            }
        }
        
        [HttpPost]
        [Authorize(Roles = "Portal")]
        [Route("api/aceite/reenviar-email-testemunhas")]
        public async Task<HttpResponseMessage> ReenviarEmailsAsync([FromBody] AceiteDigital.ReenviarEmailTestemunhaCommand command)
        {
            // The command's fields are passed through unchanged, and whatever the static method
            // returns is serialized as the 200 body.
            var result = await AceiteDigital.ReenviarAceiteTestemunhaAsync(
                command.CodigoAceite,
                command.Assunto,
                command.Anexos,
                command.TextoCabecalho,
                command.Usuario);

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpPost]
        public async Task<HttpResponseMessage> GravarNovoAceiteDigital([FromBody] AceiteDigital.AceiteDigitalCommand aceite)
        {
            try
            {
                LogHandler.WriteAlertLog($"CreateAceite(cod cli aceite: {aceite.cliCodigo})", "AceiteBravezaico");

                // A null attachment list becomes an empty list and a null user becomes an empty
                // string before saving. `textoCabecalho` is passed as received, and the whole
                // command is passed too.
                var json = await AceiteDigital.SalvarNovoAceiteDigital(
                    aceite.anexos ?? new List<string>(),
                    aceite.textoCabecalho,
                    aceite.usuario ?? string.Empty, 
                    aceite);

                return Request.CreateResponse(HttpStatusCode.OK, json);
            }
            catch(AceiteDigitalException ex)
            {
                LogHandler.WriteErrorLog(nameof(GravarNovoAceiteDigital), $"{ex.Message}", "AceiteBravezaico");
                return Request.CreateResponse(HttpStatusCode.OK, ex.Message);
                // No lugar de retornar um BAD REQUEST, retorna um ok com mensagem para evitar perda de requisições
            }
            catch (AceiteDigitalContratoExistenteException ex)
            {
                // This handler is reached only for the existing-contract exception type. It
                // answers 300 so the caller can tell this case apart from the 200 used for other
                // acceptance errors.
                LogHandler.WriteErrorLog(nameof(GravarNovoAceiteDigital), $"{ex.Message}", "AceiteBravezaico");
                return Request.CreateResponse(HttpStatusCode.MultipleChoices, ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure, including null-reference errors from a missing body, ends
                // here as a 500 carrying the exception message.
                LogHandler.WriteErrorLog(nameof(GravarNovoAceiteDigital), $"{ex.Message}", "AceiteBravezaico");
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [HttpGet]
        [Authorize(Roles = "Portal")]
        [Route("api/ListaAceiteBravezaicoCliente")]
        [Obsolete("Portal legado, criado nova rota")]
        public HttpResponseMessage ListaAceitesCliente(int codCliente, string dtInicial, string dtFinal, string status = null)
        {
            try
            {
                LogHandler.WriteAlertLog($"ListaAceitesCliente({codCliente},{dtInicial},{dtFinal}, {status})", MethodBase.GetCurrentMethod().Name);

                // `Convert.ToDateTime` parses with the server's current culture. A null date
                // string yields `DateTime.MinValue`, while an unparsable one throws
                // `FormatException` and reaches the 500 handler.
                var retorno = AceiteDigital.ListaAceitesCliente(codCliente, Convert.ToDateTime(dtInicial), Convert.ToDateTime(dtFinal), status);

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [HttpGet]
        [Authorize(Roles = "Portal")]
        [Route("api/portal/lista-aceite-bravezaico")]
        public HttpResponseMessage RetornaListaAceitesCliente(int codCliente, string dtInicial, string dtFinal, string status)
        {
            try
            {
                LogHandler.WriteAlertLog($"RetornaListaAceitesCliente({codCliente},{dtInicial},{dtFinal}, {status})", MethodBase.GetCurrentMethod().Name);
                // The allowed values are lowercase and the input is lowercased before the check,
                // so "Ambos" and "AMBOS" both pass. A null status throws on `ToLower` and ends as
                // a 500, not as the 403 below.
                var statusPermitidos = new[] { "pendentes", "autorizados", "ambos" };

                if (!statusPermitidos.Contains(status.ToLower()))
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Status inválido, deve ser informado o status 'Ambos', 'Pendentes' ou 'Autorizados'");
                }

                // The status is forwarded in its original casing, not the lowercased form used for
                // validation.
                var retorno = AceiteDigital.BuscarAceitesDigitaisCliente(codCliente, Convert.ToDateTime(dtInicial), Convert.ToDateTime(dtFinal), status);

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [HttpPost]
        public async Task<HttpResponseMessage> GravarRespostaAceite([FromBody] AceiteDigital aceite, bool aprovado)
        {
            try
            {
                LogHandler.WriteAlertLog($"GravarRespostaAceite(cod aceite: {aceite.codigo})", MethodBase.GetCurrentMethod().Name);

                // The approval decision comes from the query string and the acceptance from the
                // body. The boolean the static method returns is sent back as is.
                bool result = await AceiteDigital.GravarRespostaAceiteAsync(aceite, aprovado);

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Unlike most actions here, any exception in this one is reported as 400 rather
                // than 500.
                return Request.CreateResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        [HttpPost]
        public HttpResponseMessage CancelarAceite([FromBody] AceiteDigital aceite, string usuario, string motivo)
        {
            try
            {
                HttpResponseMessage httpResponseMessage = null;
                LogHandler.WriteAlertLog($"CancelarAceite(cod aceite: {aceite.codigo})", MethodBase.GetCurrentMethod().Name);

                // A false result is treated as a caller error and answered with 400. Exceptions
                // thrown during cancellation become 500.
                bool result = AceiteDigital.CancelarAceite(aceite, usuario, motivo);

                if (result)
                {
                    httpResponseMessage = Request.CreateResponse(HttpStatusCode.OK, "Aceite cancelado com sucesso!");
                }
                else
                {
                    httpResponseMessage = Request.CreateResponse(HttpStatusCode.BadRequest, "Não foi possível cancelar o aceite! Verifique os parametros enviados.");

                }
                return httpResponseMessage;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [HttpPost]
        public async Task<HttpResponseMessage> RetornaCertificado(string link, bool enviarEmail)
        {
            try
            {
                LogHandler.WriteAlertLog($"RetornaCertificado({link},{enviarEmail})", MethodBase.GetCurrentMethod().Name);

                // The same link lookup as `ValidaAceite` is used, with `enviarEmail` forwarded,
                // and a `codigo` of 0 again means not found.
                AceiteDigital aceite = await AceiteDigital.RetornaDadosAceite(link, false, 0, enviarEmail);
                

                if (aceite.codigo == 0)
                {
                    return this.Request.CreateResponse(HttpStatusCode.NoContent, "Aceite não Encontrado");
                }

                // Events are fetched by the acceptance's numeric code, so they need the lookup
                // above to have succeeded first.
                var eventos = AceiteDigital.RetornaEventosAceite(aceite.codigo, null, null);
                // The HTML is built once and reused for both the email and the response body.
                string html = await AceiteDigital.CriaCertificadoAceite(aceite, eventos, null, null, enviarEmail);

               
                if (enviarEmail)
                {
                    // The email goes to the acceptance's own address only when `enviarEmail` is
                    // true. If sending throws, the request ends as a 500 even though the
                    // certificate was already built.
                    await AceiteDigitalEmail.EnviarEmailAceite("CERTIFICADO", $"Aceite Digital Aprovado!!!<br><br>{html}", aceite.email, aceite.unidade, aceite.tipo, null, null, aceite);
                }

                // Only the response copy is reshaped. For example, "max-width:600px" becomes
                // "width:600px" and each newline becomes <br>, while the emailed HTML keeps the
                // original markup.
                return Request.CreateResponse(HttpStatusCode.OK, html.Replace("max-width", "width").Replace("\n", "<br>"));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }


        }

        [HttpPost]
        public HttpResponseMessage GravaUsuarioAceite([FromBody] AceiteDigital aceite, string usuario)
        {
            try
            {
                LogHandler.WriteAlertLog($"GravaUsuarioAceite(cod aceite {aceite.codigo}, {usuario})", MethodBase.GetCurrentMethod().Name);

                // The body's link and `orcCodigo` identify the record here, not `codigo`, which is
                // used only in the log line.
                bool response = AceiteDigital.GravaUsuarioAceite(usuario, aceite.link, aceite.orcCodigo);

                if (response)
                {
                    return this.Request.CreateResponse(HttpStatusCode.OK, response);
                }

                // A false result is returned as a 500 whose body is simply false.
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, response);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }

        }

        [HttpPost]
        [Route("api/AceiteBravezaico/UploadFoto")]
        public async Task<HttpResponseMessage> AdicionarFotoAssinaturaAsync()
        {
            // Verifica se o conteúdo é multipart/form-data
            if (!Request.Content.IsMimeMultipartContent())
            {
                // Non-multipart requests are rejected before the body is read, so nothing is
                // buffered for them.
                return Request.CreateErrorResponse(HttpStatusCode.UnsupportedMediaType, "A requisição deve ser multipart/form-data");
            }

            try
            {
                // Leitura do arquivo multipart/form-data
                var provider = new MultipartMemoryStreamProvider();
                // `MultipartMemoryStreamProvider` buffers every part in memory, so the whole
                // upload is held in RAM while the action runs.
                await Request.Content.ReadAsMultipartAsync(provider);

                // Parts are matched by their Content-Disposition name with surrounding quotes
                // removed. The match is exact and case-sensitive, and the first matching part
                // wins. A part with no Content-Disposition header makes this lambda throw, which
                // ends in the 500 handler.
                var fileContent = provider.Contents.FirstOrDefault(x =>
                    x.Headers.ContentDisposition.Name.Trim('"') == "Arquivo");

                if (fileContent == null)
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Arquivo não encontrado");

                byte[] conteudoArquivo = await fileContent.ReadAsByteArrayAsync();
                // The original file name is null when the part has no filename parameter, and it
                // is passed on that way.
                string nomeArquivoOriginal = fileContent.Headers.ContentDisposition.FileName?.Trim('"');

                var codAceiteContent = provider.Contents.FirstOrDefault(x =>
                    x.Headers.ContentDisposition.Name.Trim('"') == "CodAceite");

                if (codAceiteContent == null)
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "CodAceite não encontrado");

                string codAceiteStr = await codAceiteContent.ReadAsStringAsync();
                // A missing or non-numeric `CodAceite` is a 400, so a negative value such as "-5"
                // still parses and goes on to the handler.
                if (!int.TryParse(codAceiteStr, out var codAceite))
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "CodAceite inválido");

                // Opcional: CodTestemunha
                int codTestemunha = 0;
                // `CodTestemunha` is optional. It stays 0 when the part is absent or blank, and
                // only a present, non-numeric value is rejected.
                var codTestemunhaContent = provider.Contents.FirstOrDefault(x =>
                    x.Headers.ContentDisposition.Name.Trim('"') == "CodTestemunha");

                if (codTestemunhaContent != null)
                {
                    string codTestemunhaStr = await codTestemunhaContent.ReadAsStringAsync();
                    if (!string.IsNullOrWhiteSpace(codTestemunhaStr))
                    {
                        if (!int.TryParse(codTestemunhaStr, out var codTesteTmp))
                            return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "CodTestemunha inválido");

                        codTestemunha = codTesteTmp;
                    }
                }

                var command = new SalvarAssinaturaFotoCommand
                {
                    CodAceite = codAceite,
                    CodTestemunha = codTestemunha,
                    ConteudoArquivo = conteudoArquivo,
                    NomeArquivoOriginal = nomeArquivoOriginal
                };

                // The handler performs the actual save. Any exception it throws becomes a 500 with
                // an "Erro ao processar upload" prefix, and unlike the other actions this one
                // writes no error log.
                await new SalvarAssinaturaFotoCommandHandler().Handle(command);

                return Request.CreateResponse(HttpStatusCode.OK, new { Mensagem = "Foto da assinatura salva com sucesso", CodAceite = codAceite });
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, $"Erro ao processar upload: {ex.Message}");
            }
        }

        [HttpGet]
        [Authorize(Roles = "Portal")]
        public async Task<HttpResponseMessage> ObterDocumentoAceite(int codigoAceite)
        {
            try
            {
                // The unit tied to the acceptance decides where the document lives, so the lookup
                // must come before choosing a source.
                var unidade = Unidade.BuscarUnidadePorAceiteDigital(codigoAceite);
                var arquivoPortal = new ArquivoPortal();
                string urlArquivo;

                // When S3 is active the URL comes from an async S3 call, otherwise from a
                // synchronous local lookup. Either way the caller receives a string.
                urlArquivo = unidade.S3Ativo
                    ? await arquivoPortal.ObterArquivoTemporarioAceiteDigitalS3(codigoAceite, unidade)
                    : arquivoPortal.ObterArquivoTemporarioAceiteDigitalLocal(codigoAceite);

                return Request.CreateResponse(HttpStatusCode.OK, urlArquivo);
            }
            catch (FileNotFoundException fnfEx)
            {
                // A missing file is reported as 403 with the exception message. This handler must
                // stay above the general one, or the 500 handler would catch it first.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, fnfEx.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.Forbidden, fnfEx.Message);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }

}
