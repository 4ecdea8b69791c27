/*
 * Two authorized GET actions, each creating a new Serasa and returning its result directly. One
 * runs a lookup by seller, CPF and company; the other returns the date of the stored history for a
 * CPF and company.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace WebApiServiceMobile.Controllers
{
    public class SerasaController : ApiController
    {
        [Authorize]
        [HttpGet]
        public Serasa consultaSerasa(string vendedor, string cpf, int codEmpresa, bool utilizaHistorico)
        {
            return new Serasa().efetuarPesquisa(vendedor, cpf, codEmpresa, utilizaHistorico);
        }

        [Authorize]
        [HttpGet]
        public DateTime consultaHistoricoSerasa(string cpf, int codEmpresa)
        {
            return new Serasa().consultaHistoricoSerasa(cpf, codEmpresa);
        }
    }
}
