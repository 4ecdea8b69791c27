namespace Inside.Service.Arquivos.Domain.Dtos.Results
{
    public class ArquivoResult
    {
        /// <summary>
        /// Chave completa do arquivo no bucket, com a pasta.
        /// </summary>
        public string NomeArquivo { get; set; }
    }
}
