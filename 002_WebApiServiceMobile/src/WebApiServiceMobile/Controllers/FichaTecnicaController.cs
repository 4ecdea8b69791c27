/*
 * Updates a prospect's technical sheet through an authorized POST. It logs the prospect code and
 * the full sheet text, then the FichaTecnica model applies the change and reports the outcome as a
 * bool.
 */
using System;
using WebApiServiceMobile.Handlers; //LogHandler
using System.Web.Http;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class FichaTecnicaController : ApiController
    {
        [Authorize]
        [HttpPost]
        public bool alterarFichaTecnica(Int32 codProspect, string fichaCadastral)
        {
            LogHandler.WriteAlertLog(
                        $"alterarFichaTecnica({codProspect}, {fichaCadastral})",
                        "FichaTecnica"
                    );
            return new FichaTecnica().alterarFichaTecnica(codProspect, fichaCadastral);
        }
    }

}
