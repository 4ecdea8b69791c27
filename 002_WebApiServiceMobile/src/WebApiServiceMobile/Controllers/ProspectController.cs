/*
 * Prospect endpoints for listing, nearby lookup, inactivation reasons, fetch by id, save, edit,
 * inactivate, delete and registration info; all but the edit action require the Service role.
 * Listing comes in two shapes that both end in the static Prospect.ListarProspects, with or
 * without a filtro. The [Obsolete] actions take separate booleans and fold them into the three
 * filter enums, while the api/ListarProspect actions bind the enums directly. The listing and
 * nearby actions log failures and rethrow a new Exception carrying only the message. The other
 * actions let exceptions propagate unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Enums.FiltroProspect;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.V2.Prospect;

namespace WebApiServiceMobile.Controllers
{
    public class ProspectController : ApiController
    {
        [Authorize(Roles = "Service")]
        [HttpGet]
        [Obsolete]
        public List<Prospect> GetListarProspectsFiltro(int paginacao, int codUnidade, int codVendedor, bool ativos, bool repassados, bool inativos, bool efetivado, bool prospect, char ordenacao, string filtro)
        {
            try
            {
                LogHandler.WriteAlertLog($@"GetListarProspectsFiltro({filtro}, {codUnidade})", "Prospect");

                // If ativos and inativos are equal (both true or both false), the value is 0.
                // Otherwise inativos alone gives 2 and ativos alone gives 1; for example,
                // ativos=true and inativos=false gives 1. The number is cast straight to
                // StatusProspectEnum, so these values must match its members.
                var status = (StatusProspectEnum)(ativos.Equals(inativos) ? 0 : (inativos ? 2 : 1));
                // This yields only two values: repassados true gives 0 and false gives 2, so 1 is
                // never produced from this boolean.
                var repasse = (RepasseProspectEnum)(repassados ? 0 : 2);
                // This follows the same pattern as status. prospect equal to efetivado gives 0,
                // efetivado alone gives 1 and prospect alone gives 2; for example, efetivado=true
                // and prospect=false gives 1.
                var efetivadoProspect = (EfetivadoProspectEnum)(prospect.Equals(efetivado) ? 0 : (efetivado ? 1 : 2));
                
                return Prospect.ListarProspects(paginacao, codUnidade, codVendedor, status, repasse, efetivadoProspect, ordenacao, filtro);

            }
            catch (Exception ex)
            {
                // This catch logs fixed action and class names, where the other catches take them
                // from reflection.
                LogHandler.WriteErrorLog("GetListarProspectsFiltro", $"{ex.Message}", "Prospect");
                throw new Exception($@"ProspectController: GetListarProspectsFiltro => {ex.Message}");
            }
        }

        [Authorize(Roles = "Service")]
        [HttpGet]
        [Obsolete]
        public List<Prospect> GetListarProspects(int paginacao, int codUnidade, int codVendedor, bool ativos, bool repassados, bool inativos, bool efetivado, bool prospect, char ordenacao)
        {
            try
            {
                LogHandler.WriteAlertLog($@"GetListarProspects({paginacao}, {codUnidade}, {codVendedor}, {ativos}, {repassados}, {inativos}, {efetivado}, {prospect}, {ordenacao})", "Prospect");

                // This repeats the boolean-to-enum folding of the filtered variant above, so keep
                // the two in step if either one changes.
                var status = (StatusProspectEnum)(ativos.Equals(inativos) ? 0 : (inativos ? 2 : 1));
                var repasse = (RepasseProspectEnum)(repassados ? 0 : 2);
                var efetivadoProspect = (EfetivadoProspectEnum)(prospect.Equals(efetivado) ? 0 : (efetivado ? 1 : 2));

                return Prospect.ListarProspects(paginacao, codUnidade, codVendedor, status, repasse, efetivadoProspect, ordenacao);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception($@"ProspectController: GetListarProspects => {ex.Message}");
            }
        }

        /// <summary>
        /// This action and the next share GET on api/ListarProspect. Web API picks between them by
        /// the query parameters present, so this one applies when filtro is sent.
        /// </summary>
        [Authorize(Roles = "Service")]
        [HttpGet]
        [Route("api/ListarProspect")]
        public List<Prospect> GetListarProspectsFiltro(int paginacao, int codUnidade, int codVendedor, StatusProspectEnum status, RepasseProspectEnum repassados, EfetivadoProspectEnum efetivado, char ordenacao, string filtro)
        {
            try
            {
                LogHandler.WriteAlertLog($@"GetListarProspectsFiltro({paginacao}, {codUnidade}, {codVendedor}, {status}, {repassados}, {efetivado}, {ordenacao}, {filtro})", "ListarProspect");

                return Prospect.ListarProspects(paginacao, codUnidade, codVendedor, status, repassados, efetivado, ordenacao, filtro);

            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception($@"ProspectController: GetListarProspectsFiltro => {ex.Message}");
            }
        }

        [Authorize(Roles = "Service")]
        [HttpGet]
        [Route("api/ListarProspect")]
        public List<Prospect> GetListarProspects(int paginacao, int codUnidade, int codVendedor, StatusProspectEnum status, RepasseProspectEnum repassados, EfetivadoProspectEnum efetivado, char ordenacao)
        {
            try
            {
                LogHandler.WriteAlertLog($@"GetListarProspects({paginacao}, {codUnidade}, {codVendedor}, {status}, {repassados}, {efetivado}, {ordenacao})", "ListarProspect");

                return Prospect.ListarProspects(paginacao, codUnidade, codVendedor, status, repassados, efetivado, ordenacao);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception($@"ProspectController: GetListarProspects => {ex.Message}");
            }
        }

        [Authorize(Roles = "Service")]
        [HttpGet]
        public List<ProspectProximidades> GetListarProspectsProximidades(int codUnidade, int codVendedor)
        {
            try
            {
                LogHandler.WriteAlertLog($@"GetListarProspectsProximidades({codUnidade}, {codVendedor})", "Prospect");

                // The local variable is named Prospect, so inside this method that identifier is
                // the instance and the call resolves to its instance method.
                Prospect Prospect = new Prospect();

                return Prospect.listaProspectsProximidades(codUnidade, codVendedor);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception($@"ProspectController: GetListarProspectsProximidades => {ex.Message}");
            }
        }

        [Authorize(Roles = "Service")]
        [HttpGet]
        public List<motivosInativacao> GetListaMotivoInativacao()
        {
            LogHandler.WriteAlertLog("GetListaMotivoInativacao()", "Prospect");

            Prospect Prospect = new Prospect();

            return Prospect.listarMotivoInativacao();
        }

        [Authorize(Roles = "Service")]
        [HttpGet]
        public Prospect retornaProspectById(int codProspect)
        {
            LogHandler.WriteAlertLog($@"retornaProspectById({codProspect})", "Prospect");

            Prospect p = new Prospect();

            return p.ListarProspectsById(codProspect);
        }

        [Authorize(Roles = "Service")]
        [HttpPost]
        public Prospect PostGravarProspect([FromBody]Prospect prospect, string origemSistema = "")
        {
            LogHandler.WriteAlertLog($@"PostGravarProspect({prospect}, {origemSistema})", "Prospect");
            // The static save is called with duplicaProspect false. The other PostGravarProspect
            // overload is chosen instead when the request carries a duplicaProspect parameter.
            return Prospect.GravarProspect(prospect, origemSistema, false);
        }

        [Authorize]
        [HttpPut]
        [Route("api/Prospect/editar")]
        public Prospect PutEditarProspect([FromBody]Newtonsoft.Json.Linq.JObject obj)
        {
            LogHandler.WriteAlertLog($@"PutEditarProspect", "Prospect");

            // The body must contain both a prospect member and an itensAtualizar member. A missing
            // key makes the JObject indexer return null, and the ToObject call on it then throws.
            dynamic data = obj;
            Prospect prospect = data["prospect"].ToObject<Prospect>();
            dynamic itensAtualizar = data["itensAtualizar"].ToObject<Object>();

            // Named arguments leave every other GravarProspect parameter at its default, so
            // origemSistema and duplication are not set from this request.
            var retorno = Prospect.GravarProspect(prospect: prospect, itensAtualizar: itensAtualizar);

            return retorno;
        }

        [Authorize(Roles = "Service")]
        [HttpPost]
        public Prospect PostGravarProspect([FromBody] Prospect prospect, bool duplicaProspect, string origemSistema = "")
        {
            LogHandler.WriteAlertLog($@"PostGravarProspect({prospect}, {duplicaProspect}, {origemSistema})", "Prospect");

           // duplicaProspect binds from the query string and becomes the third argument of the
           // static save.
           return Prospect.GravarProspect(prospect, origemSistema, duplicaProspect);
        }

        [Authorize(Roles = "Service")]
        [HttpPut]
        public bool PutInativarProspect(Prospect prospect)
        {
            LogHandler.WriteAlertLog($@"PutInativarProspect({prospect})", "Prospect");

            Prospect Prospect = new Prospect();

            // Complex parameter types bind from the body by default, so the prospect to inactivate
            // comes from the request body even without [FromBody]. The model's boolean result is
            // returned as is.
            return Prospect.inativarProspect(prospect);
        }

        [Authorize(Roles = "Service")]
        [HttpDelete]
        public string DeleteEliminarProspect(int codProspect, int codLiberacao)
        {
            LogHandler.WriteAlertLog($@"DeleteEliminarProspect({codProspect}, {codLiberacao})", "Prospect");

            Prospect Prospect = new Prospect();

            // codLiberacao is passed along with codProspect, and the model's string result becomes
            // the response body.
            return Prospect.excluirProspect(codProspect, codLiberacao);
        }

        [Authorize(Roles = "Service")]
        [HttpGet]
        [Route("api/Prospect/informacao/cadastro")]

        public object buscarInformacaoCadastro(int codUnidade)
        {
            var prospect = new Prospect();

            // The return type is object, so the response shape depends entirely on what
            // buscarInformacoesCadastro returns for the codUnidade.
            return prospect.buscarInformacoesCadastro(codUnidade);
        }
    }
}
