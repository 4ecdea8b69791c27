/*
 * Serves satisfaction-survey data over HTTP, starting from an encoded reference code that is
 * decoded with Funcoes.DescriptografaSenha and converted to an int. Most actions then pick one of
 * three SACPesquisas variants by the tipo argument: "R", "P", or anything else. These actions are
 * the survey check, company name, trade name and logo. The question list and the save action pass
 * their input straight to SACPesquisas. The try-wrapped actions log failures with the method and
 * class name, then rethrow a plain Exception that carries only the original message.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Controllers
{
    public class PesquisaSatisfacaoController : ApiController
    {
        [HttpGet]
        public FluorineFx.ASObject GetDadosPesquisa(string codRef, string tipo = "", string cliente = "")
        {
            try
            {
                // The decoded text must be numeric. Otherwise Convert.ToInt32 throws, and the
                // catch below logs and rethrows the error.
                int codInterno = Convert.ToInt32(Funcoes.DescriptografaSenha(codRef));

                // The comparison is ordinal and case-sensitive, so "r" or the default empty tipo
                // falls through to ValidaSacOs.
                if (tipo.Equals("R"))
                    return SACPesquisas.ValidaSacAcompanhamentoReclamacao(codInterno);
                else if (tipo.Equals("P"))
                    return SACPesquisas.ValidaPeriodica(Convert.ToInt32(Funcoes.DescriptografaSenha(cliente)), codInterno);
                else
                    return SACPesquisas.ValidaSacOs(codInterno);
            }
            catch (Exception ex)
            {
                // GetCurrentMethod runs inside this synchronous method, so the log records this
                // action's name and this controller's class name.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                // The new Exception keeps only the message, so callers do not see the original
                // exception type or its stack trace.
                throw new Exception(ex.Message);
            }
        }

        [HttpGet]
        public List<SACPesquisas> GetQuestoes(string tipoPesquisa, string codCliente)
        {
            // This action has no try/catch, so a decode or conversion failure propagates without
            // being logged.
            int iCodCliente = Convert.ToInt32(Funcoes.DescriptografaSenha(codCliente));

            return SACPesquisas.ListaQuestoesSac(tipoPesquisa, iCodCliente);
        }

        [HttpPost]
        public bool SavePesquisa([FromBody]dynamic pesquisa)
        {
            // The body is bound as a dynamic object and handed over unvalidated. The bool result
            // is whatever GravarPesquisaOs reports.
            return SACPesquisas.GravarPesquisaOs(pesquisa);
        }

        [HttpGet]
        [Route("api/PesquisaSatisfacaoGetRazaoSocial")]
        public string GetRazaoSocial(string codRef, string tipo = "")
        {
            try
            {
                int codInterno = Convert.ToInt32(Funcoes.DescriptografaSenha(codRef));
                // The dispatch matches GetDadosPesquisa, except the "P" branch needs only
                // codInterno and takes no cliente argument.
                if (tipo.Equals("R"))
                    return SACPesquisas.getRazaoSocialSacAcompanhamentoReclamacao(codInterno);
                else if (tipo.Equals("P"))
                    return SACPesquisas.getRazaoSocialPeriodica(codInterno);
                else
                    return SACPesquisas.getRazaoSocialSacOs(codInterno);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception(ex.Message);
            }
        }

        [HttpGet]
        [Route("api/PesquisaSatisfacaoGetFantasia")]
        public string GetFantasia(string codRef, string tipo = "")
        {
            try
            {
                int codInterno = Convert.ToInt32(Funcoes.DescriptografaSenha(codRef));

                if (tipo.Equals("R"))
                    return SACPesquisas.getFantasiaSacAcompanhamentoReclamacao(codInterno);
                else if (tipo.Equals("P"))
                    return SACPesquisas.getFantasiaPeriodica(codInterno);
                else
                    return SACPesquisas.getFantasiaSacOs(codInterno);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception(ex.Message);
            }
        }

        [HttpGet]
        [Route("api/PesquisaSatisfacaoGetLogo")]
        public int GetLogo(string codRef, string tipo = "")
        {
            try
            {
                // The logo is returned as an int, not as image data.
                int codInterno = Convert.ToInt32(Funcoes.DescriptografaSenha(codRef));

                if (tipo.Equals("R"))
                    return SACPesquisas.getLogoSacAcompanhamentoReclamacao(codInterno);
                else if (tipo.Equals("P"))
                    return SACPesquisas.getLogoPeriodica(codInterno);
                else
                    return SACPesquisas.getLogoSacOs(codInterno);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception(ex.Message);
            }
        }
    }
}
