/*
 * Looks up a unit's on-premises subdomain with a synchronous call to the Oraculo REST API. The
 * unit code is zero-padded to four digits, so "7" is sent as "0007".
 */
using Inside.Integradocs.Dto;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;

namespace Inside.Integradocs.Services
{
    internal class OraculoService
    {
        private static readonly string Url = "http://oraculo.provedor.br.example";

        public static string ObterInfoCliente(string codUnidade)
        {
            RestClient oClient = new RestClient(new Uri(Url));
            RestRequest oRestRequest = new RestRequest("api/v1/integraservice/consultaInfoCliente", Method.GET);
            // Sets the TLS version for every later connection in the process, not only for this
            // request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            oRestRequest.RequestFormat = DataFormat.Json;
            oRestRequest.AddQueryParameter("unidade", codUnidade.PadLeft(4, '0'));

            IRestResponse response = oClient.Execute(oRestRequest);
            OraculoInfoClienteDto oCliente = new OraculoInfoClienteDto();

            // Any status other than OK keeps the empty DTO, so null is returned and CotacaoDigital
            // throws its subdomain error.
            if (response.StatusCode == HttpStatusCode.OK)
                oCliente = JsonConvert.DeserializeObject<OraculoInfoClienteDto>(response.Content);

            return oCliente.UrlSubdominioOnPremisses;
        }
    }
}
