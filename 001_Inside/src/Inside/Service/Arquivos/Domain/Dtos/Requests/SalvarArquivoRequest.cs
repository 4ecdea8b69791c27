namespace Inside.Service.Arquivos.Domain.Dtos.Requests
{
    public class SalvarArquivoRequest : RepositorioRequest
    {
        /// <summary>
        /// Caminho local do arquivo enviado.
        /// </summary>
        public string DiretorioArquivo { get; set; }

        /// <summary>
        /// Chave de destino no bucket.
        /// </summary>
        public string DiretorioDestino { get; set; }
    }
}
