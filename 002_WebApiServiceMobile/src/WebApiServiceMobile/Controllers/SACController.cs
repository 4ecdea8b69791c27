/*
 * Lists and records SAC complaints for the portal and service apps, then emails the unit's SAC
 * address about each new complaint. The two save actions follow the same steps: choose the
 * complainant name, store the complaint, and, when a unit is given and its portal configuration
 * holds an address, send an HTML message with a fixed subject. They differ in the blank-name test
 * and in the model method they call.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Enums;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class SACController : ApiController
    {
        /// <summary>
        /// Busca SAC para portal
        /// </summary>
        [Authorize(Roles = "Portal,Service")]
        public Reclamacoes.RetornoPortal GetSac(int codigoCliente)
        {
            return new Reclamacoes().listarReclamacoes(codigoCliente);
        }

        //Busca SAC da chamada Portal
        [HttpGet, Authorize(Roles = "Portal,Service"), Route("api/portal/lista-sacs")]
        public HttpResponseMessage RetornaListaSacs(int codigoCliente)
        {
            try
            {
                var listaRelamacoes = new Reclamacoes().BuscarReclamacoes(codigoCliente);
                return Request.CreateResponse(HttpStatusCode.OK, listaRelamacoes);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [Authorize(Roles = "Portal,Service")]
        public int PostSAC([FromBody] Reclamacoes sac, bool isPortal = false)
        {
            // || binds tighter than ?:, so the name is 'PORTAL' whenever nomeCliente is null or
            // empty or the call comes from the portal; a name made only of spaces is kept here.
            var nomeReclamante = string.IsNullOrEmpty(sac.nomeCliente) || isPortal ? "PORTAL" : sac.nomeCliente;
            var codigoReclamacao = Reclamacoes.gravarReclamacao(sac, nomeReclamante);

            // Unit 0 skips the lookup and the email, but the complaint stays saved and its code is
            // still returned.
            if (sac.unidade != 0)
            {
                var queryParameters = new System.Data.SqlClient.SqlParameter[]
                    { new System.Data.SqlClient.SqlParameter("@Uni_Codigo", sac.unidade) };

                // ISNULL turns a missing column value into an empty string and ?. covers a null
                // result, so in either case no email is sent.
                var emailTo = Funcoes.Pesquisa("ISNULL(ConPor_EmailSac,'')", "ConfiguracoesPortal", queryParameters, false)?.ToString();
                if (!string.IsNullOrEmpty(emailTo))
                {
                    var emailAssunto = "SAC Nova Reclamação - Portal do Cliente - Sistema Service";
                    // {0} appears twice, once as the heading type and once as the label of the
                    // complaint text. The Solicitante line uses sac.reclamante, not the name
                    // chosen above.
                    var emailTexto =
                        string.Format
                        (
                            "\r\nMensagem automática do Portal do Cliente Sistema Service: \r\n<br><br>\r\nNova(o) {0} Gerada no SAC<br>\r\nCliente: {1}<br/>\r\nSolicitante: {2}<br>\r\n{0}: {3}<br>",
                            sac.tipoDescricao,
                            string.Format("{0} - {1}", sac.codCliente, sac.nomeCliente),
                            sac.reclamante,
                            sac.reclamacao
                        );

                    Email.EnviarEmailPortal(sac.unidade, emailTo, emailAssunto, emailTexto, "", AlteraTipoEmailPortal.DEFAULT);
                }
            }

            return codigoReclamacao;
        }

        #region Novo SAC
        [Authorize(Roles = "Portal,Service"), Route("api/portal/gravar-sac"), HttpPost]
        public int GravarSac([FromBody] Reclamacoes sac, bool isPortal = false)
        {
            // IsNullOrWhiteSpace also maps a name made only of spaces to 'PORTAL', unlike PostSAC.
            var nomeReclamante = string.IsNullOrWhiteSpace(sac.nomeCliente) || isPortal ? "PORTAL" : sac.nomeCliente;
            var codigoReclamacao = Reclamacoes.GravarReclamacao(sac, nomeReclamante);

            if (sac.unidade != 0)
            {
                var queryParameters = new System.Data.SqlClient.SqlParameter[]
                    { new System.Data.SqlClient.SqlParameter("@Uni_Codigo", sac.unidade) };

                var emailTo = Funcoes.Pesquisa("ISNULL(ConPor_EmailSac,'')", "ConfiguracoesPortal", queryParameters, false)?.ToString();
                if (!string.IsNullOrEmpty(emailTo))
                {
                    var emailAssunto = "SAC Nova Reclamação - Portal do Cliente - Sistema Service";
                    //Montagem do corpo do email
                    var emailTexto = string.Format("" +
                                "\r\nMensagem automática do Portal do Cliente Sistema Service: \r\n<br><br>" +
                                "\r\nNova(o) {0} Gerada no SAC<br>" +
                                "\r\nCliente: {1}<br/>" +
                                "\r\nSolicitante: {2}<br>" +
                                "\r\n{0}: {3}<br>"
                                , sac.tipoDescricao
                                , string.Format("{0} - {1}", sac.codCliente, sac.nomeCliente)
                                , sac.reclamante
                                , sac.reclamacao
                    );

                    // The email is sent after the complaint is stored, so an exception here
                    // reaches the caller even though the complaint was already saved.
                    Email.EnviarEmailPortal(sac.unidade, emailTo, emailAssunto, emailTexto, "", AlteraTipoEmailPortal.DEFAULT);
                }
            }

            return codigoReclamacao;
        }
        #endregion
    }
}
