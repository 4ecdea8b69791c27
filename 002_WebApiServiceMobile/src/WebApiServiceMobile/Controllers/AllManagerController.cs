using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.All_Manager;

namespace WebApiServiceMobile.Controllers
{
    /// <summary>
    /// Routes are attribute-based under api/v3/AllManager. Failures are logged with the action and
    /// class names. Every action except RegistraLoginOut then answers 500 with the exception
    /// message as body.
    /// </summary>
    public class AllManagerController : ApiController
    {
        #region Métodos

        /// <summary>
        /// Solicita empresas pelo numero de unidade
        /// </summary>
        /// <param name="Unidade">unidade</param>
        /// <returns>Empresas encontradas com o numero de unidade</returns>
        [HttpGet]
        [Route("api/v3/AllManager")]
        public HttpResponseMessage retornaDadosUnidade(int unidade)
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, EmpresaAllManager.RetornaDadosEmpresa(unidade));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The raw exception message is the response body the caller sees.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Retorna dados do All Manager da tabela Unidade
        /// </summary>
        /// <param name="Unidade">Código da Unidade</param>
        /// <returns>(System.Collections.Generic.List<UnidadeAllManager>) Lista de Unidades</returns>
        [HttpGet]
        [Route("api/v3/AllManager/todasUnidades")]
        public HttpResponseMessage retornaTodosDadosUnidades(int unidade)
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, EmpresaAllManager.RetornaTodasUnidades(unidade));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Atualiza o DocumentId da tabela Unidade
        /// </summary>
        /// <param name="Unidade">Código da Unidade</param>
        /// <param name="DocumentId">DocumentId da Unidade</param>
        /// <returns>(bool) Resultado da atualização</returns>
        [HttpPut]
        [Route("api/v3/AllManager")]
        public HttpResponseMessage atualizaDocumentIDUnidade([FromBody] UnidadeAllManager unidade)
        {
            try
            {
                // The whole Unidade row comes from the request body. The model performs the
                // update, and its bool result is returned as-is.
                return Request.CreateResponse(HttpStatusCode.OK, unidade.atualizaDocumentIdUnidade());
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Retorna dados do All Manager da tabela cliente
        /// </summary>
        /// <param name="FilterValue">Código Ou Nome do cliente</param>
        /// <param name="unidade">Código da Unidade</param>
        /// <returns>(System.Collections.Generic.List<ClientesAllManager>) Lista de Clientes pesquisado com Filtro</returns>
        [HttpGet]
        [Route("api/v3/AllManager/Clientes")]
        public HttpResponseMessage RetornaDadosCliente(string filterValue, int unidade)
        {
            try
            {
                // Per the docs, filterValue may hold either a client code or a name. Interpreting
                // it is left to GetClientes.
                return Request.CreateResponse(HttpStatusCode.OK, ClientesAllManager.GetClientes(filterValue, unidade));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Registra Login e LoginOut no APP Android
        /// </summary>
        /// <param name="AllManagerLoginOutData">Dados para inserir</param>
        /// <returns>Ponto</returns>
        [HttpPost]
        [Route("api/v3/AllManager/RegistraLoginOut")]
        public HttpResponseMessage RegistraLoginOut([FromBody] AllManagerLoginOutData userData)
        {
            // Trace output is written on every call, before the try, independently of LogHandler.
            System.Diagnostics.Trace.WriteLine(DateTime.Now + " api/v3/AllManager/RegistraLoginOut");
            try
            {
                Models.V2.Login.GravarLog(userData.Usuario, userData.Acao, userData.Versao, userData.Plataforma, 0);

                // Success and failure both answer 200. Callers must read retorno, and erro on
                // failure, rather than the status code.
                return Request.CreateResponse(HttpStatusCode.OK, new { retorno = true });
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.OK, new { retorno = false, erro = ex.Message });
            }
        }

        #endregion
    }
}
