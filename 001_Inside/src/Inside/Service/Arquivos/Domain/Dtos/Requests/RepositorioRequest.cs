namespace Inside.Service.Arquivos.Domain.Dtos.Requests
{
    /// <summary>
    /// Dados de acesso ao armazenamento S3 da unidade. EndPoint é o endereço do bucket: com
    /// caminho (http://servidor/bucket) ou com o bucket no nome do host (https://bucket.servidor).
    /// </summary>
    public abstract class RepositorioRequest
    {
        public string EndPoint { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string Region { get; set; }
    }
}
