/*
 * Exposes four HTTP endpoints for an integration that checks whether a client may open service
 * orders, lists a client's orders, shows one order's details and creates an order. Every action
 * first reads the request's "hash" header and returns 400 when it is missing or blank. It then
 * checks its own required inputs, builds a query or command object and awaits a handler created
 * for that one call. Results are wrapped in anonymous objects with sucess and message keys.
 * Exceptions thrown by the handlers are turned into HTTP status codes by each action's catch
 * blocks.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Linq;
using System.Net;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Controllers.CriarOsIntegracao.Exceptions;
using WebApiServiceMobile.Controllers.CriarOsWhatsapp.Exceptions;
using WebApiServiceMobile.Controllers.CriarOsIntegracao.Queries;
using WebApiServiceMobile.Controllers.CriarOsIntegracao.Commands;

namespace WebApiServiceMobile.Controllers.CriarOsIntegracao
{
    public class CriarOsIntegracaoController : ApiController
    {
        /// <summary>
        /// Looks up clients by document, by email or by both. Either one is enough, and when both
        /// are given both go into the query. This action has no catch-all block, so exception types
        /// not listed below propagate out of it.
        /// </summary>
        [HttpGet]
        [Route("api/CriarOsIntegracao/permite-abrir-os")]
        public async Task<IHttpActionResult> PermiteAbrirOrdemServicoAsync([FromUri] string documento = null, [FromUri] string email = null)
        {
            try
            {
                string hash = null;
                // TryGetValues returns false when the header is absent; when it is present, only
                // its first value is used and any repeated hash values are ignored.
                if (Request.Headers.TryGetValues("hash", out var values))
                {
                    hash = values.FirstOrDefault();
                }

                if (string.IsNullOrWhiteSpace(hash))
                {
                    return Content(HttpStatusCode.BadRequest, new { sucess = false, message = "É obrigatório informar o hash." });
                }

                // IsNullOrEmpty is used here, so a whitespace-only documento still counts as
                // supplied and goes on to the validity check below.
                if (string.IsNullOrEmpty(documento) && string.IsNullOrEmpty(email))
                {
                    return Content(HttpStatusCode.BadRequest, new { sucess = false, message = "É obrigatório informar o documento ou email." });
                }

                if (!string.IsNullOrEmpty(documento))
                {
                    // Only the document's format is checked, and only when one was given; email is
                    // passed on without any format check.
                    bool documentoValido = Clientes.CGCCPFValido(documento);

                    if (!documentoValido)
                    {
                        return Content(HttpStatusCode.BadRequest, new
                        {
                            sucess = false,
                            message = "Documento inválido, verifique e tente novamente"
                        });
                    }
                }

                var query = new ObterClientesQuery
                {
                    Documento = documento,
                    Email = email,
                    Hash = hash
                };

                var handler = new ObterClientesQueryHandler();
                var result = await handler.Handle(query);

                // An empty result is answered with 400 and "Nenhum registro encontrado.", not 404;
                // a 404 comes only from a NotFoundException thrown by the handler.
                if (!result.Any())
                {
                    return Content(HttpStatusCode.BadRequest, new { sucess = false, message = "Nenhum registro encontrado." });
                }

                // ToList puts the items into the response as a list; Any above has already
                // enumerated result once.
                var response = new
                {
                    items = result.ToList(),
                    sucess = true,
                    message = "Consulta realizada com sucesso."
                };

                return Content(HttpStatusCode.OK, response);
            }
            catch (NotFoundException ex)
            {
                // NotFoundException maps to 404. The company, inactive-client, default and
                // argument exceptions below all map to 400, with the exception's message as the
                // body text.
                return Content(HttpStatusCode.NotFound, new { sucess = false, message = ex.Message });
            }
            catch (EmpresaInvalidaException ex)
            {
                return Content(HttpStatusCode.BadRequest, new { sucess = false, message = ex.Message });
            }
            catch (ClienteInativoException ex)
            {
                return Content(HttpStatusCode.BadRequest, new { sucess = false, message = ex.Message });
            }
            catch (InadimplenciaException ex)
            {
                return Content(HttpStatusCode.BadRequest, new { sucess = false, message = ex.Message });
            }
            catch (ArgumentException ex)
            {
                return Content(HttpStatusCode.BadRequest, new { sucess = false, message = ex.Message });
            }
        }

        /// <summary>
        /// Lists a client's orders for one company. The four optional dates filter by opening and
        /// closing ranges. They are passed to the handler unchanged, and nothing here checks that a
        /// start date comes before its end date.
        /// </summary>
        [HttpGet]
        [Route("api/CriarOsIntegracao/obter-ordens-servico")]
        public async Task<IHttpActionResult> ObterOrdensServicoAsync(
            [FromUri] int codCliente,
            [FromUri] long codEmpresa,
            [FromUri] DateTime? dataAberturaInicio = null,
            [FromUri] DateTime? dataAberturaFim = null,
            [FromUri] DateTime? dataFechamentoInicio = null,
            [FromUri] DateTime? dataFechamentoFim = null)
        {
            try
            {
                string hash = null;
                if (Request.Headers.TryGetValues("hash", out var values))
                {
                    hash = values.FirstOrDefault();
                }

                if (string.IsNullOrWhiteSpace(hash))
                {
                    return Content(HttpStatusCode.BadRequest, new { sucess = false, message = "É obrigatório informar o hash." });
                }

                // Both codes must be positive; zero or a negative value returns 400 before any
                // query is built.
                if (codCliente <= 0 || codEmpresa <= 0)
                {
                    return Content(HttpStatusCode.BadRequest, new { sucess = false, message = "É obrigatório informar o CodCliente e CodEmpresa." });
                }

                var query = new ObterOrdensServicoQuery
                {
                    CodCliente = codCliente,
                    CodEmpresa = codEmpresa,
                    Hash = hash,
                    DataAberturaInicio = dataAberturaInicio,
                    DataAberturaFim = dataAberturaFim,
                    DataFechamentoInicio = dataFechamentoInicio,
                    DataFechamentoFim = dataFechamentoFim
                };

                var handler = new ObterOrdensServicoQueryHandler();
                var result = await handler.Handle(query);

                // Nothing checks result here, so whatever the handler returns, including an empty
                // collection, is sent with 200.
                var resultado = new
                {
                    items = result,
                    sucess = true,
                    message = "Consulta realizada com sucesso."
                };

                return Content(HttpStatusCode.OK, resultado);
            }
            catch (NotFoundException ex)
            {
                return Content(HttpStatusCode.NotFound, new { sucess = false, message = ex.Message });
            }
            catch (ArgumentException ex)
            {
                return Content(HttpStatusCode.BadRequest, new { sucess = false, message = ex.Message });
            }
            catch (Exception ex)
            {
                // Any other exception becomes a 500 with a fixed message and the exception's text
                // in details. This catch must stay last so the more specific catches above take
                // effect.
                return Content(
                    HttpStatusCode.InternalServerError,
                    new { sucess = false, message = "Erro ao buscar ordens de serviço.", details = ex.Message }
                );
            }
        }

        /// <summary>
        /// Returns one order's details, identified by planilha. When empresa is omitted it is
        /// passed to the handler as null.
        /// </summary>
        [HttpGet]
        [Route("api/CriarOsIntegracao/detalhar-ordem-servico")]
        public async Task<IHttpActionResult> DetalharOrdemServicoAsync(
            [FromUri] long planilha,
            [FromUri] int? empresa = null)
        {
            try
            {
                string hash = null;
                if (Request.Headers.TryGetValues("hash", out var values))
                {
                    hash = values.FirstOrDefault();
                }

                if (string.IsNullOrWhiteSpace(hash))
                {
                    return Content(HttpStatusCode.BadRequest, new { sucess = false, message = "É obrigatório informar o hash." });
                }

                if (planilha <= 0)
                {
                    return Content(HttpStatusCode.BadRequest, new { sucess = false, message = "É obrigatório informar a planilha." });
                }

                var query = new DetalharOrdemServicoQuery
                {
                    Planilha = planilha,
                    Empresa = empresa,
                    Hash = hash
                };

                var handler = new DetalharOrdemServicoQueryHandler();
                var result = await handler.Handle(query);

                // The payload key here is data, not items as in the list endpoints.
                var response = new
                {
                    data = result,
                    sucess = true,
                    message = "Detalhes da ordem de serviço obtidos com sucesso."
                };

                return Content(HttpStatusCode.OK, response);
            }
            catch (NotFoundException ex)
            {
                return Content(HttpStatusCode.NotFound, new { sucess = false, message = ex.Message });
            }
            catch (ArgumentException ex)
            {
                return Content(HttpStatusCode.BadRequest, new { sucess = false, message = ex.Message });
            }
            catch (Exception ex)
            {
                return Content(
                    HttpStatusCode.InternalServerError,
                    new { sucess = false, message = "Erro ao obter detalhes da ordem de serviço.", details = ex.Message }
                );
            }
        }

        /// <summary>
        /// Creates an order from a JSON body. When the body is missing, command is null, so the
        /// property access in the check below throws and the final catch answers 500.
        /// </summary>
        [HttpPost]
        [Route("api/CriarOsIntegracao/criar-os")]
        public async Task<IHttpActionResult> CriarOrdemServicoAsync([FromBody] AbrirOrdemServicoIntegracaoCommand command)
        {
            try
            {
                string hash = null;
                if (Request.Headers.TryGetValues("hash", out var values))
                {
                    hash = values.FirstOrDefault();
                }

                if (string.IsNullOrWhiteSpace(hash))
                {
                    return Content(HttpStatusCode.BadRequest, new { sucess = false, message = "É obrigatório informar o hash." });
                }

                // The type's string form must be non-empty and both codes must be positive;
                // otherwise the action returns 400 before the handler runs.
                if (string.IsNullOrEmpty(command.Tipo.ToString()) ||
                    command.CodEmpresa <= 0 ||
                    command.CodCliente <= 0)
                {
                    return Content(HttpStatusCode.BadRequest, new { sucess = false, message = "É obrigatório informar o tipo da OS, empresa e cliente." });
                }

                // The header value overwrites any Hash sent in the body, so the handler always
                // sees the header's hash.
                command.Hash = hash;

                var handler = new AbrirOrdemServicoIntegracaoCommandHandler();
                var result = await handler.Handle(command);

                // Success returns 201 Created with the order number, internal code and planilha
                // taken from the handler's result; no message key is included.
                return Content(HttpStatusCode.Created, new
                {
                    sucess = true,
                    numeroOrdem = result.Ordem,
                    codInterno = result.CodInterno,
                    planilha = result.Planilha
                });
            }
            catch (NotFoundException ex)
            {
                return Content(HttpStatusCode.NotFound, new { sucess = false, message = ex.Message });
            }
            catch (EmpresaInvalidaException ex)
            {
                return Content(HttpStatusCode.BadRequest, new { sucess = false, message = ex.Message });
            }
            catch (ClienteInativoException ex)
            {
                return Content(HttpStatusCode.BadRequest, new { sucess = false, message = ex.Message });
            }
            catch (InadimplenciaException ex)
            {
                return Content(HttpStatusCode.BadRequest, new { sucess = false, message = ex.Message });
            }
            catch (ArgumentException ex)
            {
                return Content(HttpStatusCode.BadRequest, new { sucess = false, message = ex.Message });
            }
            catch (Exception ex)
            {
                // Unlike the list and detail actions, this 500 body carries the raw exception text
                // as message, with no fixed text and no details key.
                return Content(HttpStatusCode.InternalServerError, new { sucess = false, message = ex.Message });
            }
        }
    }
}
