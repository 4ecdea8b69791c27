/*
 * Exposes authorized HTTP endpoints for listing, creating, updating and deleting zones of a
 * monitoring central, and for listing its products. Each action builds a fresh SigmaCloudZona and
 * hands its arguments straight to it, so the controller keeps no state between calls. The second
 * listing overload first resolves the company and the central's id from a unit, key and partition.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class SigmaCloudZonaController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<SetorSigma> listaSigmaCloudZona(int codCentral, int empresaSigma)
        {
            return new SigmaCloudZona().listaZonasCentral(codCentral, empresaSigma);
        }

        [Authorize]
        [HttpGet]
        public List<SetorSigma> listaSigmaCloudZona(int chave, string particao, int unidade)
        {
            // The unit's default monitoring connection gives the platform company (IDSigma).
            int empresaSigma = new ConexaoSigma().listaConexaoSigma(unidade, true).Select(c => c.IDSigma).FirstOrDefault();
            // If the unit has no connection, FirstOrDefault leaves empresaSigma at 0 and that
            // value is passed on unchanged.
            var infoCentral = Models.V2.SigmaModels.CentralSigma.RetornaDadosCentralCloud(empresaSigma, chave.ToString(), particao);
            // The central's id is converted to int so this overload can reuse the same listing as
            // the one taking codCentral directly.
            return new SigmaCloudZona().listaZonasCentral(System.Convert.ToInt32(infoCentral.id), empresaSigma);
        }

        [Authorize]
        [HttpPost]
        public List<SetorSigma> newSigmaCloudZona([FromBody] SetorSigma zona, int codCentral, int empresaSigma, int unidade = 0, string tecnico = "")
        {
            // A cdEvento of 0 marks a new zone; any other value updates the existing zone with the
            // same arguments.
            if (zona.cdEvento == 0)
                return new SigmaCloudZona().novaZonaCentral(zona, codCentral, empresaSigma, unidade, tecnico);
            else
                return new SigmaCloudZona().atualizaZonaCentral(zona, codCentral, empresaSigma, unidade, tecnico);
        }

        [Authorize]
        [HttpDelete]
        [System.Obsolete]
        public bool deleteSigmaCloudZona(int codZona, int empresaSigma)
        {
            // Passes no zone, central 0, unit 0 and an empty technician.
            return new SigmaCloudZona().deletaZonaCentral(codZona, empresaSigma, null, 0, 0, "");
        }

        [Authorize]
        [HttpDelete]
        public bool deleteSigmaCloudZona([FromBody] SetorSigma zona, int codZona, int empresaSigma, int codCentral, int unidade, string tecnico)
        {
            return new SigmaCloudZona().deletaZonaCentral(codZona, empresaSigma, zona, codCentral, unidade, tecnico);
        }

        [Authorize]
        [HttpGet]
        public List<SetorSigma.ProdutoSigma> listaProdutosSigma(int empresaSigma)
        {
            return new SigmaCloudZona().listaProdutosSigmaCloud(empresaSigma);
        }
    }
}
