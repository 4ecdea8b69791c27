using Dapper;
using System.Data;
using System.Data.SqlClient;

namespace Inside.Service.Commons.Infra
{
    /// <summary>
    /// Contexto de banco sobre uma SqlConnection; as consultas passam pelo Dapper, com os valores
    /// como parâmetros.
    /// </summary>
    public class ServiceContext : IServiceContext
    {
        private readonly SqlConnection conexao;

        public ServiceContext(string connectionString)
        {
            conexao = new SqlConnection(connectionString);
        }

        public T QueryFirstOrDefault<T>(string sql, object param = null)
        {
            if (conexao.State != ConnectionState.Open)
            {
                conexao.Open();
            }

            return conexao.QueryFirstOrDefault<T>(sql, param);
        }

        public void Dispose()
        {
            conexao.Dispose();
        }
    }
}
