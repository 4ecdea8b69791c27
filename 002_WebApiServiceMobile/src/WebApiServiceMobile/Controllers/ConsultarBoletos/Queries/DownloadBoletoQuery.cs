/*
 * Resolves a single boleto for download after validating the request hash. Bank code 900 takes its
 * value from Boleto.RetornaLinkBoletoAsync, and every other bank gets the slip built by
 * GerarBoletos.MontarBoletoIndividual from the Boleto.ListaDadosBoleto data.
 */
using System;
using WebApiServiceMobile.Models;
using System.Threading.Tasks;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Utils;

namespace WebApiServiceMobile.Controllers.ConsultarBoletos.Queries
{
    public class DownloadBoletoQuery
    {
        public string NossoNumero { get; set; }

        public int CodCliente { get; set; }

        public int CodBanco { get; set; }

        public string Hash { get; set; }
    }

    public class DownloadBoletoQueryHandler
    {
        public async Task<string> HandleAsync(DownloadBoletoQuery query)
        {
            // An invalid hash throws ArgumentException before any lookup, and the controller
            // returns it as a 400.
            if (!await ValidarHash.ValidarHashAsync(query.Hash))
            {
                throw new ArgumentException("O hash informado é inválido.");
            }

            if (900.Equals(query.CodBanco))
            {
                return await Boleto.RetornaLinkBoletoAsync(query.NossoNumero, query.CodCliente, query.CodBanco);
            }
            else
            {
                return GerarBoletos.MontarBoletoIndividual(Boleto.ListaDadosBoleto(query.NossoNumero, query.CodCliente, query.CodBanco, 0));
            }
        }
    }
}
