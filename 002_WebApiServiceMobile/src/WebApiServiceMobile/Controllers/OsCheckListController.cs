/*
 * Serves service-order checklists to any authenticated user. Actions read the checklists of an
 * order, list or count the checklists of a unit, and replace posted answers. Reads return the
 * static OSCheckLists results directly, so their exceptions reach the framework. Only the answer
 * post catches exceptions, logging them and returning 500 with the message.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;


namespace WebApiServiceMobile.Controllers
{
    public class OsCheckListController : ApiController
    {

        [System.Web.Http.HttpGet]
        [Authorize]
        public HttpResponseMessage GetOSCheckLists(int NumeroOS, int Unidade)
        {
            // NumeroOS and Unidade bind from query parameters with those names.
            OSCheckLists lista = OSCheckLists.RetornarOSCheckListsOS(NumeroOS, Unidade);
            return this.Request.CreateResponse(HttpStatusCode.OK, lista);
        }

        [System.Web.Http.HttpGet]
        [Authorize]
        [System.Web.Http.Route("api/UltimasOssOSCheckLists")]
        public HttpResponseMessage GetUltimasOssOSCheckLists(int numeroOs,int unidade)
        {
            // This action uses a separate display query, RetornarOSCheckListsOSExibicao, on its
            // own fixed route.
            OSCheckLists lista = OSCheckLists.RetornarOSCheckListsOSExibicao(numeroOs, unidade);
            return this.Request.CreateResponse(System.Net.HttpStatusCode.OK, lista);
        }


        [Authorize]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage PostOSCheckListsRespostas([FromBody] List<OSCheckListsRespostas> Respostas, bool supervisor = false)
        {
            try
            {

                // An empty list skips all deletes and saves and still returns 200 true. A null
                // body makes Count throw, and the catch turns that into 500.
                if (Respostas.Count > 0)
                {

                    // Every delete runs before the single save, so answers that share a planilha
                    // are all written after that sheet is cleared. supervisor chooses which delete
                    // variant is used.
                    Respostas.ForEach(resposta =>
                    {
                        LogHandler.WriteAlertLog(string.Format("Gravando Respostas do CheckList {0}", resposta.planilha), "PostOSCheckListsRespostas");

                        //Apaga Registros Anteriores OSChecklistRespostas Antes de Gravar Novas Respostas Planilha
                        if(supervisor)
                            OSCheckListsRespostas.DeletarOSCheckListsRespostasSupervisor(resposta.planilha);
                        else
                            OSCheckListsRespostas.DeletarOSCheckListsRespostas(resposta.planilha);
                    });


                    // Grava as Novas RespostasPlanilha
                    OSCheckListsRespostas.GravarOSCheckListsRespostas(Respostas);
                }
                return Request.CreateResponse(HttpStatusCode.OK, true);
            }
            catch (System.Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }


        [System.Web.Http.HttpGet]
        [Authorize]
        public List<OSCheckLists> GetAllCheckLists(int unidade)
        {
            // This always lists with supervisor false. The supervisor variant below passes the
            // caller's flag. Both pass true as the last argument.
            return OSCheckLists.retornaAllCheckList(unidade, false, true);
        }

        [System.Web.Http.HttpGet]
        [Authorize]
        [System.Web.Http.Route("api/GetQuantidadeCheckList")]
        public int GetQuantidadeCheckList(int unidade)
        {
            // Returns the checklist count of the unit as a bare integer on a fixed route.
            return OSCheckLists.RetornaQuantidadeCheckList(unidade);
        }

        [System.Web.Http.HttpGet]
        [Authorize]
        public List<OSCheckLists> GetAllCheckListsSupervisor(int unidade,bool supervisor)
        {
            return OSCheckLists.retornaAllCheckList(unidade, supervisor, true);
        }

    }
}
