namespace Inside.Service.Arquivos.Domain.Dtos.Requests
{
    public class BuscarArquivoRequest : RepositorioRequest
    {
        /// <summary>
        /// Prefixo (pasta) dos arquivos buscados.
        /// </summary>
        public string ParametroBusca { get; set; }
        public bool BuscaSubDiretorios { get; set; }
    }
}
