/*
 * Exposes two authorized read endpoints for entity data: one takes a free-text filter and
 * delegates to VendasMobile, the other takes an entity code and a unit code and delegates to the
 * V2 Entidade model. Each action writes an alert log, then delegates. On failure it writes an
 * error log and throws a new exception that carries only the original message text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using static WebApiServiceMobile.Handlers.LogHandler;

namespace WebApiServiceMobile.Controllers
{
    public class EntidadeController : ApiController
    {
        /// <summary>
        /// Busca entidades com filtros
        /// </summary>
        /// <param name="filtro">Filtro {codigo,cpf_cnpj,nome,nomepropriedade,(codigo=123;cpf_cnpj=454)}</param>
        /// <returns></returns>
        [Authorize]
        public List<VendasMobile.Entidade> GetEntidades(string filtro)
        {
            // The alert label is GetListaDadosEntidades, the same label the second action uses, so
            // in the log the two calls differ only by their arguments.
            WriteAlertLog($"GetListaDadosEntidades({filtro})", "AceiteBravezaico");
            try
            {
                return new VendasMobile().BuscarDadosEntidades(filtro);
            }
            catch (Exception e)
            {
                WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Only the message text goes into the new exception, so callers lose the original
                // exception type, inner exception and stack trace.
                throw new Exception($"EntidadeController: GetListaDadosEntidades => {e.Message}");
            }
        }

        /// <summary>
        /// Retorna os dados da entidade na unidade informada
        /// </summary>
        /// <returns>Lista com os dados da entidade</returns>
        [Authorize]
        [HttpGet]
        public List<Models.V2.Entidade> GetListaDadosEntidades(int codEntidade, int codUnidade)
        {
            WriteAlertLog($"GetListaDadosEntidades({codEntidade}, {codUnidade})", "AceiteBravezaico");
            try
            {
                // The instance exists only to run the lookup, and the returned list is passed back
                // unchanged.
                return new Models.V2.Entidade().BuscarDadosEntidades(codEntidade, codUnidade);
            }
            catch (Exception e)
            {
                WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"EntidadeController: GetListaDadosEntidades => {e.Message}");
            }
        }

    }
}
