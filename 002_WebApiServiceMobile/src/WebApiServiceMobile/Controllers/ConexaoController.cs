/*
 * Health-check endpoints. One opens a SQL Server connection built from Funcoes.ConnString(false)
 * and reports the server, the database and whether the connection opened. The other answers true
 * without touching the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace WebApiServiceMobile.Controllers
{
    public class ConexaoController : ApiController
    {
        #region Métodos

        [HttpGet]
        [Route("api/Conexao")]
        public HttpResponseMessage Get()
        {
            ValidaConexao _validaConexao = new ValidaConexao();
            // The connection is created outside the try so the catch can still read its DataSource
            // and Database after a failed Open.
            SqlConnection con = new SqlConnection(Funcoes.ConnString(false));
            try
            {
                con.Open();
                // StatusConexao keeps its default false unless the state reads Open; the status
                // code is still 200 either way.
                if (con.State == ConnectionState.Open)
                {
                    _validaConexao.Servidor = con.DataSource;
                    _validaConexao.BancoDados = con.Database;
                    _validaConexao.StatusConexao = true;
                }

                return Request.CreateResponse(HttpStatusCode.OK, _validaConexao);
            }
            catch (Exception)
            {
                // On any failure the target server and database are still reported, with
                // StatusConexao false and status 500; the exception detail is not returned.
                _validaConexao.Servidor = con.DataSource;
                _validaConexao.BancoDados = con.Database;
                _validaConexao.StatusConexao = false;

                return Request.CreateResponse(HttpStatusCode.InternalServerError, _validaConexao);
            }
            finally
            {
                // Disposing in finally releases the connection on both the success and the failure
                // path.
                con.Dispose();
            }

        }

        [HttpGet]
        [Route("api/TesteConexao")]
        public bool testeConexao()
        {
            return true;
        }

        #endregion

        #region Classes Auxiliares

        /// <summary>
        /// This is the JSON body returned by Get.
        /// </summary>
        public class ValidaConexao
        {
            public string Servidor { get; set; }
            public string BancoDados { get; set; }
            public bool StatusConexao { get; set; }
        }

        #endregion
    }
}
