/*
 * Lists, uploads and deletes service-order files for the mobile app. Each action first resolves
 * the unit, from the image name, the order code, a request header or an argument, and the unit's
 * S3Ativo flag chooses between ArquivoMobile's S3 methods and a local folder given by Funcoes. An
 * uploaded file passes through three places: the multipart provider writes it into the unit
 * folder, it is then moved to TempFiles under the application base directory with a standardized
 * name, and from there it is sent to S3 and deleted or moved back into the unit folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiServiceMobile.Extensions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.V2.Arquivo;
using static WebApiServiceMobile.Models.V2.Unidade;

namespace WebApiServiceMobile.Controllers
{
    public class FilesMobileController : ApiController
    {
        [Authorize]
        [HttpGet]
        public async Task<List<ArquivoModel>> GetListarImagensOs(string imagem, bool showAllFiles = false)
        {
            LogHandler.WriteAlertLog("Acessado a rota.", "GetListarImagensOs");
            try
            {
                // The unit is looked up from the image value itself. Only the local listing
                // receives showAllFiles; the S3 call does not.
                var unidade = Unidade.BuscarUnidadeProspectOS(imagem);

                var objArquivoMobile = new ArquivoMobile();

                if (unidade.S3Ativo)
                {
                    LogHandler.WriteAlertLog(
                      $"GetListarImagensOs({unidade.CodUnidade}, {imagem}, {showAllFiles})",
                      "FilesMobile"
                    );

                    return await objArquivoMobile.BuscarArquivosS3(unidade.CodUnidade, imagem);
                }
                else
                {
                    LogHandler.WriteAlertLog(
                    $"GetListarImagensOs({unidade}, {imagem}, {showAllFiles})",
                    "FilesMobile"
                    );

                    return objArquivoMobile.BuscarArquivos(unidade.CodUnidade, imagem, showAllFiles);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed unit lookup, is logged and answered with a bare
                // 500 that carries no detail.
                LogHandler.WriteErrorLog("Função: GetListarImagensOs", $"Erro: {ex.Message}",  "API/FilesMobile");
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.InternalServerError));
            }
        }

        [Authorize]
        [HttpGet]
        public async Task<List<ArquivoModel>> GetListarImagensOsSupervisor(string codOs, string codSupervisor)
        {
            // codOs needs at least eight characters, because its last eight identify the company
            // and, through the company, the unit. A shorter value throws before anything is
            // logged, and with no try block here the error goes straight to Web API.
            var unidade = Unidade.BuscarUnidadePorEmpresa(Empresa.BuscaEmpresaOS(codOs.Substring(codOs.Length - 8)));

            var objArquivoMobile = new ArquivoMobile();

            if (unidade.S3Ativo)
            {
                LogHandler.WriteAlertLog(
                       $"GetListarImagensOs({unidade}, {codOs}, {codSupervisor})",
                       "FilesMobile"
                     );
                return await objArquivoMobile.BuscarArquivosOSSupervisorS3(unidade.CodUnidade, codOs, codSupervisor);
            }
            else
            {
                LogHandler.WriteAlertLog(
                        $"GetListarImagensOs({unidade}, {codOs}, {codSupervisor})",
                        "FilesMobile"
                        );
                return objArquivoMobile.BuscarArquivosOSSupervisor(unidade.CodUnidade, codOs, codSupervisor);
            }
        }

        [Authorize]
        [Route("uploadFile")]
        [HttpPost]
        public async Task<IHttpActionResult> AdicionarImagemOs()
        {
            LogHandler.WriteAlertLog("Acessado a rota para adicionar imagens.", "AdicionarImagemOs");
            try
            {
                // GetValues throws when a header is absent, so the Unidade, Planilha and Tipo
                // headers are all required. A missing header ends in the outer catch and a 500.
                string unidade = Request.Headers.GetValues("Unidade").FirstOrDefault();
                string planilha = Request.Headers.GetValues("Planilha").FirstOrDefault();
                string tipo = Request.Headers.GetValues("Tipo").FirstOrDefault();

                // Trace de inicialização para depuração
                LogHandler.WriteAlertLog($"AdicionarImagemOs({unidade}, {planilha}, {tipo})", "FilesMobile");

                // A blank Unidade header falls back to unit 0. A non-numeric value makes
                // Convert.ToInt32 throw.
                if (string.IsNullOrWhiteSpace(unidade))
                {
                    unidade = "0";
                }

                // Inicialização da variável para payload e função de busca de unidade
                var objArquivoMobile = new ArquivoMobile();
                UnidadeModel unidadeResult = Unidade.BuscarUnidade(Convert.ToInt32(unidade));

                // Busca o diretório de armazenamento
                string diretorioArquivosUnidade = Funcoes.RetornaPastaArquivos(Convert.ToInt32(unidade));

                // Configuração para suportar o upload de arquivos e outros dados (tamanho limite)
                var provider = new CustomMultipartFormDataStreamProvider(diretorioArquivosUnidade);

                // Reads the whole multipart body and saves each file part to disk in
                // diretorioArquivosUnidade, under a name chosen by the provider, before the loop
                // renames it.
                await Request.Content.ReadAsMultipartAsync(provider);

                foreach (MultipartFileData file in provider.FileData)
                {
                    try
                    {

                        // Padronizando nome para o arquivo (sem diretório)
                        string fileName = Models.V2.ArquivoMobile.FormataNomeArquivo(file.Headers.ContentDisposition.FileName?.Trim('"'), tipo, planilha);

                        // Caminho para a pasta temporária do projeto (módulo atual)
                        string arquivoTemporario = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles\\", fileName);

                        // CreateDirectory creates TempFiles on first use and does nothing when the
                        // folder already exists.
                        Directory.CreateDirectory(Path.GetDirectoryName(arquivoTemporario));

                        // Apaga arquivo da pasta temporária
                        if (File.Exists(arquivoTemporario))
                        {
                            // File.Move throws when its destination exists, so a leftover file
                            // with the same formatted name is removed first.
                            File.Delete(arquivoTemporario);
                        }

                        // Guarda o arquivo temporariamente para ser alocado no caminho final definido no DataBase
                        File.Move(file.LocalFileName, arquivoTemporario);

                        // S3 units upload from the temporary copy and then delete it. Local units
                        // move the copy into the unit folder, first deleting any file with the
                        // same name, because File.Move cannot overwrite.
                        if (unidadeResult.S3Ativo)
                        {
                            FileInfo arquivoInfo = new FileInfo(arquivoTemporario);

                            await objArquivoMobile.SalvarArquivoS3(Convert.ToInt32(unidade), planilha, tipo, arquivoInfo);
                            File.Delete(arquivoTemporario); //Após salvar imagem no s3, deleta da pasta temporária.
                        }
                        else
                        {
                            string endFileName = Path.Combine(diretorioArquivosUnidade, fileName);

                            // Apaga arquivo na pasta SGS/Arquivos
                            if (File.Exists(endFileName))
                            {
                                File.Delete(endFileName);
                            }

                            // Move o arquivo para a pasta SGS/Arquivos
                            File.Move(arquivoTemporario, endFileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one file is logged and rethrown, which stops the loop.
                        // Files handled earlier stay stored, and the outer catch turns the error
                        // into a 500.
                        LogHandler.WriteErrorLog("AdicionarImagemOs", $"Erro ao processar arquivo: {ex.Message}", "API/FilesMobile");
                        throw;
                    }
                }

                // Reached only after every file part succeeds, which includes a request with no
                // file parts at all.
                return Ok("Arquivos processados e adicionados com sucesso.");
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("AdicionarImagemOs()", $"Erro: {ex.Message}", "API/FilesMobile");
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.InternalServerError));
            }
        }

        /// <summary>
        /// Answers both POST and DELETE and picks the S3 or local deletion from the unit's S3Ativo
        /// flag.
        /// </summary>
        [Authorize]
        [HttpPost]
        [HttpDelete]
        public async Task<bool> ExcluirImagemOs(string imagem, int unidade)
        {
            // Unit 0 cannot identify the storage folder, so the request is refused with a plain
            // exception, which Web API reports as a server error.
            if (unidade == 0)
            {
                throw new Exception("Não é possível identificar a pasta correta de diretório de arquivos, atualize o aplicativo para realizar essa operação.");
            }

            var unidadeResult = Unidade.BuscarUnidade(unidade);

            var objArquivoMobile = new ArquivoMobile();

            if (unidadeResult.S3Ativo)
            {
                LogHandler.WriteAlertLog(
                        $"ExcluirImagemOs({imagem}, {unidade})",
                        "FilesMobile"
                        );

                return await objArquivoMobile.ExcluirArquivosS3(imagem, unidade);
            }
            else
            {
                LogHandler.WriteAlertLog(
                        $"ExcluirImagemOs({imagem}, {unidade})",
                        "FilesMobile"
                       );
                return objArquivoMobile.ExcluirArquivo(imagem, unidade);
            }
        }

        [Authorize]
        [HttpPost]
        [Obsolete] //deprecated
        public bool ExcluirImagemOs(string imagem)
        {
            LogHandler.WriteAlertLog(
                       $"excluirImagemOs({imagem})",
                       "FilesMobile"
                    );

            // Obsolete overload that never checks S3Ativo and always passes unit 0 to
            // ExcluirArquivo.
            return new ArquivoMobile().ExcluirArquivo(imagem, 0);
        }

        [Authorize]
        [HttpDelete]
        [Obsolete] //deprecated
        public bool DeleteImagemOs(string imagem)
        {
            LogHandler.WriteAlertLog(
                     $"DeleteImagemOs({imagem})",
                     "FilesMobile"
                  );

            // Performs the same deletion as the obsolete POST overload, reached through HTTP
            // DELETE.
            return new ArquivoMobile().ExcluirArquivo(imagem, 0);
        }

        [Authorize]
        [HttpPost]
        [Obsolete] //deprecated
        public List<ArquivoModel> GerarImagemDownload([FromBody] dynamic data)
        {
            var msg = "gerarImagemDownload({0})";

            // The log entry is written before validation, so rejected requests are logged as well.
            LogHandler.WriteAlertLog(
                    string.Format(msg, data["nome"]),
                    "FilesMobile"
               );

            string nomeArquivo = data["nome"];
            string arquivoSelecionado = data["arquivo"];

            // Both names must be non-blank plain file names. A value with a directory part, such
            // as "x/a.jpg", differs from its GetFileName result and gets a 400.
            if (string.IsNullOrWhiteSpace(nomeArquivo) || string.IsNullOrWhiteSpace(arquivoSelecionado)
                || Path.GetFileName(nomeArquivo) != nomeArquivo || Path.GetFileName(arquivoSelecionado) != arquivoSelecionado)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadRequest));
            }

            return new ArquivoMobile().MoverUploadProspectMobile(arquivoSelecionado, nomeArquivo);
        }

        [System.Web.Http.Route("api/checkFileDirectory")]
        [System.Web.Http.HttpGet]
        public string ValidaDiretorioArquivos(int unidade)
        {
            // Routed at api/checkFileDirectory. The unit number comes from the query string, and
            // the returned text comes from Arquivo.ValidaAcessoPastaArquivos.
            LogHandler.WriteAlertLog(
                     $"ValidaDiretorioArquivos(unidade)",
                     "FilesMobile"
                  );

            return Arquivo.ValidaAcessoPastaArquivos(unidade);
        }
    }
}
