using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    /// <summary>
    /// Most actions log their call under "Cliente" and delegate to static members of
    /// Models.V2.Cliente.
    /// </summary>
    public class ClienteController : ApiController
    {
        #region Métodos

        /// <summary>
        /// Consulta cliente por código
        /// </summary>
        /// <returns></returns>
        [Authorize(Roles = "Service")]
        [HttpGet]
        public Cliente ConsultaCliente(int codCliente, int codVendedor = 0)
        {
            LogHandler.WriteAlertLog($"ConsultaCliente({codCliente})", "Cliente");
            // codVendedor defaults to 0 when omitted. The log line records only codCliente.
            return Cliente.ConsultaCliente(codCliente, codVendedor);
        }

        /// <summary>
        /// Retorna lista de clientes
        /// </summary>
        /// <param name="paginacao">Rowsnum de página</param>
        /// <param name="codUnidade">Unidade que está sendo utilizada</param>
        /// <param name="filtro">Parâmetro para pesquisa</param>
        /// <returns>Lista de clientes</returns>
        [Authorize]
        [HttpGet]
        public List<Cliente.clientePosVenda> ListaClientesPosVenda(int paginacao, int codUnidade, string filtro)
        {
            // Per the docs, paginacao is the row number of the page, passed unchanged to the
            // model.
            LogHandler.WriteAlertLog($"ListaClientesPosVenda({paginacao}, {codUnidade}, {filtro})", "Cliente");
            return Cliente.ListaClientesPosVenda(paginacao, codUnidade, filtro);
        }

        /// <summary>
        /// Retorna lista de clientes
        /// </summary>
        /// <param name="paginacao">Rowsnum de página</param>
        /// <param name="filtro">Parâmetro para pesquisa</param>
        /// <param name="unidade">Unidade que está sendo utilizada</param>
        /// <returns>Lista de clientes</returns>
        [Authorize]
        [HttpGet]
        public List<Cliente> GetListaClientes(int paginacao, string filtro, int unidade)
        {
            LogHandler.WriteAlertLog($"GetListaClientes({paginacao}, {filtro}, {unidade})", "Cliente");

            try
            {
                return Cliente.ListaClientes(paginacao, filtro, unidade);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The rethrown exception carries only the message, prefixed with controller and
                // action names. The original type and stack trace are not attached.
                throw new Exception("ClienteController: GetListaClientes => " + ex.Message);
            }
        }

        [Authorize]
        [HttpGet]
        public List<Cliente> GetListaGerenteComercial(int unidade)
        {
            LogHandler.WriteAlertLog($"GetListaGerenteComercial({unidade})", "Cliente");
            return Cliente.ListaGerenteComercial(unidade);
        }

        /// <summary>
        /// Valida acesso ao historico de pendencias financeiras
        /// </summary>       
        [Authorize]
        [HttpGet]
        public bool ValidaAcessoHistoricoFinanceiro(string usuario)
        {
            LogHandler.WriteAlertLog($"ValidaAcessoHistoricoFinanceiro({usuario})", "Cliente");
            // The boolean comes straight from the model for this usuario. No further checks are
            // applied here.
            return Cliente.AcessaDadosFinanceirosCliente(usuario);
        }

        /// <summary>
        /// Retorna indicações de cliente
        /// </summary>
        /// <returns></returns>
        [Authorize]
        [HttpGet]
        [Route("api/getIndicacaoClientes")]
        public List<Cliente.IndicacaoCliente> GetIndicacaoClientes()
        {
            LogHandler.WriteAlertLog($"GetIndicacaoClientes()", "Cliente");
            return Cliente.ListaIndicacoesClientes();
        }

        /// <summary>
        /// Retorna se cliente tem indicação
        /// </summary>
        /// <returns></returns>
        [Authorize]
        [HttpGet]
        [Route("api/temIndicacaoCliente")]
        public bool TemIndicacaoCliente(int codUnidade)
        {
            LogHandler.WriteAlertLog($"TemIndicacaoCliente({codUnidade})", "Cliente");
            return Cliente.TemIndicacaoCliente(codUnidade);
        }

        #endregion
    }
}
