using Inside.Service.Arquivos.ControleArquivo;
using Inside.ServiceHelp.Controller.Inside.Service.Helpers;
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Helpers;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Enums;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Endereco
    {
        /// <summary>
        /// Builds an address record for the given user by geocoding their stored address. Any
        /// failure is logged and rethrown as a new Exception carrying only the original message.
        /// </summary>
        private Endereco buscarEnderecoEndereco(string usuario)
        {
            Endereco endereco;
            try
            {
                endereco = new Endereco();

                // The address text goes into the query unescaped apart from Trim. The region=br
                // parameter biases matches toward Brazil.
                WebRequest request = WebRequest.Create("https://maps.googleapis.com/maps/api/geocode/json?address=" + this.getEndereco(usuario).Trim() + "&key=" + _TOKEN_GEOCODING_API + "&region=br");

                using (var s = request.GetResponse().GetResponseStream())
                {
                    if (s != null)
                    {
                        using (var sr = new StreamReader(s))
                        {
                            var consulta = sr.ReadToEnd();
                            dynamic teste = Json.Decode(consulta);
                            // Any status other than "OK", including a lookup with no results,
                            // raises here. The outer handler logs it and rethrows.
                            if (teste.status != "OK")
                            {
                                throw new Exception("Não foi possível localizar o endereço!");
                            }
                            try
                            {
                                // Both branches fill the record identically. The "establishment"
                                // branch only returns early instead of reaching the final return.
                                if (teste.results[0].address_components[0].types[0] == "establishment")
                                {
                                    var teste2 = teste.results[0].address_components;
                                    preencheEndereco(teste2, out endereco);
                                    // Convert.ToString uses the current culture, so a comma
                                    // decimal separator is replaced with a dot. For example,
                                    // "-23,55" becomes "-23.55".
                                    endereco.geoLatitude = Convert.ToString(teste.results[0].geometry.location.lat).Replace(",", ".");
                                    endereco.geoLongitude = Convert.ToString(teste.results[0].geometry.location.lng).Replace(",", ".");
                                    return endereco;
                                }
                                else
                                {
                                    var teste2 = teste.results[0].address_components;
                                    preencheEndereco(teste2, out endereco);
                                    endereco.geoLatitude = Convert.ToString(teste.results[0].geometry.location.lat).Replace(",", ".");
                                    endereco.geoLongitude = Convert.ToString(teste.results[0].geometry.location.lng).Replace(",", ".");
                                }
                            }
                            catch (Exception)
                            {
                                // If parsing fails, the record is rebuilt by position, assuming
                                // components 1, 2 and 3 are city, state and postal code. A shorter
                                // component list makes this throw, and the outer catch handles it.
                                endereco = new Endereco();
                                endereco.cidade = teste.results[0].address_components[1].long_name;
                                endereco.estado = teste.results[0].address_components[2].long_name;
                                endereco.cep = teste.results[0].address_components[3].long_name;
                                endereco.numero = "0";
                                endereco.endereco = "";
                                endereco.bairro = "";
                                endereco.geoLatitude = Convert.ToString(teste.results[0].geometry.location.lat).Replace(",", ".");
                                endereco.geoLongitude = Convert.ToString(teste.results[0].geometry.location.lng).Replace(",", ".");
                            }
                        }
                    }
                }

                // Reached only when the "establishment" branch did not return. If the stream is
                // null, this is the empty record created above.
                return endereco;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception(ex.Message);
            }
        }
    }
}
