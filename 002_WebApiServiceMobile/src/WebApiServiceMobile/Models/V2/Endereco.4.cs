using System;
using System.Reflection;
using System.Web;
using Dapper;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Endereco
    {
        /// <summary>
        /// Resolves a postal code through the geocoding service. When the lookup fails and trocaCep
        /// is true, it retries once with the generic "-000" form of the same prefix and trocaCep
        /// false, so the retry cannot recurse again.
        /// </summary>
        public  Endereco buscaEnderecoCEP(string cep, bool isCep, bool trocaCep = true, string usuario = null)
        {
            Endereco dadosEndereco = new Endereco();

            try
            {
                var request = System.Net.WebRequest.Create(string.Format("https://maps.googleapis.com/maps/api/geocode/json?address={0}&key={1}&region=br",
                                                           System.Uri.EscapeDataString(cep.Replace("-", "")), System.Uri.EscapeDataString(_TOKEN_GEOCODING_API))) as System.Net.HttpWebRequest;

                using (System.IO.Stream stream = request.GetResponse().GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            dynamic data = System.Web.Helpers.Json.Decode(reader.ReadToEnd());

                            if (data.status != "OK")
                            {
                                // Second attempt only: a known usuario falls back to that user's
                                // stored address, otherwise the code is rejected.
                                if (!trocaCep && usuario != null)
                                {
                                    dadosEndereco = buscarEnderecoEndereco(usuario);
                                }
                                else if (!trocaCep)
                                {
                                    throw new Exception("Digite um CEP válido!");
                                }
                                else
                                {
                                    string[] arrayCep = cep.Split('-');

                                    // Prefix 95701 is retried as 95700, so "95701-123" becomes
                                    // "95700-000".
                                    if (arrayCep[0] == "95701")
                                    {
                                        arrayCep[0] = "95700";
                                    }

                                    // Split yields the whole string when there is no hyphen, so
                                    // "95701123" is retried as "95701123-000".
                                    cep = arrayCep[0] + "-000";
                                    dadosEndereco = buscaEnderecoCEP(cep, true, false, usuario);
                                }
                            }
                            else
                            {
                                // For prefix 95760, city, state and code are read by fixed
                                // position in address_components, assuming that order in the
                                // response.
                                if (cep.PadLeft(5, '0').Substring(0, 5).Equals("95760"))
                                {
                                    dadosEndereco.numero = "";
                                    dadosEndereco.endereco = "";
                                    dadosEndereco.bairro = "";
                                    dadosEndereco.cidade = data.results[0].address_components[1].long_name;
                                    dadosEndereco.estado = data.results[0].address_components[2].long_name;
                                    dadosEndereco.cep = data.results[0].address_components[0].long_name;
                                    // Decimal commas from the server culture are turned into
                                    // points so the coordinates stay parseable downstream.
                                    dadosEndereco.geoLatitude = Convert.ToString(data.results[0].geometry.location.lat).Replace(",", ".");
                                    dadosEndereco.geoLongitude = Convert.ToString(data.results[0].geometry.location.lng).Replace(",", ".");
                                }
                                else if (isCep)
                                {
                                    // With isCep, the third component's long_name and the
                                    // coordinates go to BuscaEndereco, whose result replaces the
                                    // whole address.
                                    object jsonDadosCep = data.results[0].address_components[2].long_name;

                                    dadosEndereco = (Endereco)this.BuscaEndereco(Convert.ToString(data.results[0].geometry.location.lat).Replace(",", "."), Convert.ToString(data.results[0].geometry.location.lng).Replace(",", "."), jsonDadosCep);
                                }
                                else
                                {
                                    dadosEndereco.numero = "";
                                    dadosEndereco.endereco = "";
                                    dadosEndereco.bairro = "";
                                    dadosEndereco.cidade = "";
                                    dadosEndereco.estado = "";
                                    // Otherwise the last address component is taken as the postal
                                    // code. It is kept unless the reverse lookup by coordinates
                                    // returns a non-empty one.
                                    dadosEndereco.cep = data.results[0].address_components[data.results[0].address_components.Length - 1].long_name;

                                    dadosEndereco.geoLatitude = Convert.ToString(data.results[0].geometry.location.lat).Replace(",", ".");
                                    dadosEndereco.geoLongitude = Convert.ToString(data.results[0].geometry.location.lng).Replace(",", ".");

                                    Endereco dadosEnderecoNovo = BuscaEndereco(dadosEndereco.geoLatitude, dadosEndereco.geoLongitude, "");
                                    if (!dadosEnderecoNovo.cep.Equals(string.Empty))
                                        dadosEndereco.cep = dadosEnderecoNovo.cep;
                                }
                            }
                        }
                    }
                }

                return dadosEndereco;
            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                // Rethrowing with "throw ex" resets the stack trace; the log above only keeps the
                // message.
                throw ex;
            }
        }
    }
}
