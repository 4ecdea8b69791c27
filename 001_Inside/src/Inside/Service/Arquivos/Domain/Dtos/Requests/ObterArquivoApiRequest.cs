namespace Inside.Service.Arquivos.Domain.Dtos.Requests
{
    public class ObterArquivoApiRequest : RepositorioRequest
    {
        /// <summary>
        /// Chave completa do arquivo no bucket.
        /// </summary>
        public string NomeArquivo { get; set; }
    }
}
