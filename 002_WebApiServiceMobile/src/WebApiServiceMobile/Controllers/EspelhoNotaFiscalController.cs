/*
 * Returns the PDF file name of an invoice mirror to Portal-role users. A stored file is copied
 * into the shared PDF folder when one exists; otherwise the file is generated only when jalralix
 * is set.
 */
using System.Web.Http;
using WebApiServiceMobile.Models.EspelhoNotaFiscal;
using System.IO;

namespace WebApiServiceMobile.Controllers
{
    public class EspelhoNotaFiscalController : ApiController
    {
        [Authorize(Roles = "Portal")]
        [HttpGet]
        public string RetornaEspelhoNotaFiscal(int codEmpresa, int codUnidade, int numeroRPS, string serieRps, bool producao, bool jalralix)
        {
            // With codEmpresa 1, numeroRPS 10 and serieRps "A", the name is Espelho_1_10_A.pdf. If
            // serieRps contains a path separator, GetFileName returns something different, so the
            // action returns null and builds no path.
            string stFileNameDevex = $"Espelho_{codEmpresa}_{numeroRPS}_{serieRps}.pdf";
            if (stFileNameDevex != Path.GetFileName(stFileNameDevex))
            {
                return null;
            }

            string path = Path.Combine(
                Funcoes.RetornaPastaPDFEspelhoNotasFiscais(codEmpresa),
                stFileNameDevex
            );

            string targetPath = Path.Combine(Funcoes.RetornaPastaEspelhoPdf(), stFileNameDevex);


            if (File.Exists(path))
            {
                // Any earlier copy in the target folder is overwritten.
                File.Copy(path, targetPath, true);
                return stFileNameDevex;
            }

            if (jalralix)
            {
                return EspelhoGerar.CriarLayoutDevExpress(codEmpresa, codUnidade, numeroRPS, serieRps, producao);
            }

            return null;
        }
    }
}
