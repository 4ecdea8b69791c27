/*
 * Serves authorized GET requests for a unit's ranking, creating a new Ranking on each call and
 * delegating to retornaRanking.
 */
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Models.V2;
 
namespace WebApiServiceMobile.Controllers
{
    public class RankingController : ApiController
    {
        [Authorize, HttpGet]
        public List<Ranking> ranking(int unidade)
        {
            // Month and year go to retornaRanking as 0 when the caller omits them.
            return new Ranking().retornaRanking(unidade, 0, 0);
        }

        [Authorize, HttpGet]
        public List<Ranking> ranking(int unidade, int mes, int ano)
        {
            return new Ranking().retornaRanking(unidade, mes, ano);
        }
    }
}
