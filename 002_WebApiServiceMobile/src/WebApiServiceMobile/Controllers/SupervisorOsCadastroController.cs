/*
 * Supervisor endpoints for opening service orders: searching clients, gathering the data for the
 * new-order form, registering the order, and rescheduling an existing one. The work is done by
 * static SupervisorOsCadastro methods and a few other models, and the controller only wraps it
 * into HTTP responses. Failures become a 500 response carrying the exception message.
 * EditarAgendamentoAsync also uses the response status to signal which of two outcomes the command
 * handler produced.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;
using WebApiServiceMobile.EditarAgendamento;

namespace WebApiServiceMobile.Controllers
{
    public class SupervisorOsCadastroController : ApiController
    {
        [HttpGet]
        [Authorize]
        public HttpResponseMessage RetornaClientesNovaOS(string filtro, int unidade, int paginacao, string usuario)
        {
            try
            {
                // Filtering, paging and any user-based restriction happen inside RetornaClientes.
                // The list it returns becomes the 200 body.
                return this.Request.CreateResponse(
                    HttpStatusCode.OK, SupervisorOsCadastro.RetornaClientes(filtro, unidade, paginacao, usuario)
                );
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [HttpGet]
        [Authorize]
        public HttpResponseMessage RetornaDadosCadastroOS(int unidade, int codGetec, string usuario)
        {
            try
            {
                // RetornaValidacoesOS receives the empty object and returns the one that is used
                // afterwards. It must run first, because the lines after it overwrite the list
                // fields on that returned object.
                var dadosRet = new SupervisorOsCadastro.DadosCadastroNovaOS();

                dadosRet = SupervisorOsCadastro.RetornaValidacoesOS(dadosRet, unidade);
                dadosRet.listaChecklist = SupervisorOsCadastro.RetornaCheckList(unidade);
                dadosRet.listaDefeito = SupervisorOsCadastro.RetornaDefeitosOS(unidade);
                dadosRet.listaOperacao = SupervisorOsCadastro.RetornaOperacoes();
                dadosRet.listaOrigem = SupervisorOsCadastro.RetornaOrigens();
                // The technician list is keyed by codGetec rather than by unidade, unlike most
                // lookups here.
                dadosRet.listaTecnicos = Models.V2.Supervisor.ListaTecnicosPorGetec(codGetec);
                dadosRet.listaObservacoesOS = SupervisorOsCadastro.RetornaObservacoesOS(unidade);
                dadosRet.abreOSMonitoramento = SigmaCloudOS.ValidaAberturaMonitoramento(unidade);
                // Units for the technician are looked up from the usuario string, not from
                // unidade.
                dadosRet.listUnidadeTecnico = SupervisorOsCadastro.ListaUnidadesTecnico(usuario);

                return this.Request.CreateResponse(HttpStatusCode.OK, dadosRet);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }
              
        [HttpPut]
        [Authorize]
        public HttpResponseMessage CadastraNovaOrdemServico([FromBody] SupervisorOsCadastro ordem, bool abreOSMonitoramento)
        {
            try
            {
                var dadosRet = new SupervisorOsCadastro.OsCadastroCommand();

                // The abreOSMonitoramento query flag is passed through with the body, and whatever
                // CadastraOS returns becomes the 200 body.
                dadosRet = SupervisorOsCadastro.CadastraOS(ordem, abreOSMonitoramento);

                return this.Request.CreateResponse(HttpStatusCode.OK, dadosRet);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Attribute routing fixes this path. planilhaOs and numOs come from the query and the
        /// command from the body.
        /// </summary>
        [HttpPut]
        [Authorize]
        [Route("api/SupervisorOsCadastro/EditarAgendamento")]
        public async Task<HttpResponseMessage> EditarAgendamentoAsync(
                long planilhaOs,
                long numOs,
                [FromBody] EditarAgendamentoCommand command
            )
        {
            try
            {
                // The log entry uses the method name as its category and records only numOs.
                LogHandler.WriteAlertLog(
                        $"Realizando o reagendamento da OS {numOs}",
                        nameof(EditarAgendamentoAsync)
                    );

                var handler = new EditarAgendamentoCommandHandler();

                var result = await handler.Handle(command, planilhaOs, numOs);

                // When the handler reports that a release was generated, the reply is 202 with a
                // "liberacao" property. Otherwise it is 200 with "agendamento". Clients tell the
                // outcomes apart by status code and property name.
                if (result.LiberacaoGerada)
                {
                    return this.Request.CreateResponse(
                            HttpStatusCode.Accepted,
                            new
                            {
                                liberacao = result.Valor 
                            }
                        );
                }

                return this.Request.CreateResponse(
                        HttpStatusCode.OK,
                        new
                        {
                            agendamento = result.Valor
                        }
                    );
            }
            catch (Exception e)
            {
                // Exceptions from the handler return 500 with the message and are not written to
                // the error log, unlike the other actions here.
                return this.Request.CreateResponse(
                        HttpStatusCode.InternalServerError,
                        e.Message
                    );
            }
        }
    }
}
