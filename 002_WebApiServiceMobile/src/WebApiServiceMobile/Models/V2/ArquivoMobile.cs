/*
 * Lists, uploads, copies and deletes the files attached to a unit's records (prospects, service
 * orders, supervisors), both in the unit's local folder and in an S3 bucket. Every listing turns
 * matches into `ArquivoModel` items through `CriaArquivoTemporario`, which copies each file into
 * the shared `TempFiles` folder and, for images, writes a 155x155 thumbnail into its `Thumb`
 * subfolder. The `url` handed to clients is only that temp file name, and `ExcluirArquivo` takes
 * the same name to remove the temp copy, the thumbnail and the unit's original. Each public method
 * logs a failure and rethrows it as a plain `Exception` whose message joins the original message
 * and source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Drawing;
using WebApiServiceMobile.Handlers;
using Inside.Service.Arquivos.Infra.Api;
using Inside.Service.Arquivos.Domain.Dtos.Requests;

namespace WebApiServiceMobile.Models.V2
{
	public class ArquivoMobile : Arquivo
	{
		public static string DIRETORIO_IMAGENS_MOBILE_LOCAL = AppDomain.CurrentDomain.BaseDirectory + @"TempFiles\";
		public static string DIRETORIO_IMAGENS_MOBILE_BUCKET = "IntegraService/ArquivosMobile/";

		public ArquivoMobile()
		{ }

		/// <summary>
		/// With a blank planilha only the bare file name is returned. Otherwise a prefix is added:
		/// planilha "123" with tipo "OS" and "C:\x\foto.jpg" gives "OS0000000123-foto.jpg", and
		/// with no tipo it gives "00000123-foto.jpg". `PadLeft` never cuts, so longer values pass
		/// through whole.
		/// </summary>
		public static string FormataNomeArquivo(string nomeArquivo, string tipo, string planilha)
		{
			if (string.IsNullOrWhiteSpace(planilha))
			{
				return Path.GetFileName(nomeArquivo);
			}

			return (string.IsNullOrWhiteSpace(tipo) ? planilha.PadLeft(8, '0') : tipo + planilha.PadLeft(10, '0')) + "-" + Path.GetFileName(nomeArquivo); ;
		}

		/// <summary>
		/// Busca uma lista de arquivos da unidade e seleciona as extensões que queremos
		/// </summary>
		private List<FileInfo> BuscarArquivosUnidade(int unidade, string[] extensoes)
		{
			DirectoryInfo pastaPrincipal = new DirectoryInfo(Funcoes.RetornaPastaArquivos(unidade));
			List<FileInfo> arquivosPasta = new List<FileInfo>();
			// Each pattern is searched separately and the results are appended, so patterns that
			// overlap can add the same file more than once. Subfolders are not searched.
			foreach (string extensao in extensoes)
				foreach (var arquivo in pastaPrincipal.GetFiles(extensao, SearchOption.TopDirectoryOnly).ToArray())
					arquivosPasta.Add(arquivo);
			return arquivosPasta;
		}

		/// <summary>
		/// A file matches when its name starts with codProspect. An empty codProspect matches every
		/// file, because `IndexOf("")` is 0. Type and MIME are filled only when exibirTodosArquivos
		/// is true.
		/// </summary>
		public List<ArquivoModel> BuscarArquivos(int unidade, string codProspect, bool exibirTodosArquivos = false)
		{
			try
			{
				List<FileInfo> arquivos = new List<FileInfo>();
				if (exibirTodosArquivos)
				{
					arquivos.AddRange(BuscarArquivosUnidade(unidade, new[] { "*.*" }));
				}
				else
				{
					string[] extensoes = { "*.jpg", "*.jpeg", "*.gif", "*.png", "*.mp4", "*.mov", "*.avi", "*.xls", "*.doc", "*.pdf" };
					arquivos.AddRange(BuscarArquivosUnidade(unidade, extensoes));
				}

				List<ArquivoModel> arquivosRetorno = new List<ArquivoModel>();
				for (int i = 0; i < arquivos.Count; i++)
				{
					if (arquivos[i].Name.IndexOf(codProspect) == 0)
					{
						ArquivoModel item = new ArquivoModel();
						item.extensaoArquivo = arquivos[i].Extension;
						item.url = CriaArquivoTemporario(arquivos[i].FullName, IsImagem(item.extensaoArquivo));
						
						if (exibirTodosArquivos)
						{
							item.tipoArquivo = IsImagem(item.extensaoArquivo) ? "imagem" : "arquivo";
							// `item.url` holds only the temp file name, which is enough because
							// the MIME mapping is chosen from the extension.
							item.mimeType = System.Web.MimeMapping.GetMimeMapping(item.url); 
						}

						arquivosRetorno.Add(item);
					}
				}

				// `false` sorts before `true`, so entries not typed "arquivo" (images, or items
				// left untyped) come first. `OrderBy` is stable, so folder order is kept inside
				// each group.
				return arquivosRetorno.OrderBy(x => x.tipoArquivo == "arquivo").ToList();
			}
			#region Catch and Finally

			catch (Exception ex)
			{
				LogHandler.WriteErrorLog("BuscarArquivos", $"{ex.Message}", nameof(ArquivoMobile));
				throw new Exception(ex.Message + " - " + ex.Source);
			}

			#endregion
		}

		public async Task<List<ArquivoModel>> BuscarArquivosS3(int codUnidade, string codProspect)
		{
			try
			{
				// `MapToModel` produces the temp copies, thumbnails, types and MIME values for
				// whatever this lookup returns.
				var listaArquivos = await ObterArquivosPastaS3(codUnidade, DIRETORIO_IMAGENS_MOBILE_BUCKET, codProspect);

				var teste = MapToModel(listaArquivos);

				return teste.OrderBy(x => x.tipoArquivo == "arquivo").ToList(); ;
			}
			#region Catch and Finally

			catch (Exception ex)
			{
				LogHandler.WriteErrorLog("listaArquivos", $"{ex.Message}", nameof(Arquivo));
				throw new Exception(ex.Message + " - " + ex.Source);
			}

			#endregion
		}

		/// <summary>
		/// A file matches when its name starts with codOS or with codSupervisor. Unlike
		/// `BuscarArquivos`, type and MIME are left unset and the list is not reordered.
		/// </summary>
		public List<ArquivoModel> BuscarArquivosOSSupervisor(int unidade, string codOS, string codSupervisor)
		{
			try
			{
				string[] extensoes = { "*.jpg", "*.jpeg", "*.png", "*.mp4", "*.avi" };
				List<FileInfo> arquivos = BuscarArquivosUnidade(unidade, extensoes);
				List<ArquivoModel> arquivosRetorno = new List<ArquivoModel>();
				for (int i = 0; i < arquivos.Count; i++)
				{
					if (arquivos[i].Name.IndexOf(codOS) == 0 || arquivos[i].Name.IndexOf(codSupervisor) == 0)
					{
						ArquivoModel item = new ArquivoModel();
						item.extensaoArquivo = arquivos[i].Extension;
						item.url = CriaArquivoTemporario(arquivos[i].FullName, IsImagem(item.extensaoArquivo));

						arquivosRetorno.Add(item);
					}
				}

				return arquivosRetorno;
			}
			#region Catch and Finally

			catch (Exception ex)
			{
				LogHandler.WriteErrorLog("BuscarArquivosOSSupervisor", $"{ex.Message}", nameof(Arquivo));
				throw new Exception(ex.Message + " - " + ex.Source);
			}

			#endregion
		}

		public async Task<List<FileInfo>> BuscarModelosOrcamento(int codigoEmpresa, int codigoUnidade)
		{
			try
			{
				var modelosOrcamento = new List<FileInfo>();

				string diretorioOrcamento = Unidade.BuscarDiretorioModelosOrcamento(codigoUnidade);

				// One leading slash is dropped, so "/Modelos/" becomes "Modelos/" before the
				// bucket lookup.
				if (diretorioOrcamento.StartsWith("/"))
					diretorioOrcamento = diretorioOrcamento.Substring(1);

				var arquivosS3 = await ObterArquivosPastaS3(codigoUnidade, diretorioOrcamento, string.Empty);

				if (arquivosS3.Count == 0)
					return new List<FileInfo>();

				var REQUER_BARRA_FINAL_NO_DIRETORIO = diretorioOrcamento.EndsWith("/");// quer dizer que busca subpasta

				// For units limited to the default model, or to not listing the whole folder, only
				// a folder path ending in "/" (a subfolder) may return models. Any other path
				// yields an empty list.
				if (Orcamento.ExibeApenasModeloPadrao(codigoUnidade) || Orcamento.NaoListarTodosModeloDirectorio(codigoUnidade))
                {
                    if (!REQUER_BARRA_FINAL_NO_DIRETORIO)
                    {
                        return new List<FileInfo>();
                    }
                }

                var directoryInfo = new DirectoryInfo(diretorioOrcamento);

				foreach(var todosArquivosDiretorio in arquivosS3)
				{
					// `Path.GetExtension` includes the dot (".docx"), so the entries in
					// `ExtensaoModelosOrc` must be written the same way to match.
					if(Orcamento.ExtensaoModelosOrc.Contains(Path.GetExtension(todosArquivosDiretorio)))
					{
						FileInfo arquivos = new FileInfo(todosArquivosDiretorio);
						modelosOrcamento.Add(arquivos);
					}
				}

				// Keeps only the entries whose `FileInfo` attributes lack the Hidden bit.
				return modelosOrcamento.Where(x => !((x.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)).ToList();
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog("BuscarModelosOrcamento", $"{ex.Message}", "FilesMobile");
				throw new Exception(ex.Message + " - " + ex.Source);
			}
		}

		public async Task<List<ArquivoModel>> BuscarArquivosOSSupervisorS3(int codUnidade, string codOS, string codSupervisor)
		{
			try
			{
				string diretorioArquivosUnidade = Funcoes.RetornaPastaArquivos(codUnidade);
				// Two lookups under the unit's file folder, one keyed by codOS and one by
				// codSupervisor. Their results are concatenated in that order and are not sorted.
				var arquivosTempS3 = await ObterArquivosPastaS3(codUnidade, diretorioArquivosUnidade, codOS);

				arquivosTempS3.AddRange(await ObterArquivosPastaS3(codUnidade, diretorioArquivosUnidade, codSupervisor));

				return MapToModel(arquivosTempS3);
			}
			#region Catch and Finally

			catch (Exception ex)
			{
				LogHandler.WriteErrorLog("BuscarArquivosOSSupervisorS3", $"{ex.Message}", "FilesMobile");
				throw new Exception(ex.Message + " - " + ex.Source);
			}

			#endregion
		}

		public async Task SalvarArquivoS3(int unidade, string planilha, string tipo, FileInfo arquivo)
		{
			try
			{
				RepositorioApi repositorio = new RepositorioApi();
				// The endpoint and keys come from the unit's storage settings. The region is fixed
				// whatever the unit.
				Unidade.DadosArmazenamentoS3 dadosArmazenamento = Unidade.BuscarDadosArmazenamentoS3(unidade);

				string nomeArquivoFormatado = FormataNomeArquivo(arquivo.Name, tipo, planilha);

				// The object key is the mobile bucket folder plus the name from
				// `FormataNomeArquivo`, so a reupload with the same tipo, planilha and name lands
				// on the same key.
				string diretorioDestino = DIRETORIO_IMAGENS_MOBILE_BUCKET + nomeArquivoFormatado;

				SalvarArquivoRequest salvarArquivoRequest = new SalvarArquivoRequest
				{
					EndPoint = dadosArmazenamento.UrlAmbiente,
					AccessKey = dadosArmazenamento.ChaveAcesso,
					SecretKey = dadosArmazenamento.ChaveSecret,
					DiretorioArquivo = arquivo.FullName,
					DiretorioDestino = diretorioDestino,
					Region = "us-east-1",
				};

				await repositorio.SalvarArquivoAsync(salvarArquivoRequest);
			}
			#region Catch and Finally

			catch (Exception ex)
			{
				LogHandler.WriteErrorLog("SalvarArquivoMobileS3", $"{ex.Message}", nameof(Arquivo));
				throw new Exception(ex.Message + " - " + ex.Source);
			}

			#endregion
		}

		/// <summary>
		/// The copy overwrites any temp file with the same name, so same-named files from different
		/// folders or units share one temp entry. The thumbnail is read from the source path, not
		/// from the copy. Only the file name is returned.
		/// </summary>
		public string CriaArquivoTemporario(string url, bool isImage)
		{
			Funcoes.ValidaDiretorio(DIRETORIO_IMAGENS_MOBILE_LOCAL);

			string fileName = Path.GetFileName(url);
			string localDestionFile = DIRETORIO_IMAGENS_MOBILE_LOCAL + fileName;

			File.Copy(url, localDestionFile, true);

			if (isImage)
				CriarThumbImagem(url, DIRETORIO_IMAGENS_MOBILE_LOCAL, fileName);

			return fileName;
		}

		/// <summary>
		/// Removes the temp copy, then its thumbnail, then the unit's original, which goes to the
		/// recycle bin. Each step is skipped when its path resolves outside its folder or the file
		/// does not exist. It returns true unless an exception is thrown.
		/// </summary>
		public bool ExcluirArquivo(string arquivo, int unidade)
		{
			try
			{
				string diretorio = Funcoes.RetornaPastaArquivos(unidade);
				#region temp files
				if (EstaDentroDaPasta(DIRETORIO_IMAGENS_MOBILE_LOCAL, DIRETORIO_IMAGENS_MOBILE_LOCAL + arquivo) && File.Exists(DIRETORIO_IMAGENS_MOBILE_LOCAL + arquivo))
					Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(DIRETORIO_IMAGENS_MOBILE_LOCAL + arquivo);


				if (EstaDentroDaPasta(DIRETORIO_IMAGENS_MOBILE_LOCAL + @"Thumb\", DIRETORIO_IMAGENS_MOBILE_LOCAL + @"Thumb\" + arquivo) && File.Exists(DIRETORIO_IMAGENS_MOBILE_LOCAL + @"Thumb\" + arquivo))
					File.Delete(DIRETORIO_IMAGENS_MOBILE_LOCAL + @"Thumb\" + arquivo);
				#endregion

				if (EstaDentroDaPasta(diretorio, diretorio + arquivo) && File.Exists(diretorio + arquivo))
					Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(diretorio + arquivo, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);

				return true;
			}
			#region Catch and Finally

			catch (Exception ex)
			{
				LogHandler.WriteErrorLog("ExcluirArquivoMobile", $"{ex.Message}", nameof(Arquivo));
				throw new Exception(ex.Message + " - " + ex.Source);
			}

			#endregion
		}

		/// <summary>
		/// Both paths are made absolute and a separator is added to the base, so "C:\Temp" does not
		/// accept "C:\TempFiles\a.jpg". Names with ".." that climb out of the base fail the prefix
		/// test. An empty base means the current directory. The comparison ignores case.
		/// </summary>
		private static bool EstaDentroDaPasta(string pastaBase, string caminho)
		{
			string baseCompleta = Path.GetFullPath(string.IsNullOrEmpty(pastaBase) ? "." : pastaBase);
			if (!baseCompleta.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseCompleta += Path.DirectorySeparatorChar;
			string caminhoCompleto = Path.GetFullPath(caminho);
			return caminhoCompleto.StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase);
		}

		public async Task<bool> ExcluirArquivosS3(string arquivo, int codUnidade)
		{
			try
			{
				// The second lookup passes the local thumbnail folder path as its folder argument.
				// Results from both lookups are deleted one by one, each awaited before the next.
				var arquivosExcluir = await BuscarArquivosPastaS3(codUnidade, DIRETORIO_IMAGENS_MOBILE_BUCKET, arquivo);

				arquivosExcluir.AddRange(await BuscarArquivosPastaS3(codUnidade, DIRETORIO_IMAGENS_MOBILE_LOCAL + @"Thumb\", arquivo));

				RepositorioApi repositorio = new RepositorioApi();

				foreach (string arqExcluir in arquivosExcluir)
					await ExcluirArquivoS3(codUnidade, arqExcluir);

				return true;
			}
			#region Catch and Finally

			catch (Exception ex)
			{
				LogHandler.WriteErrorLog("ExcluirArquivoMobileS3", $"{ex.Message}", nameof(Arquivo));
				throw new Exception(ex.Message + " - " + ex.Source);
			}

			#endregion
		}

		/// <summary>
		/// `GetThumbnailImage` scales to exactly 155x155, so the aspect ratio is not kept. The
		/// abort callback always returns false. The `Thumb` folder is created hidden on first use,
		/// and the backslash path is converted to the platform separator before saving.
		/// </summary>
		public static void CriarThumbImagem(string url, string diretorio, string fileName)
		{
			Image.GetThumbnailImageAbort callback = new Image.GetThumbnailImageAbort(() => { return false; });
			var bmp = new Bitmap(url);
			var thumb = bmp.GetThumbnailImage(155, 155, callback, new IntPtr());
			var thumbPath = String.Format(@"{0}Thumb\", diretorio);
			if (!Directory.Exists(thumbPath))
			{
				DirectoryInfo di = Directory.CreateDirectory(thumbPath);
				di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
			}
			var thumbImagePath = String.Format(@"{0}{1}", thumbPath, fileName);
			thumb.Save(thumbImagePath.Replace('\\', Path.DirectorySeparatorChar));
			bmp.Dispose();
			thumb.Dispose();
		}

		public List<ArquivoModel> MapToModel(List<string> arquivosTempS3)
		{
			try
			{
				// An alert log entry is written on every call, even when the list is empty.
				LogHandler.WriteAlertLog("MapToModel", nameof(ArquivoMobile));

				// Each file downloaded from the bucket becomes a temporary file, as the local files do.
				return arquivosTempS3.Select(arquivo => new ArquivoModel
				{
					extensaoArquivo = Path.GetExtension(arquivo),
					url = CriaArquivoTemporario(arquivo, IsImagem(Path.GetExtension(arquivo))),
					tipoArquivo = IsImagem(Path.GetExtension(arquivo)) ? "imagem" : "arquivo",
					mimeType = MimeMapping.GetMimeMapping(arquivo)
				}).ToList();
			}

			catch (Exception ex)
			{
				LogHandler.WriteErrorLog("MapToModel", $"{ex.Message}", nameof(Arquivo));
				throw new Exception(ex.Message + " - " + ex.Source);
			}
		}

		/// <summary>
		/// Takes an upload from the app's `Arquivos` folder, stores it under the prospect's unit
		/// with a "codProspect-" prefix, deletes the upload and returns the refreshed list from
		/// `BuscarArquivos` with its default extension filter.
		/// </summary>
		[Obsolete]
		public List<ArquivoModel> MoverUploadProspectMobile(string arquivo, string codProspect)
		{
			try
			{
				string pastaApp = HttpContext.Current.Server.MapPath("~") + @"\Arquivos\";
				if (!Directory.Exists(pastaApp))
					Directory.CreateDirectory(pastaApp);

				Unidade.UnidadeModel unidadeProspect = Unidade.BuscarUnidadeProspectOS(codProspect);
				// The extension is the text after the last dot, compared case-sensitively, so
				// "FOTO.JPG" counts as "arquivo". With no dot the whole name is used.
				string extensao = arquivo.Substring(arquivo.LastIndexOf(".") + 1, arquivo.Length - (arquivo.LastIndexOf(".") + 1));
				string tipo = new string[] { "jpg", "png", "jpeg", "bmp", "gif" }.Contains(extensao) ? "imagem" : "arquivo";
				if (tipo == "imagem")
				{
					using (Bitmap newBitmap = new Bitmap(pastaApp + arquivo))
					{
						System.Drawing.Imaging.ImageCodecInfo curImageCodecInfo = Arquivo.GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);
						// Images are re-encoded as JPEG at quality 40 but keep their original
						// extension in the saved names.
						System.Drawing.Imaging.EncoderParameter param = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)40);
						System.Drawing.Imaging.EncoderParameters encParameters = new System.Drawing.Imaging.EncoderParameters(1);
						encParameters.Param[0] = param;
						newBitmap.Save(pastaApp + codProspect + "-" + arquivo, curImageCodecInfo, encParameters);
						newBitmap.Save(Funcoes.RetornaPastaArquivos(unidadeProspect.CodUnidade) + codProspect + "-" + arquivo, curImageCodecInfo, encParameters);
						
						if (new string[] { "jpg", "png", "jpeg", "bmp", "gif" }.Contains(extensao))
						{
							newBitmap.Save(pastaApp + "Tumb" + codProspect + "-" + arquivo, curImageCodecInfo, encParameters);
						}
					}
				}
				else
				{
					// Non-images are copied only when the prefixed name is not already in the unit
					// folder. The upload is deleted in both branches.
					if (!Funcoes.FileExists(Funcoes.RetornaPastaArquivos(unidadeProspect.CodUnidade), codProspect + "-" + arquivo))
					{
						File.Copy(pastaApp + arquivo, Funcoes.RetornaPastaArquivos(unidadeProspect.CodUnidade) + codProspect + "-" + arquivo, true);
					}
				}

				File.Delete(pastaApp + arquivo);

				return BuscarArquivos(unidadeProspect.CodUnidade, codProspect);
			}
			#region Catch and Finally

			catch (Exception ex)
			{
				LogHandler.WriteErrorLog("moverUpLoad", $"{ex.Message}", "FilesMobile");
				throw new Exception(ex.Message + " - " + ex.Source);
			}

			#endregion
		}
	}
}
