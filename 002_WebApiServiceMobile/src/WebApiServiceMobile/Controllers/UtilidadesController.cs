/*
 * Provides authorized endpoints that list and delete a unit's useful files. For every call, the
 * unit is looked up to read its S3Ativo flag, which selects either the S3-backed or the local
 * ArquivoPortal method. Any exception becomes a 500 response whose body is the exception message.
 * Success returns 200 with the result object.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using static WebApiServiceMobile.Models.Portal;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.V2.Unidade;

namespace WebApiServiceMobile.Controllers
{
    public class UtilidadesController : ApiController
    {
        [HttpGet]
        [Authorize]
        public async Task<HttpResponseMessage> BuscarArquivosUteis(int unidade)
        {
            try
            {
                ArquivoPortal arquivoPortal = new ArquivoPortal();

                UtilidadesResult result = new UtilidadesResult();

                // Phones are fetched first. If BuscarUnidade then throws, the whole request still
                // returns 500.
                result.telefonesUteis = Unidade.BuscaTelefonesUteis(unidade);

                UnidadeModel unidadeModel = Unidade.BuscarUnidade(unidade);

                // Only S3 access is awaited; the local listing runs synchronously.
                if (unidadeModel.S3Ativo)
                {
                    result.arquivosUteis = await arquivoPortal.BuscarArquivosUteisS3(unidade);
                }
                else
                {
                    result.arquivosUteis = arquivoPortal.BuscarArquivosUteisLocal(unidade);
                }

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (System.Exception ex) 
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [HttpGet]
        [Authorize]
        public async Task<HttpResponseMessage> BuscarArquivosUnidades()
        {
            try
            {
                ArquivoPortal arquivoPortal = new ArquivoPortal();

                List<UnidadesArquivos> objResult = new List<UnidadesArquivos>();

                // The code list supplies CodUnidade and Nome. S3Ativo is read from a fresh
                // BuscarUnidade call per unit.
                List<UnidadeModel> unidades = Unidade.BuscarCodigosUnidades();

                // Units are processed one by one, so each S3 listing finishes before the next unit
                // starts. One failing unit aborts the whole response with a 500.
                foreach (UnidadeModel item in unidades)
                {
                    UnidadeModel unidadeModel = Unidade.BuscarUnidade(item.CodUnidade);

                    UnidadesArquivos unidadeArquivos = new UnidadesArquivos
                    {
                        unidade = item.CodUnidade,
                        descricao = item.Nome
                    };

                    if (unidadeModel.S3Ativo)
                    {
                        unidadeArquivos.arrArquivosUteisPortal = await arquivoPortal.BuscarArquivosUteisS3(item.CodUnidade);
                    }
                    else
                    {
                        unidadeArquivos.arrArquivosUteisPortal = arquivoPortal.BuscarArquivosUteisLocal(item.CodUnidade);
                    }

                    objResult.Add(unidadeArquivos);
                }

                return Request.CreateResponse(HttpStatusCode.OK, objResult);
            }
            catch (System.Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Both POST and DELETE reach this action.
        /// </summary>
        [HttpPost]
        [HttpDelete]
        [Authorize]
        public async Task<HttpResponseMessage> ExcluirArquivosUtil(string arquivo, int unidade)
        {
            try
            {
                ArquivoPortal arquivoPortal = new ArquivoPortal();

                bool retorno = false;

                UnidadeModel unidadeModel = Unidade.BuscarUnidade(unidade);

                if (unidadeModel.S3Ativo)
                {
                    retorno = await arquivoPortal.ExcluirArquivoUtilS3(arquivo, unidade);
                }
                else
                {
                    retorno = arquivoPortal.ExcluirArquivoUtil(arquivo, unidade);
                }

                // A false deletion result still returns 200. Callers must check the body, not the
                // status code.
                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (System.Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
