/*
 * Wraps file operations against S3-style storage and the local disk for a unidade. Each of the
 * three async methods looks up the unidade's storage endpoint and keys through
 * Unidade.BuscarDadosArmazenamentoS3 and builds a RepositorioApi request with region us-east-1. On
 * any failure it logs the error and rethrows a plain Exception. The static helpers stand apart: an
 * image-extension check, a local folder search, an image codec lookup, and a folder-path check
 * that returns either the path or an error text.
 */
using Inside.Service.Arquivos.Domain.Dtos.Requests;
using Inside.Service.Arquivos.Domain.Dtos.Results;
using Inside.Service.Arquivos.Infra.Api;
using ServicePagamento;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public class Arquivo
    {
        
        /// <summary>
        /// Lists one level of the folder, without searching subfolders, and keeps the full keys
        /// whose last path segment matches. With nomeExato the name must be equal and the loop
        /// stops at the first hit, so at most one key comes back. Otherwise the name must start
        /// with nomeArquivoBuscado.
        /// </summary>
        public async Task<List<string>> BuscarArquivosPastaS3(int codUnidade, string pasta, string nomeArquivoBuscado, bool nomeExato = false)
        {
            try
            {
                var dadosArmazenamento = Unidade.BuscarDadosArmazenamentoS3(codUnidade);
                var resquest = new BuscarArquivoRequest()
                {
                    EndPoint = dadosArmazenamento.UrlAmbiente,
                    AccessKey = dadosArmazenamento.ChaveAcesso,
                    SecretKey = dadosArmazenamento.ChaveSecret,
                    ParametroBusca = pasta,
                    BuscaSubDiretorios = false,
                    Region = "us-east-1",
                };

                var resultado = await new RepositorioApi().BuscarArquivosAsync(resquest);
                List<string> arquivos = new List<string>();
                foreach (ArquivoResult arquivo in resultado.Arquivos)
                {
                    string nomeArquivoLocal = Path.GetFileName(arquivo.NomeArquivo);

                    // Prefix mode tests IndexOf == 0. Searching "nota" keeps ".../nota_01.pdf" but
                    // not ".../minha_nota.pdf", and an empty search string matches every file
                    // because IndexOf of "" is 0.
                    if (nomeExato ? nomeArquivoLocal.Equals(nomeArquivoBuscado) : nomeArquivoLocal.IndexOf(nomeArquivoBuscado) == 0)
                    {
                        arquivos.Add(arquivo.NomeArquivo);

                        if (nomeExato)
                        {
                            break;
                        }
                    }
                }

                return arquivos;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(nameof(BuscarArquivosPastaS3), $"{ex.Message}", "Arquivo");
                // Callers get a plain Exception whose message joins the original message and
                // source, not the original exception type.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Uses the same listing and matching as BuscarArquivosPastaS3, but for each match it
        /// awaits a separate ObterArquivoAsync call, one after another, and collects the string
        /// each call returns. Exact mode does not stop early here, so every file with an equal name
        /// is fetched.
        /// </summary>
        public async Task<List<string>> ObterArquivosPastaS3(int codUnidade, string pasta, string nomeArquivoBuscado, bool nomeExato = false)
        {
            try
            {
                var dadosArmazenamento = Unidade.BuscarDadosArmazenamentoS3(codUnidade);
                var request = new BuscarArquivoRequest()
                {
                    EndPoint = dadosArmazenamento.UrlAmbiente,
                    AccessKey = dadosArmazenamento.ChaveAcesso,
                    SecretKey = dadosArmazenamento.ChaveSecret,
                    ParametroBusca = pasta,
                    BuscaSubDiretorios = false,
                    Region = "us-east-1",
                };
                var resultado = await new RepositorioApi().BuscarArquivosAsync(request);

                List<string> arquivos =    new List<string>();
                foreach (ArquivoResult arquivo in resultado.Arquivos)
                {
                    string nomeArquivoLocal = Path.GetFileName(arquivo.NomeArquivo);

                    if (nomeExato ? nomeArquivoLocal.Equals(nomeArquivoBuscado) : nomeArquivoLocal.IndexOf(nomeArquivoBuscado) == 0)
                    {
                        var requestArquivo = new ObterArquivoApiRequest()
                        {
                            EndPoint = dadosArmazenamento.UrlAmbiente,
                            AccessKey = dadosArmazenamento.ChaveAcesso,
                            SecretKey = dadosArmazenamento.ChaveSecret,
                            NomeArquivo = arquivo.NomeArquivo,
                            Region = "us-east-1",
                        };

                        var arquivoDowload = await new RepositorioApi().ObterArquivoAsync(requestArquivo);

                        arquivos.Add(arquivoDowload);
                    }
                }

                return arquivos;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(nameof(BuscarArquivosPastaS3), $"{ex.Message}", "ArquivoMobile");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Removes the object at diretorioArquivo using the unidade's storage credentials and
        /// passes back the bool that RemoverArquivoAsync returns. Exceptions are logged and
        /// rethrown as in the other methods.
        /// </summary>
        public async Task<bool> ExcluirArquivoS3(int codUnidade, string diretorioArquivo)
        {
            try
            {
                var repositorio = new RepositorioApi();
                var dadosArmazenamento = Unidade.BuscarDadosArmazenamentoS3(codUnidade);
                 var request = new RemoverArquivoRequest()
                    {
                        EndPoint = dadosArmazenamento.UrlAmbiente,
                        AccessKey = dadosArmazenamento.ChaveAcesso,
                        SecretKey = dadosArmazenamento.ChaveSecret,
                        CaminhoArquivo = diretorioArquivo,
                        Region = "us-east-1",
                    };
                
                return await repositorio.RemoverArquivoAsync(request);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("ExcluirArquivoMobileS3", $"{ex.Message}", "Arquivo");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        public struct ArquivoModel
        {
            public string url;
            public string tipoArquivo;
            public string extensaoArquivo;
            public string mimeType;
            public string server;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match against five dotted lowercase extensions, so ".png"
        /// is true while ".PNG" and "png" are false.
        /// </summary>
        public static bool IsImagem(string extensao) {
            return new string[] { ".jpg", ".png", ".jpeg", ".bmp", ".gif" }.Contains(extensao);
            
        }

        /// <summary>
        /// Returns the full paths of files directly in caminhoPasta (not in subfolders) whose name
        /// contains nome, ignoring case, so "Nota" matches "espelho_nota.pdf". A missing folder
        /// throws DirectoryNotFoundException.
        /// </summary>
        public static List<string> BuscarArquivosPorNome(string caminhoPasta, string nome)
        {
            if (!Directory.Exists(caminhoPasta))
            {
                throw new DirectoryNotFoundException($"A pasta '{caminhoPasta}' não foi encontrada.");
            }

            // Recupera todos os arquivos na pasta
            string[] arquivos = Directory.GetFiles(caminhoPasta);

            // Filtra os arquivos cujo nome contém o termo pesquisado
            var arquivosFiltrados = arquivos.Where(arquivo =>
                Path.GetFileName(arquivo).IndexOf(nome, StringComparison.OrdinalIgnoreCase) >= 0
            ).ToList();

            return arquivosFiltrados;
        }

        /// <summary>
        /// Returns the first codec whose FormatID equals the format's Guid, or null when none
        /// matches, so callers must check for null before use.
        /// </summary>
        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] decoders = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo decoder in decoders)
                if (decoder.FormatID == format.Guid)
                    return decoder;

            return null;
        }

        /// <summary>
        /// Reads the folder path from Funcoes.Pesquisa and returns it if the folder can be listed.
        /// On any failure it logs and instead returns text starting with "Erro", followed by HTML
        /// breaks and the stack trace, so callers must tell a path from an error message by its
        /// content.
        /// </summary>
        public static String ValidaAcessoPastaArquivos(int unidade)
        {
            // This lookup sits outside the try, so its exceptions reach the caller instead of
            // becoming error text.
            String diretorio = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", $"CodEntidade = 87 AND Unidade={unidade}", false));
            try
            {
                // Throws when the path is unreadable or access is denied, which sends control to
                // the error-text return. Mono has no ACLs (Directory.GetAccessControl is not
                // supported there): listing the folder checks the same access.
                Directory.GetFileSystemEntries(diretorio);

                /*Valida se diretório existe*/
                if (!Directory.Exists(diretorio)) { throw new Exception("Diretório de arquivos não localizado ou não acessível."); }


                return diretorio;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return $"Erro {ex.Source} - {ex.Message}<br/><br/>{ex.StackTrace}";
            }
        }
    }
}
