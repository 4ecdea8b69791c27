using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Inside.Service.Arquivos.Domain.Dtos.Requests;
using Inside.Service.Arquivos.Domain.Dtos.Results;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Inside.Service.Arquivos.Infra.Api
{
    /// <summary>
    /// Repositório de arquivos das unidades num armazenamento compatível com S3, no endereço que
    /// cada requisição traz.
    /// </summary>
    public class RepositorioApi
    {
        /// <summary>
        /// Pasta local onde ObterArquivoAsync grava os arquivos baixados.
        /// </summary>
        public static string DIRETORIO_DOWNLOAD = Path.Combine(Path.GetTempPath(), "Inside.Service.Arquivos");

        /// <summary>
        /// Lista as chaves que começam por ParametroBusca; sem BuscaSubDiretorios fica só no nível
        /// da pasta.
        /// </summary>
        public async Task<BuscarArquivoResult> BuscarArquivosAsync(BuscarArquivoRequest request)
        {
            var resultado = new BuscarArquivoResult();

            using (var client = CriarCliente(request, out string bucket))
            {
                var listar = new ListObjectsV2Request
                {
                    BucketName = bucket,
                    Prefix = request.ParametroBusca ?? string.Empty,
                    Delimiter = request.BuscaSubDiretorios ? null : "/"
                };

                ListObjectsV2Response resposta;
                do
                {
                    resposta = await client.ListObjectsV2Async(listar);
                    foreach (var objeto in resposta.S3Objects)
                    {
                        resultado.Arquivos.Add(new ArquivoResult { NomeArquivo = objeto.Key });
                    }
                    listar.ContinuationToken = resposta.NextContinuationToken;
                }
                while (resposta.IsTruncated);
            }

            return resultado;
        }

        /// <summary>
        /// Baixa o arquivo para DIRETORIO_DOWNLOAD, com o mesmo nome, e devolve o caminho local.
        /// </summary>
        public async Task<string> ObterArquivoAsync(ObterArquivoApiRequest request)
        {
            Directory.CreateDirectory(DIRETORIO_DOWNLOAD);
            string caminhoLocal = Path.Combine(DIRETORIO_DOWNLOAD, Path.GetFileName(request.NomeArquivo));

            using (var client = CriarCliente(request, out string bucket))
            using (var resposta = await client.GetObjectAsync(bucket, request.NomeArquivo))
            using (var arquivo = File.Create(caminhoLocal))
            {
                await resposta.ResponseStream.CopyToAsync(arquivo);
            }

            return caminhoLocal;
        }

        public async Task<bool> SalvarArquivoAsync(SalvarArquivoRequest request)
        {
            using (var client = CriarCliente(request, out string bucket))
            {
                var resposta = await client.PutObjectAsync(new PutObjectRequest
                {
                    BucketName = bucket,
                    Key = request.DiretorioDestino,
                    FilePath = request.DiretorioArquivo,
                    UseChunkEncoding = false
                });

                return resposta.HttpStatusCode == HttpStatusCode.OK;
            }
        }

        public async Task<bool> RemoverArquivoAsync(RemoverArquivoRequest request)
        {
            using (var client = CriarCliente(request, out string bucket))
            {
                var resposta = await client.DeleteObjectAsync(bucket, request.CaminhoArquivo);

                return resposta.HttpStatusCode == HttpStatusCode.NoContent || resposta.HttpStatusCode == HttpStatusCode.OK;
            }
        }

        /// <summary>
        /// Separa o bucket do endereço do serviço: o primeiro trecho do caminho
        /// (http://servidor/bucket) ou, sem caminho, o primeiro nome do host
        /// (https://bucket.servidor). O acesso é sempre por caminho e o envio vai num corpo
        /// simples (sem aws-chunked nem checksums extras), o que serve a qualquer servidor
        /// compatível.
        /// </summary>
        private static AmazonS3Client CriarCliente(RepositorioRequest request, out string bucket)
        {
            var endereco = new Uri(request.EndPoint);
            string caminho = endereco.AbsolutePath.Trim('/');
            string servico;

            if (!string.IsNullOrEmpty(caminho))
            {
                bucket = caminho.Split('/')[0];
                servico = endereco.GetLeftPart(UriPartial.Authority);
            }
            else
            {
                int ponto = endereco.Host.IndexOf('.');
                bucket = endereco.Host.Substring(0, ponto);
                servico = $"{endereco.Scheme}://{endereco.Host.Substring(ponto + 1)}{(endereco.IsDefaultPort ? string.Empty : ":" + endereco.Port)}";
            }

            var config = new AmazonS3Config
            {
                ServiceURL = servico,
                ForcePathStyle = true,
                AuthenticationRegion = request.Region,
                RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
                ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED
            };

            return new AmazonS3Client(new BasicAWSCredentials(request.AccessKey, request.SecretKey), config);
        }
    }
}
