/*
 * Returns the timeline entries of a prospect for a given user and company, writing an alert log
 * line with the arguments before each lookup on a new TimelineProspect.
 */
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class TimelineProspectController : ApiController
    {
        [HttpGet, Authorize]
        public List<TimelineProspect> retonaDadosTimeline(int codProspect, string usuario, int codEmpresa)
        {
            LogHandler.WriteAlertLog($"retonaDadosTimeline({codProspect}, {usuario}, {codEmpresa})", "TimelineProspect");

            var timelineProspect = new TimelineProspect();
            return timelineProspect.retornaDadosTimeline(codProspect, usuario, codEmpresa);
        }
    }
}
