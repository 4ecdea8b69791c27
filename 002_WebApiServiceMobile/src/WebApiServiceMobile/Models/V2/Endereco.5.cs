using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Endereco
    {
        public string cep;

        /// <summary>
        /// Resolves a postal code to coordinates and a city through the Google Geocoding API, then
        /// hands them to BuscaEndereco to build the address. Throws InvalidRuleException when the
        /// service status is not "OK".
        /// </summary>
        public Endereco BuscarEnderecoGoogleApi(string cep)
        {
            try
            {
                var objEndereco = new Endereco { };

                // Hyphens are stripped so a code like "01310-100" is sent as "01310100"; region=br
                // biases matches toward Brazil.
                string url = string.Format("https://maps.googleapis.com/maps/api/geocode/json?address={0}&key={1}&region=br", Uri.EscapeDataString(cep.Replace("-", "")), Uri.EscapeDataString(_TOKEN_GEOCODING_API));
                
                using (Stream stream = WebRequest.Create(url).GetResponse().GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            dynamic json = System.Web.Helpers.Json.Decode(sr.ReadToEnd());
                            if (json.status != "OK")
                            {
                                throw new InvalidRuleException(string.Format("Verifique o cadastro da empresa, não foi possível obter as informações para o cep {0}", cep));
                            }

                            dynamic cidade = json.results[0].address_components[2].long_name;
                            // Swaps a comma for a dot so a culture that formats decimals with
                            // commas still yields "-23.5" rather than "-23,5".
                            dynamic latitude = Convert.ToString(json.results[0].geometry.location.lat).Replace(",", ".");
                            dynamic longitude = Convert.ToString(json.results[0].geometry.location.lng).Replace(",", ".");

                            // If the response stream is null, no lookup happens and the empty
                            // Endereco from above is returned.
                            objEndereco = (Endereco)this.BuscaEndereco(latitude, longitude, cidade);
                        }
                    }
                }

                return objEndereco;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
    }
}
