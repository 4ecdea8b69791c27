/*
 * Serves seller dashboard data through authorized GET actions. Each action logs its arguments with
 * LogHandler and then builds a new Dashboard model to compute the result. Two overloads take a
 * single date, while the v2 route takes a date range.
 */
using System;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class DashboardController : ApiController
    {
        [Authorize]
        [HttpGet]
        public Dashboard retornaDadosDashboard(DateTime data, int codVendedor)
        {
            LogHandler.WriteAlertLog(
                $"retornaDadosDashboard({data}, {codVendedor})",
                "Dashboard"
            );

            return new Dashboard().retornaDadosDashboard(data, codVendedor);
        }

        /// <summary>
        /// This obsolete overload writes usuario to the log but does not pass it on, so it returns
        /// the same data as the two-argument form.
        /// </summary>
        [Authorize]
        [HttpGet, Obsolete]
        public Dashboard retornaDadosDashboard(DateTime data, int codVendedor, string usuario)
        {
            LogHandler.WriteAlertLog(
                $"retornaDadosDashboard({data}, {codVendedor}, {usuario})",
                "Dashboard"
            );

            return new Dashboard().retornaDadosDashboard(data, codVendedor);
        }

        /// <summary>
        /// Attribute routing fixes this action at api/v2/Dashboard, and dataInicio and dataFim bind
        /// from the query string.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/v2/Dashboard")]
        public Dashboard RetornaDadosDashboardV2(DateTime dataInicio, DateTime dataFim, int codVendedor)
        {
            LogHandler.WriteAlertLog(
                $"retornaDadosDashboardV2({dataInicio} - {dataFim}, {codVendedor})",
                "Dashboard"
            );

            return new Dashboard().retornaDadosDashboardV2(dataInicio, dataFim, codVendedor);
        }
    }
}
