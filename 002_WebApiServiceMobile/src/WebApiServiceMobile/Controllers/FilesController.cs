/*
 * Lists, deletes and uploads portal files for a unit, and replaces the portal image. For each
 * unit, Unidade.BuscarUnidade decides the storage: when S3Ativo is set, files go to or come from
 * S3, otherwise they are handled in a local folder. Uploads are always written to disk first by
 * CustomMultipartFormDataStreamProvider. After that they are either sent to S3 or mapped and saved
 * locally. Most failures are logged and all are returned as 400 with the base exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiServiceMobile.Extensions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class FilesController : ApiController
    {
        public async Task<IHttpActionResult> Get(int unidade)
        {
            try
            {
                ArquivoPortal arquivoPortal = new ArquivoPortal();

                // The unit's settings are read on every call, so a change to S3Ativo applies to
                // the next request.
                Unidade.UnidadeModel unidadeModel = Unidade.BuscarUnidade(unidade);

                var imagens = new List<PhotoViewModel>();

                if (unidadeModel.S3Ativo)
                    imagens.AddRange(await arquivoPortal.BuscarArquivosS3(unidade));
                else
                    imagens.AddRange(await arquivoPortal.BuscarArquivosLocal());

                // The anonymous wrapper makes the JSON body an object with a single list property.
                return Ok(new { list = imagens });
            }
            catch (Exception e)
            {
                // Unlike the other actions, this one writes no error log before returning 400.
                return BadRequest(e.Message);
            }
        }

        [Authorize]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete(string fileName, int unidade)
        {
            try
            {
                ArquivoPortal arquivo = new ArquivoPortal();

                Unidade.UnidadeModel unidadeModel = Unidade.BuscarUnidade(unidade);

                if (unidadeModel.S3Ativo)
                {
                    await arquivo.ExcluirArquivoPortalS3(fileName, unidade);
                    // On the S3 path the success text is fixed. On the local path it is whatever
                    // message ExcluirArquivoPortalLocal returns.
                    return Ok(new { message = "Arquivo excluído com sucesso" });
                }
                else
                {
                    var result = await arquivo.ExcluirArquivoPortalLocal(fileName);
                    return Ok(new { message = result.Message });
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The result object only carries the message. GetBaseException gives the innermost
                // exception's text, for example the I/O error behind a wrapped exception.
                var result = new PhotoActionResult
                {
                    Successful = false,
                    Message = "Erro ao tentar excluir arquivo: " + e.GetBaseException().Message
                };

                return BadRequest(result.Message);
            }
        }

        /// <summary>
        /// Salva os arquivos enviados no S3 ou na pasta da unidade
        /// </summary>
        /// <param name="unidade">Código da unidade</param>
        /// <returns></returns>
        [Authorize]
        public async Task<IHttpActionResult> Add(int unidade = 0)
        {
            try
            {
                // Check if the request contains multipart/form-data.
                if (!Request.Content.IsMimeMultipartContent("form-data"))
                {
                    return BadRequest("Unsupported media type");
                }

                ArquivoPortal arquivo = new ArquivoPortal();

                // The folder is resolved before the storage mode is known, because the provider
                // needs a disk path to write the parts even when the file then goes to S3. With
                // the default unidade of 0 the folder for unit 0 is used.
                string diretorio = arquivo.RetornaDiretorioUnidade(unidade);

                var provider = new CustomMultipartFormDataStreamProvider(diretorio);

                // After this await, every file part of the body has been written into the folder
                // and the form fields are in provider.FormData.
                await Task.Run(async () =>
                {
                    return await Request.Content.ReadAsMultipartAsync(provider);
                });
                // Geting info of the uploaded file
                var fileData = provider.FileData.FirstOrDefault();


                if (fileData == null)
                {
                    return BadRequest("Nenhum arquivo foi enviado, verifique e tente novamente");
                }

                var fileInfo = new FileInfo(fileData.LocalFileName);

                var unidadeModel = Unidade.BuscarUnidade(unidade);

                // The S3 check comes after the parts are on disk, so both storage paths start from
                // the same saved files.
                if (unidadeModel.S3Ativo)
                {
                    // Only the first file part is passed to S3, and the reply holds an empty list
                    // rather than a description of that file.
                    await arquivo.SalvarArquivoUtilS3(unidade, fileInfo);
                    return Ok(new { Message = "Photos uploaded ok", list = new List<PhotoViewModel>() });
                }

                // The local path, by contrast, maps every uploaded part and passes the form fields
                // along with them.
                var list = arquivo.MapMutipartiToPhotoView(provider.FileData);
                arquivo.SalvarOutrasImagensLocal(provider.FormData, provider.FileData);

                return Ok(new { Message = "Photos uploaded ok", list });

            }
            catch (Exception error)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, error.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return BadRequest(error.GetBaseException().Message);

            }
        }

        [Authorize]
        [Route("api/portal/image")]
        [HttpPost]
        public async Task<IHttpActionResult> AddImagePortal()
        {
            try
            {
                // Check if the request contains multipart/form-data.
                if (!Request.Content.IsMimeMultipartContent("form-data"))
                {
                    return BadRequest("Tipo de corpo da requisição inválido");
                }

                // The provider writes into this folder, so it must exist before the body is read.
                if (!Directory.Exists(ArquivoPortal.DIRETORIO_PADRAO_ARQUIVOS_PORTAL))
                {
                    Directory.CreateDirectory(ArquivoPortal.DIRETORIO_PADRAO_ARQUIVOS_PORTAL);
                }


                var provider = new CustomMultipartFormDataStreamProvider(ArquivoPortal.DIRETORIO_PADRAO_ARQUIVOS_PORTAL);

                await Task.Run(async () =>
                {
                    return await Request.Content.ReadAsMultipartAsync(provider);
                });

                // These checks run after the whole body has been saved, so a rejected request has
                // already put its file parts in the default folder.
                if (provider.FormData["name"] == null)
                {
                    return BadRequest("Informe o nome da imagem [name]");
                }

                if (provider.FileData.Count <= 0)
                {
                    return BadRequest("Informe o campo binário[file]");
                }

                // Only the first file part is validated and described; any others are not
                // inspected.
                if (!FileAdapter.IsValidImage(provider.FileData[0]))
                {
                    return BadRequest("Informe uma imagem válida");
                }

                var arquivoInfo = new FileInfo(provider.FileData[0].LocalFileName);

                PhotoViewModel pv = new PhotoViewModel()
                {
                    Name = arquivoInfo.Name,
                    Created = arquivoInfo.CreationTime,
                    Modified = arquivoInfo.LastWriteTime,
                    Size = arquivoInfo.Length / 1024
                };

                // TrocarImagemIcone takes no arguments, so neither the name field nor the saved
                // file is passed to it here.
                PortalConfig.TrocarImagemIcone();

                return Ok(new { message = "Imagem gravada com sucesso", info = pv });
            }
            catch (Exception error)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, error.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return BadRequest(error.GetBaseException().Message);
            }
        }
    }
}
