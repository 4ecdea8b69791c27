/*
 * Returns the companies for a user through an authorized GET, leaving the query itself to the
 * Empresa model.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class EmpresaController : ApiController
    {
        [HttpGet, Authorize]
        public List<Empresa> GetListarEmpresas(string usuario)
        {
            try
            {
                LogHandler.WriteAlertLog(
                    $"ValidaAceite({usuario})",
                    "AceiteBravezaico"
                );

                return new Empresa().BuscarEmpresas(usuario);

            }
            catch (Exception ex)
            {
                // A failure is logged with the method and class names, then rethrown as a plain
                // Exception whose message starts with "EmpresaController: GetListarEmpresas => "
                // before the original text. The original stack trace is not kept.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name,
                    ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("EmpresaController: " + MethodBase.GetCurrentMethod().Name + " => " + ex.Message);
            }
        }
    }
}
