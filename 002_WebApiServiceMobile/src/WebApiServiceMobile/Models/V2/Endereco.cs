/*
 * Endereco holds a Brazilian address as strings and fills it from postal codes or coordinates
 * through the Google Geocoding web service and ViaCEP. Postal-code lookups usually geocode the
 * code to a point; BuscaEndereco then reverse-geocodes that point, and preencheEndereco copies the
 * address components onto the fields according to each component's first type. When Google does
 * not find a code, buscaEnderecoCEP and buscarCoordenadas retry once with the code's five-digit
 * prefix plus "-000". buscaEnderecoCEP can also fall back to geocoding the company address that
 * getEndereco reads from the database for a user. Every lookup except buscarCoordenadas returns a
 * new Endereco, while buscarCoordenadas writes coordinates onto the instance it runs on.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web.Helpers;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Endereco
    {
        /// <summary>
        /// Street name. preencheEndereco fills it from the "route" component, and the fields below
        /// take the number, the neighbourhood, the city, the state name, the state abbreviation and
        /// the postal code.
        /// </summary>
        public String endereco;
        public String numero;
        public String bairro;
        public String cidade;
        public String estado;
        public String uf;
        public String cep;
        /// <summary>
        /// Coordinates as text. Methods that read them from a geocoding result turn the culture's
        /// decimal comma into a dot, and BuscaEndereco stores the strings it was given as they are.
        /// </summary>
        public String geoLatitude;
        public String geoLongitude;

        /// <summary>
        /// The address fields start as empty strings, so a caller such as buscaEnderecoCEP can test
        /// cep with Equals(string.Empty) when no postal_code component was found. The two
        /// coordinate fields are left null.
        /// </summary>
        public Endereco()
        {
            this.endereco = "";
            this.numero = "";
            this.bairro = "";
            this.cidade = "";
            this.estado = "";
            this.uf = "";
            this.cep = "";
        }

        /// <summary>
        /// Reverse-geocodes a point and returns a new Endereco. The coordinates are appended to the
        /// query string as given, so callers pass dot-decimal text. When cidade is not empty, only
        /// a result whose component at a fixed position has that long name is used.
        /// </summary>
        public Endereco BuscaEndereco(string latitude, string longitude, string cidade = "")
        {
            try
            {
                var dados = new Endereco();

                // OR-ing Tls12 into the process-wide setting turns on TLS 1.2 for every later
                // request in the process and keeps the protocols that were already enabled.
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (Stream resposta =
                    WebRequest.Create("https://maps.googleapis.com/maps/api/geocode/json?latlng="
                        + latitude + "," + longitude + "&key=" + _TOKEN_GEOCODING_API + "&region=br").GetResponse().GetResponseStream())
                {
                    // If the response has no stream, dados stays the empty Endereco created above
                    // and is returned with no coordinates.
                    if (resposta != null)
                    {

                        using (StreamReader reader = new StreamReader(resposta))
                        {
                            // Convert to dynamic json object
                            dynamic respJson = Json.Decode(reader.ReadToEnd());

                            // Check Google response status
                            if (respJson.status != "OK")
                            {
                                // The outer catch logs this message and throws it again as a new
                                // Exception.
                                throw new Exception("Não foi possível localizar o endereço!");
                            }

                            // Failures while picking or mapping a result, such as an index past
                            // the end or member access on a null result, land in the catch below.
                            // That catch builds a coarse address from the first result by
                            // position.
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

                                        // For establishment results the city is compared with the
                                        // fourth component (index 3). If no result matches, Find
                                        // returns null, reading address_components throws, and the
                                        // fallback below runs.
                                        var addressItem = addressList.Find(x => (x.address_components[3].long_name == cidade)).address_components;
                                        preencheEndereco(addressItem, out dados);

                                    }
                                    else
                                    {
                                        // With no city filter, the first result is taken as the
                                        // best match.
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

                                        // Here the city is compared with the third component, and
                                        // results with fewer than three components are skipped. If
                                        // nothing matches, addressItem is null, preencheEndereco
                                        // throws when it reads Length, and control goes to the
                                        // catch.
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
                                // The fallback reads the first result's components by position,
                                // taking 1 as the city, 2 as the state with its short name as uf,
                                // and 3 as the postal code. If that result has fewer than four
                                // components, this throws to the outer catch.
                                dados.cidade = respJson.results[0].address_components[1].long_name;
                                dados.estado = respJson.results[0].address_components[2].long_name;
                                dados.uf = respJson.results[0].address_components[2].short_name;
                                dados.cep = respJson.results[0].address_components[3].long_name;
                                // Unlike the empty street and neighbourhood, the number is set to
                                // "0".
                                dados.numero = "0";
                                dados.endereco = "";
                                dados.bairro = "";
                                dados.geoLatitude = latitude;
                                dados.geoLongitude = longitude;
                            }
                        }

                    }
                }
                return dados;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Callers get a plain Exception that carries only the original message.
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Looks the code up on ViaCEP and maps its fields. It then geocodes the same code to fill
        /// the coordinates on the returned object.
        /// </summary>
        public Endereco buscaEnderecoCEPViaCep(string cep)
        {
            try
            {
                Endereco endereco = new Endereco();
                string url = string.Format("http://viacep.com.br/ws/{0}/json/", Uri.EscapeDataString(cep));
                using (Stream stream = WebRequest.Create(url).GetResponse().GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            var data = Json.Decode(sr.ReadToEnd());
                            // ViaCEP marks an unknown code with an erro member. The dynamic object
                            // from Json.Decode yields null for a member that is absent, so null
                            // here means the lookup succeeded.
                            if (data.erro == null)
                            {
                                endereco.cep = data.cep;
                                endereco.endereco = data.logradouro;
                                endereco.bairro = data.bairro;
                                endereco.cidade = data.localidade;
                                // The state field gets ViaCEP's two-letter uf value, and uf stays
                                // empty.
                                endereco.estado = data.uf;
                                // trocaCep true lets buscarCoordenadas retry an unrecognised code
                                // as its prefix with "-000" before it fails.
                                endereco.buscarCoordenadas(cep, true);
                            }
                            else
                            {
                                throw new Exception("Digite um CEP válido!");
                            }
                        }
                    }
                }

                return endereco;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// isCep chooses between a full address, found by reverse geocoding within the code's city,
        /// and only the postal code and coordinates. trocaCep allows one retry with a shortened
        /// code. usuario supplies a company address to geocode when a code fails and no retry is
        /// left.
        /// </summary>
        public  Endereco buscaEnderecoCEP(string cep, bool isCep, bool trocaCep = true, string usuario = null)
        {
            Endereco dadosEndereco = new Endereco();

            try
            {
                // The hyphen is removed before querying, so "95701-123" is sent as "95701123". A
                // null cep throws here and is logged by the catch.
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
                                // This branch is reached either on the retry or when the caller
                                // disallowed retries. Here the user's company address replaces the
                                // failed code.
                                if (!trocaCep && usuario != null)
                                {
                                    dadosEndereco = buscarEnderecoEndereco(usuario);
                                }
                                else if (!trocaCep)
                                {
                                    // With no retry left and no user to fall back on, an unknown
                                    // code ends the lookup.
                                    throw new Exception("Digite um CEP válido!");
                                }
                                else
                                {
                                    // A code without a hyphen gives its first five digits as the
                                    // prefix, so "95701123" is handled as "95701-123".
                                    string[] arrayCep = cep.Contains("-") ? cep.Split('-') : new[] { cep.Substring(0, Math.Min(5, cep.Length)) };

                                    // Before the retry, prefix 95701 is replaced by 95700.
                                    if (arrayCep[0] == "95701")
                                    {
                                        arrayCep[0] = "95700";
                                    }

                                    // For example, "12345678" gives prefix "12345" and is retried
                                    // as "12345-000", and a short "123" is retried as "123-000".
                                    cep = arrayCep[0] + "-000";
                                    // The retry always passes isCep true, whatever the caller
                                    // passed. It passes trocaCep false, so there is at most one
                                    // retry, and usuario is passed along so the company-address
                                    // fallback can still run.
                                    dadosEndereco = buscaEnderecoCEP(cep, true, false, usuario);
                                }
                            }
                            else
                            {
                                // PadLeft keeps Substring(0, 5) from throwing on inputs shorter
                                // than five characters; for example, "957" becomes "00957" and
                                // does not match. Codes that start with 95760 skip reverse
                                // geocoding and take city, state and postal code by component
                                // position from the first result.
                                if (cep.PadLeft(5, '0').Substring(0, 5).Equals("95760"))
                                {
                                    dadosEndereco.numero = "";
                                    dadosEndereco.endereco = "";
                                    dadosEndereco.bairro = "";
                                    dadosEndereco.cidade = data.results[0].address_components[1].long_name;
                                    dadosEndereco.estado = data.results[0].address_components[2].long_name;
                                    dadosEndereco.cep = data.results[0].address_components[0].long_name;
                                    // Convert.ToString follows the current culture, which may
                                    // write a decimal comma. Under pt-BR, for example, -29.68
                                    // becomes "-29,68", and the Replace turns it back into
                                    // "-29.68".
                                    dadosEndereco.geoLatitude = Convert.ToString(data.results[0].geometry.location.lat).Replace(",", ".");
                                    dadosEndereco.geoLongitude = Convert.ToString(data.results[0].geometry.location.lng).Replace(",", ".");
                                }
                                else if (isCep)
                                {
                                    // The third component's long name becomes the city filter, so
                                    // BuscaEndereco keeps only a reverse-geocoded result from the
                                    // same city.
                                    string jsonDadosCep = data.results[0].address_components[2].long_name;

                                    dadosEndereco = (Endereco)this.BuscaEndereco(Convert.ToString(data.results[0].geometry.location.lat).Replace(",", "."), Convert.ToString(data.results[0].geometry.location.lng).Replace(",", "."), jsonDadosCep);
                                }
                                else
                                {
                                    dadosEndereco.numero = "";
                                    dadosEndereco.endereco = "";
                                    dadosEndereco.bairro = "";
                                    dadosEndereco.cidade = "";
                                    dadosEndereco.estado = "";
                                    // The last address component of the first result is taken as
                                    // the postal code. City and state stay empty on this path.
                                    dadosEndereco.cep = data.results[0].address_components[data.results[0].address_components.Length - 1].long_name;

                                    dadosEndereco.geoLatitude = Convert.ToString(data.results[0].geometry.location.lat).Replace(",", ".");
                                    dadosEndereco.geoLongitude = Convert.ToString(data.results[0].geometry.location.lng).Replace(",", ".");

                                    // The point is reverse-geocoded only to refine the postal
                                    // code. Its other fields are discarded, and the code above is
                                    // kept when no postal_code component comes back.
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
                // Rethrows the same exception object, so callers see its original type instead of
                // a wrapped message.
                throw ex;
            }
        }

        /// <summary>
        /// Geocodes a company's postal code, takes the third component of the first result as the
        /// city, and reverse-geocodes the result's point within that city.
        /// </summary>
        public Endereco BuscarEnderecoGoogleApi(string cep)
        {
            try
            {
                var objEndereco = new Endereco { };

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
                                // This method uses InvalidRuleException, and because the catch
                                // rethrows the same object, callers can catch that type.
                                throw new InvalidRuleException(string.Format("Verifique o cadastro da empresa, não foi possível obter as informações para o cep {0}", cep));
                            }

                            dynamic cidade = json.results[0].address_components[2].long_name;
                            dynamic latitude = Convert.ToString(json.results[0].geometry.location.lat).Replace(",", ".");
                            dynamic longitude = Convert.ToString(json.results[0].geometry.location.lng).Replace(",", ".");

                            // The arguments are dynamic, which makes the call dynamically bound
                            // and its result dynamic; hence the cast back to Endereco.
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

        /// <summary>
        /// Writes geoLatitude and geoLongitude onto this instance and returns nothing. The
        /// recursive retry runs on the same instance, so its coordinates land here too. Unlike
        /// buscaEnderecoCEP, the code is sent with its hyphen, escaped.
        /// </summary>
        private void buscarCoordenadas(string cep, bool trocaCep = true)
        {
            try
            {
                var requisicao = WebRequest.Create(string.Format("https://maps.googleapis.com/maps/api/geocode/json?address={0}&key={1}&region=br", Uri.EscapeDataString(cep), Uri.EscapeDataString(_TOKEN_GEOCODING_API)));

                using (var resposta = requisicao.GetResponse())
                using (var dados = resposta.GetResponseStream())
                {
                    if (dados != null)
                    {
                        using (var leitura = new System.IO.StreamReader(dados))
                        {
                            var obj = Json.Decode(leitura.ReadToEnd());

                            if (obj.status != "OK")
                            {
                                // On the retry call trocaCep is false, so a second failure ends
                                // with this exception.
                                if (!trocaCep)
                                {
                                    throw new Exception("Digite um CEP válido!");
                                }

                                // A code without a hyphen gives its first five digits as the
                                // prefix, as in buscaEnderecoCEP.
                                var _cep = cep.Contains("-") ? cep.Split('-') : new[] { cep.Substring(0, Math.Min(5, cep.Length)) };

                                // Any failing code is retried as its prefix with "-000"; prefix
                                // 95701 as 95700, so 95701-123 is retried as 95700-000.
                                if (_cep[0] == "95701")
                                {
                                    _cep[0] = "95700";
                                }
                                cep = _cep[0] + "-000";
                                // Passing false limits this to one retry. A failure inside the
                                // retry is logged there and again by this call's catch before it
                                // reaches the caller.
                                buscarCoordenadas(cep, false);
                            }
                            else
                            {
                                // Only the first result's geometry is used, with commas turned
                                // into dots as elsewhere.
                                geoLatitude = Convert.ToString(obj.results[0].geometry.location.lat).Replace(",", ".");
                                geoLongitude = Convert.ToString(obj.results[0].geometry.location.lng).Replace(",", ".");
                            }
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                // The error is logged here, then rethrown as a new Exception with the same
                // message.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, erro.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception(erro.Message);
            }
        }

        /// <summary>
        /// Geocodes the company address text that getEndereco builds for the user. The coordinates
        /// come from the result's geometry, not from the caller.
        /// </summary>
        private Endereco buscarEnderecoEndereco(string usuario)
        {
            Endereco endereco;
            try
            {
                endereco = new Endereco();

                // The address comes from getEndereco as comma-separated street, neighbourhood,
                // city and state. If the user has no company row, it is an empty string.
                WebRequest request = WebRequest.Create("https://maps.googleapis.com/maps/api/geocode/json?address=" + this.getEndereco(usuario).Trim() + "&key=" + _TOKEN_GEOCODING_API + "&region=br");

                using (var s = request.GetResponse().GetResponseStream())
                {
                    if (s != null)
                    {
                        using (var sr = new StreamReader(s))
                        {
                            var consulta = sr.ReadToEnd();
                            dynamic teste = Json.Decode(consulta);
                            if (teste.status != "OK")
                            {
                                throw new Exception("Não foi possível localizar o endereço!");
                            }
                            try
                            {
                                // Both branches fill the address the same way from the first
                                // result. The establishment branch returns at once, and the other
                                // reaches the return after the try.
                                if (teste.results[0].address_components[0].types[0] == "establishment")
                                {
                                    var teste2 = teste.results[0].address_components;
                                    preencheEndereco(teste2, out endereco);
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
                                // The fallback reads components 1 to 3 by position, as in
                                // BuscaEndereco, but uf is left empty here.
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

                return endereco;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Finds the company code for the user through Funcoes.Pesquisa on the Senhas table and
        /// then reads that company's address. Single quotes in the user name are doubled before
        /// they go into the filter text.
        /// </summary>
        private string getEndereco(string usuario)
        {


            try {
                string endereco = "";
                using (SqlConnection cnn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cnn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = "SELECT endereço, bairro, município, uf FROM Empresas WHERE CodEmpresa = @codEmpresa";
                        // Convert.ToInt32 throws if the looked-up value is not a number. The outer
                        // catch wraps that error.
                        cmd.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "Senhas", "Usuário='" + (usuario ?? "").Replace("'", "''") + "'", false));
                        cmd.Connection = cnn;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Each row read overwrites endereco, so the last row wins. With no
                            // rows, the method returns "".
                            while(dr.Read())
                            {
                                // For example, street "Rua A", neighbourhood "Centro", city "X"
                                // and uf "RS" give "Rua A,Centro,X,RS". The city value is not
                                // trimmed.
                                endereco = Convert.ToString(Funcoes.DbNull(dr, "endereço")).Trim() + ","
                                         + Convert.ToString(Funcoes.DbNull(dr, "bairro")).Trim() + ","
                                         + Convert.ToString(Funcoes.DbNull(dr, "município")) + ","
                                         + Convert.ToString(Funcoes.DbNull(dr, "uf")).Trim();
                            }
                        }
                    }
                }
                return endereco;
            } catch (Exception e) {
                // Nothing is logged here. The message is joined with the exception's Source, and
                // buscarEnderecoEndereco's catch logs it.
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Copies address components onto a fresh Endereco by looking only at each component's
        /// first type. A later component with the same first type overwrites an earlier one, and
        /// components whose first type matches none of these, such as a country, are skipped. The
        /// coordinates stay null for the caller to set.
        /// </summary>
        public void preencheEndereco(dynamic resp, out Endereco endereco)
        {
            endereco = new Endereco();

            // address
            for (int i = 0; i < resp.Length; i++)
            {
                // número
                if (true == (resp[i].types[0] == "street_number"))
                {
                    endereco.numero = resp[i].long_name;
                    continue;
                }

                // rua
                if (true == (resp[i].types[0] == "route"))
                {
                    endereco.endereco = resp[i].long_name;
                    continue;
                }

                // bairro
                if (true == (resp[i].types[0] == "political"))
                {
                    // A component whose first type is "political" is stored as the neighbourhood.
                    endereco.bairro = resp[i].long_name;
                    continue;
                }

                // cidade
                if (true == (resp[i].types[0] == "administrative_area_level_2"))
                {
                    endereco.cidade = resp[i].long_name;
                    continue;
                }

                // estado
                if (true == (resp[i].types[0] == "administrative_area_level_1"))
                {
                    // A component such as {long_name "Rio Grande do Sul", short_name "RS", types
                    // ["administrative_area_level_1", ...]} fills estado with the long name and uf
                    // with "RS".
                    endereco.estado = resp[i].long_name;
                    endereco.uf = resp[i].short_name;
                    continue;
                }

                // cep
                if (true == (resp[i].types[0] == "postal_code"))
                {
                    endereco.cep = resp[i].long_name;
                    continue;
                }
            }
        }

        /// <summary>
        /// The fields mirror the shape of one address component in a geocoding response: long_name,
        /// short_name and types.
        /// </summary>
        public struct maps
        {
            public string long_name;
            public string short_name;
            public string[] types;
        }

        // The geocoding key is the one HorusModels.Endereco holds.
        private static readonly string _TOKEN_GEOCODING_API = HorusModels.Endereco._TOKEN_GEOCODING_API;
    }
}
