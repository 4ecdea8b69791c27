using Inside.Service.Commons;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.PortalDoCliente;
using static WebApiServiceMobile.Models.PortalDoCliente.NotificacoesPortal;

namespace WebApiServiceMobile.Controllers.PortalDoCliente
{
    public class NotificacoesPortalController : ApiController
    {
        const string CHAVE_MESSAGE_HUB = "QuemAtualizaOMessageHub";

        /// <summary>
        /// <para>Método responsável por enviar uma notificação para o cliente específico</para>
        /// <para>O cliente deve estar logado no portal para receber as notificações em tempo real</para>
        /// <para>Caso seja um novo cliente, a notificação ficará salva no banco de dados, para recebe-las deve solicitar o retorno desse método passando o código do cliente</para>
        /// </summary>
        /// <param name="params">
        /// <para>codigoCliente = código do cliente de destino</para>
        /// <para>titulo = Título da notificação</para>
        /// <para>descricao = Descrição da notificação</para>
        /// <para>tela = Nome da tela em que a notificação deve ser exibida</para>
        /// </param>
        [Authorize(Roles = "Portal")]
        [Route("api/portal/enviar-notificacao-cliente")]
        [HttpPost]
        public async Task<HttpResponseMessage> EnviarNotificacaoCliente([FromBody] EnviarNotificacaoParams @params)
        {
            try
            {
                // The notification is saved before broadcasting, so a client who is not logged in
                // can still fetch it later. If saving throws, nothing is broadcast.
                var notification = NotificacoesPortal.FormatarNotificacao(@params);
                NotificacoesPortal.SalvarNotificacaoCliente(@params.codigoCliente, notification);

                // The message is sent to every hub client; codigoCliente is used only for the
                // stored copy.
                await NotificationsHub.SendMessageForAll(notification);

                return Request.CreateResponse(HttpStatusCode.OK, new { message = Entidade.Configuracao.RetornaMensagemTraduzida("Notificação criada com sucesso") });
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // This rethrows instead of returning a response. @params is a struct, so reading
                // codigoCliente here cannot throw even on a missing body; it is then 0.
                throw new Exception($"Classe: {nameof(NotificacoesPortalController)} / Método: {nameof(EnviarNotificacaoCliente)} Credenciais: Usuário: {@params.codigoCliente} - Mensagem: {ex.Message}");
            }
        }

        /// <summary>
        /// <para>Método responsável por obter las notifições destinadas para o cliente específico</para>
        /// </summary>
        /// <param name="codigo">Código do cliente de destino</param>
        [Authorize(Roles = "Portal")]
        [Route("api/portal/buscar-notificacoes-cliente")]
        [HttpGet]
        public HttpResponseMessage BuscarNotificacoesCliente(int codigo)
        {
            // Zero or negative codes are rejected with 403 before any lookup.
            if (codigo <= 0)
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden, "É obrigatório que seja informado o código do cliente");
            }

            try
            {
                var notifications = NotificacoesPortal.BuscarNotificacoesCliente(codigo);

                return Request.CreateResponse(HttpStatusCode.OK, notifications);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Unlike the POST action, failures here return 500 with the exception message
                // instead of rethrowing.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// These are structs, so a missing or partial body binds to default values (0 and null)
        /// rather than to null.
        /// </summary>
        public struct EnviarNotificacaoParams
        {
            public int codigoCliente;
            public string titulo;
            public string descricao;
            public string tela;
        }

        public struct DeletarNotificacaoClienteParams
        {
            public int codigo;
        }

        public struct AdicionarTokenClienteParams
        {
            public int codigoCliente;
            public string tokenDispositivo;
        }

        public struct DesabilitarNotificacoesTokenParams
        {
            public string tokenDispositivo;
        }

    }
}
