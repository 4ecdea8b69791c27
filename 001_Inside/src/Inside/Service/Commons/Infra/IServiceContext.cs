using System;

namespace Inside.Service.Commons.Infra
{
    /// <summary>
    /// Acesso ao banco de dados de um serviço: uma conexão aberta sob demanda e liberada no
    /// Dispose.
    /// </summary>
    public interface IServiceContext : IDisposable
    {
        T QueryFirstOrDefault<T>(string sql, object param = null);
    }
}
