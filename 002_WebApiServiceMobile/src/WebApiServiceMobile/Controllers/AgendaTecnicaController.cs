/*
 * Authorized endpoints that return a technician's scheduled service orders and the dates from
 * countOSsVencidas. Both use a new AgendaTecnica per call.
 */
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class AgendaTecnicaController : ApiController
    {
        #region Métodos

        [HttpGet]
        [Authorize]
        public List<AgendaTecnica> GetAgenda(int codTecnico)
        {
            return new AgendaTecnica().listarOSsAgendadasTecnico(codTecnico);
        }

        [HttpGet]
        [Authorize]
        public List<System.DateTime> GetOSsVencidas(int codTecnico, bool vencidas)
        {
            // Only codTecnico reaches countOSsVencidas, and the result is a list of DateTime
            // values.
            return new AgendaTecnica().countOSsVencidas(codTecnico);
        }
        
        #endregion
    }
}
