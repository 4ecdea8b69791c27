/*
 * Handles portal files (images, useful-file lists, digital-acceptance PDFs and their attachments,
 * budget PDFs and staff photos) either on local disk under the application's base directory or in
 * S3 storage reached through RepositorioApi. Static path helpers at the top turn a unit code,
 * zero-padded to four digits, into a folder or key prefix for each store, and most other methods
 * build on them. Each S3 request built here takes the unit's endpoint and keys from
 * Unidade.BuscarDadosArmazenamentoS3 and uses region us-east-1. Temporary copies go to TempFiles
 * or TempRelatorios and are returned as relative paths for display. Many methods log through
 * LogHandler and rethrow a plain Exception that carries only the message text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Specialized;
using WebApiServiceMobile.Handlers;
using Inside.Service.Arquivos.Domain.Dtos.Requests;
using Inside.Service.Arquivos.Infra.Api;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Derives from Arquivo, whose IsImagem, BuscarArquivosPastaS3, ObterArquivosPastaS3 and
    /// ExcluirArquivoS3 are called here. The constructor does nothing and the class declares no
    /// instance fields, so methods work only from their arguments and the static paths.
    /// </summary>
    public class ArquivoPortal : Arquivo
    {
        /// <summary>
        /// The local roots are appended directly to AppDomain BaseDirectory with no leading
        /// backslash, so they rely on BaseDirectory ending in a separator. The two temporary roots
        /// end with a backslash so helpers can append a bare file name.
        /// </summary>
        public static string DIRETORIO_PADRAO_ARQUIVOS_PORTAL = System.AppDomain.CurrentDomain.BaseDirectory + @"PortalService\img";
        public static string DIRETORIO_ARQUIVOS_PORTAL_LOCAL = System.AppDomain.CurrentDomain.BaseDirectory + @"Arquivos\Portal";
        public static string DIRETORIO_TEMPORARIO_ARQUIVOS_PORTAL = System.AppDomain.CurrentDomain.BaseDirectory + @"TempRelatorios\";
        public static string DIRETORIO_TEMPORARIO_ACEITE_DIGITAL_LOCAL = System.AppDomain.CurrentDomain.BaseDirectory + @"TempFiles\ArquivosAceiteDigital\";
        public static string DIRETORIO_TEMPORARIO_ORCAMENTOS_LOCAL = System.AppDomain.CurrentDomain.BaseDirectory + @"TempFiles\Orcamentos\";

        /// <summary>
        /// Bucket prefixes use forward slashes and end with one, so a key is formed by appending a
        /// unit folder or file name directly.
        /// </summary>
        public static string DIRETORIO_ARQUIVOS_BUCKET = @"IntegraService/Arquivos/";
        public static string DIRETORIO_IMAGENS_PORTAL_BUCKET = @"IntegraService/PortalService/img/";
        public ArquivoPortal()
        {
        }
        /// <summary>
        /// Example: codUnidade 7 gives "IntegraService/Arquivos/0007/". Path.Combine inserts
        /// nothing because the prefix already ends in '/'. Codes above 9999 keep all their digits,
        /// since PadLeft only pads.
        /// </summary>
        public static string FormataDiretorioArquivoUtilS3(int codUnidade)
        {
            return Path.Combine(DIRETORIO_ARQUIVOS_BUCKET, codUnidade.ToString().PadLeft(4,'0') + @"/");
        }
        /// <summary>
        /// Uses the same padding as the S3 variant but with backslashes and the local root, so unit
        /// 12 gives "...Arquivos\Portal\0012\". The trailing backslash lets ExcluirArquivoUtil
        /// append a file name by plain concatenation.
        /// </summary>
        public static string FormataDiretorioArquivoUtilLocal(int codUnidade)
        {
            return DIRETORIO_ARQUIVOS_PORTAL_LOCAL + @"\" + codUnidade.ToString().PadLeft(4, '0') + @"\";
        }
        /// <summary>
        /// Keeps only the file name of the given path, so files with the same name from different
        /// folders map to the same temporary copy.
        /// </summary>
        public static string FormataDiretorioTemporarioAceiteDigital(string diretorioArquivo)
        {
            return DIRETORIO_TEMPORARIO_ACEITE_DIGITAL_LOCAL + Path.GetFileName(diretorioArquivo);
        }
        public static string FormataDiretorioTemporarioPortal(string diretorioArquivo)
        {
            return DIRETORIO_TEMPORARIO_ARQUIVOS_PORTAL + Path.GetFileName(diretorioArquivo);
        }
        /// <summary>
        /// Appends the acceptance subfolder to whatever contracts directory the unit returns. If
        /// that value already ends in a backslash, the result holds a doubled separator, which the
        /// S3 variant below collapses.
        /// </summary>
        public static string FormataDiretorioAceiteDigital(int codUnidade)
        {
            return Unidade.BuscarDiretorioContratos(codUnidade) +  @"\ArquivosAceiteDigital\";
        }
        public static string FormataDiretorioAceiteDigitalS3(int codUnidade)
        {
            // Example: "D:\Contratos\" + "\ArquivosAceiteDigital\" becomes
            // "D:\Contratos\ArquivosAceiteDigital\". The Replace also collapses any other doubled
            // backslash in the value, including a leading one.
            return (Unidade.BuscarDiretorioContratos(codUnidade) + @"\ArquivosAceiteDigital\").Replace(@"\\", @"\");
        }
        /// <summary>
        /// Example: numOrcamento 150 with the default extension gives
        /// "...TempFiles\Orcamentos\Orc150.pdf". A custom extension must include its dot.
        /// </summary>
        public static string FormataDiretorioOrcamentoLocal(int numOrcamento,string extensao = ".pdf")
        {
            return $"{DIRETORIO_TEMPORARIO_ORCAMENTOS_LOCAL}Orc{numOrcamento}{extensao}";
        }

        /// <summary>
        /// Code 0 selects the shared portal image folder, which is returned without being checked
        /// or created. A positive code returns the padded unit folder under Arquivos\Portal and
        /// creates it on first use. A negative code gets a padded path (-5 gives "00-5") that is
        /// neither created nor checked.
        /// </summary>
        public string RetornaDiretorioUnidade(int codUnidade = 0)
        {
            try
            {
                var diretorioUn = Path.Combine(DIRETORIO_ARQUIVOS_PORTAL_LOCAL, $"{codUnidade.ToString().PadLeft(4, '0')}\\");

                if ((codUnidade > 0) && !Directory.Exists(diretorioUn))
                {
                    Directory.CreateDirectory(diretorioUn);
                }

                return codUnidade == 0 ? DIRETORIO_PADRAO_ARQUIVOS_PORTAL : diretorioUn;

            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("RetornaDiretorioUnidade", $"{e.Message}" , "Arquivo");
                // Throwing a new Exception drops the original exception type and stack, so callers
                // see only the message and source text.
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }

        /// <summary>
        /// Lists image files in the shared portal folder only (code 0), top level only. The
        /// extension check is case-insensitive through ToLower. Size is the byte length
        /// integer-divided by 1024, so a 1,500-byte file reports 1 and anything under 1 KB reports
        /// 0.
        /// </summary>
        public async Task<List<PhotoViewModel>> BuscarArquivosLocal()
        {
            try
            {
                List<PhotoViewModel> imagens = new List<PhotoViewModel>();
                var diretorio = RetornaDiretorioUnidade(0);
                var diretorioInfo = new DirectoryInfo(diretorio);
                // The enumeration runs on a pool thread and assigns imagens inside the lambda.
                // Awaiting the task guarantees the list is filled before it is returned.
                await Task.Factory.StartNew(() => imagens = diretorioInfo.EnumerateFiles()
                        .Where(fi => new[] { ".jpeg", ".jpg", ".bmp", ".png", ".gif", ".tiff" }.Contains(fi.Extension.ToLower()))
                        .Select(fi => new PhotoViewModel { Name = fi.Name, Created = fi.CreationTime, Modified = fi.LastWriteTime, Size = fi.Length / 1024 })
                        .ToList());
                return imagens;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("BuscarArquivosPortal", $"{e.Message}" , "Arquivo");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }

        /// <summary>
        /// Queries the portal image prefix in the given unit's bucket, top level only, with that
        /// unit's endpoint and keys.
        /// </summary>
        public async Task<List<PhotoViewModel>> BuscarArquivosS3(int unidade)
        {
            try
            {
                List<PhotoViewModel> imagens = new List<PhotoViewModel>();
                var dadosArmazenamento = Unidade.BuscarDadosArmazenamentoS3(unidade);
                BuscarArquivoRequest buscarArquivoRequest = new BuscarArquivoRequest
                {
                    EndPoint = dadosArmazenamento.UrlAmbiente,
                    AccessKey = dadosArmazenamento.ChaveAcesso,
                    SecretKey = dadosArmazenamento.ChaveSecret,
                    ParametroBusca = DIRETORIO_IMAGENS_PORTAL_BUCKET,
                    BuscaSubDiretorios = false,
                    Region = "us-east-1"
                };
                var buscarArquivoResult = await new RepositorioApi().BuscarArquivosAsync(buscarArquivoRequest);
                return imagens;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("BuscarArquivosPortal", $"{e.Message}", "Arquivo");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }
        /// <summary>
        /// A positive unidade lists that one unit's folder, while zero or a negative value lists
        /// every code from Unidade.BuscarCodigosUnidades. Entries carry only name and extension, so
        /// same-named files from different units show up as separate entries with no unit marker.
        /// </summary>
        public List<Portal.ArquivosUteis> BuscarArquivosUteisLocal(int unidade)
        {
            List<Portal.ArquivosUteis> arquivos = new List<Portal.ArquivosUteis>();
            List<int> unidades = new List<int>();

            if (unidade > 0)
            {
                unidades.Add(unidade);
            }
            else
            {
                unidades = Unidade.BuscarCodigosUnidades().Select(u => u.CodUnidade).ToList();
            }
            foreach (int un in unidades)
            {
                var diretorio = FormataDiretorioArquivoUtilLocal(un);
                // A missing folder is created and contributes nothing on this call; only a folder
                // that already existed is read.
                if (!Directory.Exists(diretorio))
                {
                    Directory.CreateDirectory(diretorio);
                }
                else
                {
                    var diretorioInfo = new DirectoryInfo(diretorio);
                    foreach(var arq in diretorioInfo.GetFiles())
                    {
                        var arquivoUtil = new Portal.ArquivosUteis
                        {
                            nome = arq.Name,
                            extencao = arq.Extension,
                            armazenadoS3 = false
                        };
                        arquivos.Add(arquivoUtil);

                    }
                }
            }
            return arquivos;
        }

        /// <summary>
        /// The S3 counterpart covers one unit only: unidade 0 is not expanded to all units but is
        /// padded to "0000". NomeArquivo holds a full key, so the Path calls strip the prefix;
        /// "IntegraService/Arquivos/0007/manual.pdf" yields "manual.pdf" and ".pdf".
        /// </summary>
        public async Task<List<Portal.ArquivosUteis>> BuscarArquivosUteisS3(int unidade)
        {
            List<Portal.ArquivosUteis> arquivos = new List<Portal.ArquivosUteis>();
            var dadosArmazenamento = Unidade.BuscarDadosArmazenamentoS3(unidade);
            var diretorio = FormataDiretorioArquivoUtilS3(unidade);
            BuscarArquivoRequest buscarArquivoRequest = new BuscarArquivoRequest
            {
                EndPoint = dadosArmazenamento.UrlAmbiente,
                AccessKey = dadosArmazenamento.ChaveAcesso,
                SecretKey = dadosArmazenamento.ChaveSecret,
                ParametroBusca = diretorio,
                BuscaSubDiretorios = false,
                Region = "us-east-1"
            };
            var buscarArquivoResult = await new RepositorioApi().BuscarArquivosAsync(buscarArquivoRequest);

            foreach (var arq in buscarArquivoResult.Arquivos)
            {
                var arquivoUtil = new Portal.ArquivosUteis
                {
                    nome = Path.GetFileName(arq.NomeArquivo),
                    extencao = Path.GetExtension(arq.NomeArquivo),
                    armazenadoS3 = true
                };
                arquivos.Add(arquivoUtil);
            }

            return arquivos;
        }
        /// <summary>
        /// Resolves the stored PDF path for the acceptance and checks that it exists before copying
        /// it to the temporary folder. There is no try/catch here, so FileNotFoundException reaches
        /// the caller with its type intact.
        /// </summary>
        public string ObterArquivoTemporarioAceiteDigitalLocal(int codigoAceite)
        {
            string diretorioArquivoPDF = AceiteDigital.BuscarDiretorioPDF(codigoAceite);
            if (!File.Exists(diretorioArquivoPDF))
            {
                throw new FileNotFoundException("Não foi possível localizar o arquivo ou o servidor não tem acesso. Por favor, entre em contato com a empresa.");
            }

            return CriarArquivoTemporarioAceiteDigitalLocal(diretorioArquivoPDF);

        }
        public async Task<string> ObterArquivoTemporarioAceiteDigitalS3(int codigoAceite,Unidade.UnidadeModel unidade)
        {
            try
            {
                // Only the file name of the backup path is used. It is looked up under the unit's
                // acceptance folder, with backslashes turned into slashes to form a bucket prefix,
                // and the first match is taken. That string then becomes the File.Copy source in
                // CriarArquivoTemporarioAceiteDigitalLocal, so it must be a readable local path.
                var diretorioArquivoPDF = Path.GetFileName(AceiteDigital.BuscarDiretorioPDFBackup(codigoAceite));
                var arquivoPDFS3 = (await ObterArquivosPastaS3(unidade.CodUnidade,FormataDiretorioAceiteDigital(unidade.CodUnidade).Replace(@"\", @"/"), diretorioArquivoPDF,true)).FirstOrDefault();
                if (string.IsNullOrWhiteSpace(arquivoPDFS3))
                {
                    // This is thrown inside the try, so the catch logs it and rethrows it as a
                    // plain Exception. Callers cannot catch FileNotFoundException from this
                    // method.
                    throw new FileNotFoundException("Não foi possível localizar o arquivo ou o servidor não tem acesso. Por favor, entre em contato com a empresa.");
                }

                return CriarArquivoTemporarioAceiteDigitalLocal(arquivoPDFS3);
               
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("ObterArquivoTemporarioAceiteDigitalS3", $"{e.Message}" , "ArquivoPortal");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }
        /// <summary>
        /// The search prefix is the unit's photo directory, with backslashes turned into slashes,
        /// plus "C", without subfolders. Each image key is downloaded by ObterArquivoAsync to a
        /// local path, read from there, and turned into a 42x42 Base64 thumbnail by
        /// ImagemFuncionario.ResizeImage.
        /// </summary>
        public async Task<List<ImagemFuncionario>> ObterImagemFuncionarioHorusS3(int codUnidade)
        {
            try
            {
                var dadosArmazenamento = Unidade.BuscarDadosArmazenamentoS3(codUnidade);
                var diretorio = Unidade.BuscarDiretorioFotos(codUnidade).Replace(@"\", @"/");
                BuscarArquivoRequest buscarArquivoRequest = new BuscarArquivoRequest
                {
                    EndPoint = dadosArmazenamento.UrlAmbiente,
                    AccessKey = dadosArmazenamento.ChaveAcesso,
                    SecretKey = dadosArmazenamento.ChaveSecret,
                    ParametroBusca = $"{diretorio}C",
                    BuscaSubDiretorios = false,
                    Region = "us-east-1"
                };
                var buscarArquivoResult = await new RepositorioApi().BuscarArquivosAsync(buscarArquivoRequest);
                List<ImagemFuncionario> imagensMobile = new List<ImagemFuncionario>();
                foreach (var arq in buscarArquivoResult.Arquivos)
                {
                    // IsImagem receives the extension with its dot, and non-image keys are skipped
                    // without being downloaded.
                    if (Arquivo.IsImagem(Path.GetExtension(arq.NomeArquivo)))
                    {
                        ObterArquivoApiRequest obterArquivoRequest = new ObterArquivoApiRequest
                        {
                            EndPoint = dadosArmazenamento.UrlAmbiente,
                            AccessKey = dadosArmazenamento.ChaveAcesso,
                            SecretKey = dadosArmazenamento.ChaveSecret,
                            NomeArquivo = arq.NomeArquivo,
                            Region = "us-east-1"
                        };
                        var diretorioArquivo = await new RepositorioApi().ObterArquivoAsync(obterArquivoRequest);
                        byte[] img = File.ReadAllBytes(diretorioArquivo);
                        string base64 = Convert.ToBase64String(img);
                        // Example: "ab12-foto.jpg" splits into "ab12" and "foto.jpg", and
                        // stripping non-digits from the first part gives codCliente 12. A name
                        // with no '-' makes the [1] index throw, and a first part with no digits
                        // makes Convert.ToInt32 throw. Either case aborts the whole list through
                        // the catch.
                        var arrCodCliente = Path.GetFileName(diretorioArquivo).Split('-');
                        int codCliente = Convert.ToInt32(Regex.Replace(arrCodCliente[0], "[^0-9]", ""));
                        var anexo = arrCodCliente[1];
                        imagensMobile.Add(new ImagemFuncionario { CodCliente = codCliente, Base64 = new ImagemFuncionario().ResizeImage(diretorioArquivo, new System.Drawing.Size(42, 42), 111) });
                    }
                }
                // Entries whose thumbnail came back null or empty are dropped, so the result can
                // be shorter than the number of images found.
                imagensMobile.RemoveAll(x => string.IsNullOrEmpty(x.Base64));

                return imagensMobile;
            }
            catch (Exception e)
            {
                // No log is written here before rethrowing.
                throw new Exception(e.Message + "-" + e.Source);
            }
        }
        /// <summary>
        /// Copies with overwrite enabled, so a repeated request replaces the earlier copy. The
        /// temporary folder must already exist or File.Copy throws. The returned relative backslash
        /// path points at the same folder under BaseDirectory that
        /// FormataDiretorioTemporarioAceiteDigital writes to.
        /// </summary>
        public string CriarArquivoTemporarioAceiteDigitalLocal(string caminhoArquivoPDF)
        {
            try
            {
                string diretorioArquivoPDFTemp = FormataDiretorioTemporarioAceiteDigital(caminhoArquivoPDF);
                File.Copy(caminhoArquivoPDF, diretorioArquivoPDFTemp, true);
                return $"TempFiles\\ArquivosAceiteDigital\\{Path.GetFileName(caminhoArquivoPDF)}";
            }

            catch (Exception e)
            {

                throw new Exception($"{e.Message}-{e.Source}");
            }
        }
        /// <summary>
        /// Writes a quality-75 JPEG into TempRelatorios under the source's file name, scaled to fit
        /// within 1500x1500 with aspect ratio kept. Example: 3000x2000 gives ratios 0.5 and 0.75,
        /// so 0.5 is used and the copy is 1500x1000. A 600x400 image gets ratio 2.5 and is enlarged
        /// to 1500x1000. The name keeps its original extension even though the content is JPEG.
        /// </summary>
        public string CriarArquivoTemporarioPortalLocal(string caminhoArquivo)
        {
            string diretorioArquivoTemporario = FormataDiretorioTemporarioPortal(caminhoArquivo);

            using (var imgx = Image.FromFile(caminhoArquivo))
            {
                var largura = 1500;
                var altura = 1500;

                var ratioX = (double)largura / imgx.Width;
                var ratioY = (double)altura / imgx.Height;
                // use whichever multiplier is smaller
                var ratio = Math.Min(ratioX, ratioY);

                // now we can get the new height and width
                var newWidth = (int)(imgx.Width * ratio);
                var newHeight = (int)(imgx.Height * ratio);

                // The Bitmap size constructor scales the source while copying. Disposing imgx at
                // the end of the outer using releases the lock Image.FromFile holds on the source
                // file.
                using (var bitmap = new Bitmap(imgx, newWidth, newHeight))
                {
                    var encoderParameters = new EncoderParameters(1);
                    encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 75L);
                    ImageCodecInfo jpgEncoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);

                    bitmap.Save(diretorioArquivoTemporario, jpgEncoder, encoderParameters);

                }
            }
            // Returns a URL-style path with forward slashes, unlike the backslash path returned
            // for acceptance copies.
            return $"/TempRelatorios/{Path.GetFileName(caminhoArquivo)}";
        }
        /// <summary>
        /// Deletes by file name from the acceptance temporary folder, so the argument may be a full
        /// original path or just the name. File.Delete does nothing when the file is absent but the
        /// folder exists.
        /// </summary>
        public void ExcluirCopiaTemporariaAceiteDigital(string caminhoArquivoPDF)
        {
            try
            {

                LogHandler.WriteErrorLog("ExcluirCopiaTemporariaAceiteDigital", "caminhoArquivoPDF", "ArquivoPortal");
                File.Delete(FormataDiretorioTemporarioAceiteDigital(caminhoArquivoPDF));
            }
            catch (Exception e)
            {

                LogHandler.WriteErrorLog("ExcluirCopiaTemporariaAceiteDigital", $"{e.Message}", "ArquivoPortal");
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Deletes from the shared portal image folder (code 0), not from a unit folder. After
        /// Funcoes.FileExists passes, the name is used as a Directory.GetFiles search pattern, and
        /// the first match is deleted on a pool thread. The success message echoes the requested
        /// name.
        /// </summary>
        public async Task<PhotoActionResult> ExcluirArquivoPortalLocal(string arquivo)
        {
            try
            {
                var diretorioUnidade = RetornaDiretorioUnidade(0);
                if (!Funcoes.FileExists(diretorioUnidade,arquivo))
                {
                    throw new FileNotFoundException("Arquivo não localizado para eliminação");
                }
                string filePath = Directory.GetFiles(diretorioUnidade, arquivo).FirstOrDefault();
                await Task.Factory.StartNew(() => File.Delete(filePath));
                PhotoActionResult putImagePhotoActionResult = new PhotoActionResult
                {
                    Successful = true,
                    Message = $"{arquivo} excluído com sucesso"
                };

                return putImagePhotoActionResult;

            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("ExcluirArquivoPortal", $"{e.Message}", "ArquivoPortal");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }

        public async Task<bool> ExcluirArquivoPortalS3(string arquivo,int codUnidade)
        {
            try
            {
                // The name is looked up under the portal image prefix, and the first match is
                // deleted through ExcluirArquivoS3. Both a missing match and a false delete result
                // raise exceptions that the catch rewraps, so the method either returns true or
                // throws.
                var arquivoExcluir = (await BuscarArquivosPastaS3(codUnidade, DIRETORIO_IMAGENS_PORTAL_BUCKET, arquivo, true)).FirstOrDefault();
                if (string.IsNullOrWhiteSpace(arquivoExcluir))
                {
                    throw new FileNotFoundException("Arquivo não localizado para eliminação");
                }

                var deletou = await ExcluirArquivoS3(codUnidade, arquivoExcluir);
                if(!deletou)
                {
                    throw new Exception("Não possível eliminar o arquivo no armazenamento S3, entre em contato com administrador do sistema");
                }
                return deletou;

            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("ExcluirArquivoPortalS3", $"{e.Message}", "Arquivo");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }
        /// <summary>
        /// Before deleting, ArquivoDentroDoDiretorio rejects names that resolve outside the unit
        /// folder, and Funcoes.FileExists confirms the file is present. Both failures give the same
        /// not-found message. The rethrow keeps only the message, without the source suffix.
        /// </summary>
        public bool ExcluirArquivoUtil(string arquivo, int unidade)
        {
            try
            {
                var diretorio = FormataDiretorioArquivoUtilLocal(unidade);
                if (!ArquivoDentroDoDiretorio(diretorio, arquivo) || !Funcoes.FileExists(diretorio, arquivo))
                {
                    throw new FileNotFoundException("Arquivo não localizado para eliminação");
                }
                File.Delete(diretorio+arquivo);
                return true;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("ExcluirArquivoUtil", $"{e.Message}", "Arquivo");
                throw new Exception($"{e.Message}");
            }
        }

        /// <summary>
        /// Follows the same flow as ExcluirArquivoPortalS3 but under the unit's padded useful-files
        /// prefix. Here only a null first result counts as not found.
        /// </summary>
        public async Task<bool> ExcluirArquivoUtilS3(string arquivo,int codUnidade)
        {
            try
            {
                var diretorio = FormataDiretorioArquivoUtilS3(codUnidade);
                var arquivoExcluir = (await BuscarArquivosPastaS3(codUnidade, diretorio, arquivo, true)).FirstOrDefault();
                if (arquivoExcluir == null)
                {
                    throw new FileNotFoundException("Arquivo não localizado para eliminação");
                }

                var deletou = await ExcluirArquivoS3(codUnidade, arquivoExcluir);
                if (!deletou)
                {
                    throw new Exception("Não possível eliminar o arquivo no armazenamento S3, entre em contato com administrador do sistema");
                }
                return deletou;

            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("ExcluirArquivoUtilS3", $"{e.Message}" , "ArquivoPortal");
                throw new Exception($"{e.Message}");
            }
        }

        public async Task SalvarArquivoUtilS3(int unidade,FileInfo arquivo)
        {
            try
            {
                RepositorioApi repository = new RepositorioApi();
                var dadosArmazenamento = Unidade.BuscarDadosArmazenamentoS3(unidade);
                var diretorioDestino = FormataDiretorioArquivoUtilS3(unidade);
                SalvarArquivoRequest salvarArquivoRequest = new SalvarArquivoRequest
                {
                    EndPoint = dadosArmazenamento.UrlAmbiente,
                    AccessKey = dadosArmazenamento.ChaveAcesso,
                    SecretKey = dadosArmazenamento.ChaveSecret,
                    DiretorioArquivo = arquivo.FullName,
                    DiretorioDestino = diretorioDestino+arquivo.Name,
                    Region = "us-east-1"
                };
                if (!await repository.SalvarArquivoAsync(salvarArquivoRequest))
                {
                    throw new Exception("Não possível gravar o arquivo no armazenamento S3, entre em contato com administrador do sistema");
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("SalvarArquivoS3", $"{e.Message}" , "Arquivo");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }

        /// <summary>
        /// Only the first uploaded file is used. The form field "name" chooses the fixed target
        /// name, and any other value, or a missing field, leaves the upload where it is. With no
        /// uploaded files, arquivo is null and a matching name fails inside SalvarImagemPortal.
        /// </summary>
        public void SalvarOutrasImagensLocal(NameValueCollection formData, Collection<MultipartFileData> arquivos)
        {
            try
            {
                var arquivo = arquivos.FirstOrDefault();
                if (formData["name"] != null && formData["name"] == "imagemReciboLocacao")
                {
                    SalvarImagemPortal(arquivo, "imagemLogoReciboLocacaoPortal.jpg");
                }

                if (formData["name"] != null && formData["name"] == "imagemQuitacao")
                {
                    SalvarImagemPortal(arquivo, "imagemQuitacaoPortal.jpg");
                }

            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("SalvarOutrasImagens", $"{e.Message}" , "ArquivoPortal");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }

        /// <summary>
        /// Renames the upload within its own folder to the given name. The existing target is
        /// deleted first because File.Move throws when the destination already exists.
        /// </summary>
        public void SalvarImagemPortal(MultipartFileData arquivo, string nomeArquivoComExtensao)
        {
            var nomeArquivo = Path.GetFileName(arquivo.LocalFileName);
            var diretorioNova = arquivo.LocalFileName.Replace(nomeArquivo, nomeArquivoComExtensao);
            if (File.Exists(diretorioNova))
            {
                File.Delete(diretorioNova);
            }
            File.Move(arquivo.LocalFileName, diretorioNova);
        }
        /// <summary>
        /// The name is the lowercased email plus the current time in ddMMyyyyhhmmss (12-hour hh),
        /// so two calls in the same second for the same email produce the same name and overwrite.
        /// The same name is used for the permanent copy, created in the unit folder, and the
        /// temporary display copy. Returns the permanent path.
        /// </summary>
        public string SalvarAceiteDigital(int codUnidade, string email, string diretorioPDFBackup)
        {
            try
            {
                var nomeArquivo = email.ToLower() + DateTime.Now.ToString("ddMMyyyyhhmmss") + ".pdf";
                var diretorioArquivo = FormataDiretorioAceiteDigital(codUnidade);
                var diretorioNovoArquivo = diretorioArquivo + nomeArquivo;
                if (!Directory.Exists(diretorioArquivo))
                {
                    Directory.CreateDirectory(diretorioArquivo);
                }

                File.Copy(diretorioPDFBackup, diretorioNovoArquivo, true);

                //Criar uma cópia temporária para ser exibido em tela
                Funcoes.ValidaDiretorio(DIRETORIO_TEMPORARIO_ACEITE_DIGITAL_LOCAL);
                File.Copy(diretorioPDFBackup, DIRETORIO_TEMPORARIO_ACEITE_DIGITAL_LOCAL + nomeArquivo, true);

                return diretorioNovoArquivo;

            }
            catch (Exception e)
            {

                LogHandler.WriteErrorLog("SalvarAceiteDigital", $"{e.Message}", "ArquivoPortal");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }

        /// <summary>
        /// The destination key is the unit folder from Funcoes.RetornaPastaArquivos plus
        /// "Orc&lt;n&gt;.pdf", the same file name FormataDiretorioOrcamentoLocal builds locally. It
        /// returns the local temporary path it was given, not the bucket key.
        /// </summary>
        public async Task<string> SalvarOrcamentoS3(int codUnidade,int numOrcamento, string diretorioArquivoTemp)
        {
            try
            {
                RepositorioApi repository = new RepositorioApi();
                var diretorioDestino = Funcoes.RetornaPastaArquivos(codUnidade) + $"Orc{numOrcamento}" + ".pdf";
                var dadosArmazenamento = Unidade.BuscarDadosArmazenamentoS3(codUnidade);
                SalvarArquivoRequest salvarArquivoRequest = new SalvarArquivoRequest
                {
                    EndPoint = dadosArmazenamento.UrlAmbiente,
                    AccessKey = dadosArmazenamento.ChaveAcesso,
                    SecretKey = dadosArmazenamento.ChaveSecret,
                    DiretorioArquivo = diretorioArquivoTemp,
                    DiretorioDestino = diretorioDestino,
                    Region = "us-east-1"
                };

                if (!await repository.SalvarArquivoAsync(salvarArquivoRequest))
                {
                    throw new Exception("Não possível gravar o arquivo no armazenamento S3, entre em contato com administrador do sistema");
                }

                return diretorioArquivoTemp;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("SalvarArquivoS3", $"{e.Message}" , "Arquivo");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }
        /// <summary>
        /// Empty or whitespace arguments fall back: the destination to
        /// FormataDiretorioAceiteDigitalS3, which uses backslashes, and the name to email plus
        /// timestamp, as in SalvarAceiteDigital. A supplied destination must end with its own
        /// separator, because the name is appended directly. Returns the full destination key.
        /// </summary>
        public async Task<string> SalvarAceiteDigitalS3(int codUnidade, string email, string diretorioPDF, string nomeArquivo = "",string diretorioDestinoS3="")
        {
            try
            {
                var diretorioDestinoNovoArquivo = (string.IsNullOrWhiteSpace(diretorioDestinoS3)) ? FormataDiretorioAceiteDigitalS3(codUnidade) : diretorioDestinoS3;
                var novoNomeArquivo =  (string.IsNullOrWhiteSpace(nomeArquivo)) ? email.ToLower() + DateTime.Now.ToString("ddMMyyyyhhmmss") + ".pdf" : nomeArquivo;
                string destinoNovoArquivo = diretorioDestinoNovoArquivo + novoNomeArquivo;
                RepositorioApi repository = new RepositorioApi();
                var dadosArmazenamento = Unidade.BuscarDadosArmazenamentoS3(codUnidade);

                SalvarArquivoRequest salvarArquivoRequest = new SalvarArquivoRequest
                {
                    EndPoint = dadosArmazenamento.UrlAmbiente,
                    AccessKey = dadosArmazenamento.ChaveAcesso,
                    SecretKey = dadosArmazenamento.ChaveSecret,
                    DiretorioArquivo = diretorioPDF,
                    DiretorioDestino = destinoNovoArquivo,
                    Region = "us-east-1"
                };

                if (!await repository.SalvarArquivoAsync(salvarArquivoRequest))
                {
                    throw new Exception("Não possível gravar o arquivo no armazenamento S3, entre em contato com administrador do sistema");
                }

                return destinoNovoArquivo;


            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("SalvarAceiteDigital", $"{e.Message}" , "ArquivoPortal");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }

        /// <summary>
        /// Each attachment is copied into the unit's acceptance folder as
        /// "&lt;email&gt;_anexo_&lt;timestamp with milliseconds&gt;" plus its extension. The folder
        /// is not created here, so it must already exist, and two attachments copied within the
        /// same millisecond get the same name and overwrite.
        /// </summary>
        public List<AceiteDigital.AceiteAnexos> SalvarAnexosAceiteDigital(Unidade.UnidadeModel unidade, string email ,List<string> anexos)
        {
            try
            {
                LogHandler.WriteAlertLog("Salvando os anexos do Aceite Digital", "SalvarAnexosAceiteDigital");

                var diretorioArquivo = FormataDiretorioAceiteDigital(unidade.CodUnidade);
                List<AceiteDigital.AceiteAnexos> anexosBackup = new List<AceiteDigital.AceiteAnexos>();

                foreach (string anexo in anexos)
                {
                    var nomeArquivoAnexo = (email.ToLower() + "_anexo_" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + Path.GetExtension(anexo));
                    var diretorioArquivoAnexo = Path.Combine(diretorioArquivo, nomeArquivoAnexo);
                    File.Copy(anexo, diretorioArquivoAnexo, true);

                    byte[] imageBytes = File.ReadAllBytes(diretorioArquivoAnexo);
                    // hash256 and hash512 come from the original file, while the two Base64 hashes
                    // and base64 come from the copy's bytes. anexoBackupService is built with
                    // Path.Combine and then switched to forward slashes.
                    anexosBackup.Add(new AceiteDigital.AceiteAnexos
                    {
                        anexo = anexo,
                        anexoBackup = diretorioArquivoAnexo,
                        anexoBackupService = Path.Combine(unidade.EnderecoInternoIntegra, "ArquivosAceiteDigital", $"{nomeArquivoAnexo}").Replace(@"\",@"/"),
                        hash256 = AceiteDigital.GerarHash256(File.ReadAllBytes(anexo)),
                        hash512 = AceiteDigital.GerarHash512(File.ReadAllBytes(anexo)),
                        base64 = Convert.ToBase64String(imageBytes),
                        hash256Base64 = AceiteDigital.GerarHash256(imageBytes),
                        hash512Base64 = AceiteDigital.GerarHash512(imageBytes)
                    }
                    );

                }
                return anexosBackup;
            }
            catch (Exception e)
            {

                LogHandler.WriteErrorLog("SalvarAnexosAceiteDigital", $"{e.Message}" , "ArquivoPortal");
                throw new Exception($"{e.Message} - {e.Source}");
            }
        }
        /// <summary>
        /// Returns one entry per uploaded file, in order, from the saved file's metadata. Size is
        /// whole kilobytes by integer division, as in BuscarArquivosLocal.
        /// </summary>
        public List<PhotoViewModel> MapMutipartiToPhotoView(Collection<MultipartFileData> arquivos)
        {
            List<PhotoViewModel> photos = new List<PhotoViewModel>();
            foreach (MultipartFileData file in arquivos)
            {
                FileInfo fileInfo = new FileInfo(file.LocalFileName);
                photos.Add(new PhotoViewModel
                {
                    Name = fileInfo.Name,
                    Created = fileInfo.CreationTime,
                    Modified = fileInfo.LastWriteTime,
                    Size = fileInfo.Length / 1024
                });
            }
            return photos;
        }
        /// <summary>
        /// Considers only .png files directly in path. The file name is lowercased but nomeArquivo
        /// is not, so a search term with capitals never matches. Returns null when nothing matches,
        /// otherwise the full path of the most recently written match.
        /// </summary>
        public static string ObterUltimoArquivo(string path,string nomeArquivo)
        {
            string[] arquivos = Directory.GetFiles(path,"*.png").Where(f => Path.GetFileNameWithoutExtension(f).ToLower().Contains(nomeArquivo)).ToArray();
            if (arquivos.Length == 0)
                return null;
            return arquivos.OrderByDescending(f => new FileInfo(f).LastWriteTime).First();
        }
        /// <summary>
        /// Both paths are normalized by Path.GetFullPath, which resolves "..", and the base gets
        /// exactly one trailing separator, so a sibling such as "0012x" is not taken as inside
        /// "0012". Example: "..\0013\a.pdf" from "...\0012\" resolves to "...\0013\a.pdf" and
        /// returns false. The comparison ignores case. An absolute arquivo is returned unchanged by
        /// Path.Combine and is judged by its own location.
        /// </summary>
        private static bool ArquivoDentroDoDiretorio(string diretorio, string arquivo)
        {
            var diretorioBase = Path.GetFullPath(diretorio).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var caminhoArquivo = Path.GetFullPath(Path.Combine(diretorio, arquivo));
            return caminhoArquivo.StartsWith(diretorioBase, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Stretches the image to exactly newSize without keeping aspect ratio, and always writes
        /// PNG whatever extension outputPath has. Backslashes in outputPath become the platform
        /// separator. The caller keeps ownership of originalImage and must dispose it.
        /// </summary>
        public static void CreateResizedImage(Image originalImage, Size newSize, string outputPath)
        {
            // Cria uma nova imagem redimensionada
            using (Image resizedImage = new Bitmap(newSize.Width, newSize.Height))
            {
                using (Graphics graphics = Graphics.FromImage(resizedImage))
                {
                    // Desenha a imagem original no tamanho desejado
                    graphics.DrawImage(originalImage, new Rectangle(0, 0, newSize.Width, newSize.Height));

                    // Salva a imagem redimensionada em um arquivo
                    resizedImage.Save(outputPath.Replace('\\', Path.DirectorySeparatorChar), ImageFormat.Png);
                }
            }
        }
    }
}
