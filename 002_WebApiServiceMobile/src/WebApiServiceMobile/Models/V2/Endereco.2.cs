using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Web;
using System.Web.Helpers;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Endereco
    {
        /// <summary>
        /// Reverse-geocodes latitude/longitude into an Endereco. When cidade is non-empty, the
        /// first result whose city component matches it is preferred. Any failure here is logged
        /// and rethrown as a plain Exception carrying only the message.
        /// </summary>
        public Endereco BuscaEndereco(string latitude, string longitude, string cidade = "")
        {
            try
            {
                var dados = new Endereco();

                // OR-ing adds TLS 1.2 to the process-wide protocol set without removing protocols
                // already enabled for other callers.
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (Stream resposta =
                    WebRequest.Create("https://maps.googleapis.com/maps/api/geocode/json?latlng="
                        + latitude + "," + longitude + "&key=" + _TOKEN_GEOCODING_API + "&region=br").GetResponse().GetResponseStream())
                {
                    if (resposta != null)
                    {

                        using (StreamReader reader = new StreamReader(resposta))
                        {
                            // Convert to dynamic json object
                            dynamic respJson = Json.Decode(reader.ReadToEnd());

                            // Check Google response status
                            if (respJson.status != "OK")
                            {
                                // Covers every non-OK status, including an empty result list, so
                                // the code below may index results[0].
                                throw new Exception("Não foi possível localizar o endereço!");
                            }

                            // Any failure in the matching below, such as no result matching cidade
                            // or a shorter component list, falls back to city, state and postal
                            // code from the first result.
                            try
                            {
                                // Check location type
                                if (respJson.results[0].types[0] == "establishment")
                                {
                                    // Get address list
                                    if (cidade != "")
                                    {
                                        var addressList = new List<dynamic>();
                                        addressList.AddRange(respJson.results);

                                        // For establishment results the city is taken as component
                                        // index 3. If no result matches, Find returns null and the
                                        // dereference throws, which sends control to the fallback.
                                        var addressItem = addressList.Find(x => (x.address_components[3].long_name == cidade)).address_components;
                                        preencheEndereco(addressItem, out dados);

                                    }
                                    else
                                    {
                                        var addressItem = respJson.results[0].address_components;
                                        preencheEndereco(addressItem, out dados);
                                    }

                                    // Set geo position
                                    dados.geoLatitude = latitude;
                                    dados.geoLongitude = longitude;

                                }
                                else
                                {
                                    if (cidade != "")
                                    {
                                        var addressList = new List<dynamic>();
                                        addressList.AddRange(respJson.results);

                                        // For other result types the city is taken as component
                                        // index 2. The length check and null-conditional operators
                                        // pass null on when nothing matches, instead of throwing
                                        // here.
                                        var addressItem = addressList.Find(x => x.address_components.Length > 2 && x.address_components[2]?.long_name == cidade)?.address_components;

                                        preencheEndereco(addressItem, out dados);

                                    }
                                    else
                                    {
                                        var addressItem = respJson.results[0].address_components;
                                        preencheEndereco(addressItem, out dados);
                                    }

                                    // Set geo position
                                    dados.geoLatitude = latitude;
                                    dados.geoLongitude = longitude;

                                }
                            }
                            catch (Exception)
                            {
                                // Fill data with google position
                                dados = new Endereco();
                                // The fallback assumes the first result's components run city,
                                // state, postal code at indexes 1 to 3. Fewer components throw
                                // again, and the outer catch logs and rethrows.
                                dados.cidade = respJson.results[0].address_components[1].long_name;
                                dados.estado = respJson.results[0].address_components[2].long_name;
                                dados.uf = respJson.results[0].address_components[2].short_name;
                                dados.cep = respJson.results[0].address_components[3].long_name;
                                // Street, number and district stay unknown, so fixed placeholders
                                // are used.
                                dados.numero = "0";
                                dados.endereco = "";
                                dados.bairro = "";
                                dados.geoLatitude = latitude;
                                dados.geoLongitude = longitude;
                            }
                        }

                    }
                }
                // A null response stream returns an empty Endereco with no coordinates set.
                return dados;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }

        }
    }
}
