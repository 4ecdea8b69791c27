namespace Inside.Service.Arquivos.Domain.Dtos.Requests
{
    public class RemoverArquivoRequest : RepositorioRequest
    {
        /// <summary>
        /// Chave completa do arquivo no bucket.
        /// </summary>
        public string CaminhoArquivo { get; set; }
    }
}
