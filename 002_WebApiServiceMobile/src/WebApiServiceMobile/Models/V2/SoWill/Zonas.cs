/*
 * Represents a zone record exchanged with a remote SoWill HTTP service and wraps the calls that
 * read and write it. ListarZonas posts the client's token and ID to the zone listing endpoint,
 * keeps only zones whose situacao is "A" and converts them to ZonaModel objects. CadastrarZona
 * stamps credentials and timestamps onto a Zonas instance and posts it to the update endpoint.
 * InativarZona reuses that path after setting situacao to "I", so the zone drops out of later
 * listings. Each call first looks up credentials by CodInternoChave, and logs then rethrows any
 * failure.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V3.SoWill;
namespace WebApiServiceMobile.Models.V2.SoWill
{
    public class Zonas
    {
        public string token { get; set; }
        public string id { get; set; }

        [JsonProperty("registro")]
        public string registro { get; set; }

        [JsonProperty("descricao")]
        public string descricao { get; set; }

        [JsonProperty("auxiliar")]
        public string auxiliar { get; set; }

        [JsonProperty("situacao")]
        public string situacao { get; set; }

        [JsonProperty("nro_serie")]
        public string numeroSerie { get; set; }

        [JsonProperty("observacoes")]
        public string observacoes { get; set; }

        [JsonProperty("datahora_cadastro")]
        public string dataHoraCadastro { get; set; }

        [JsonProperty("datahora_modificacao")]
        public string datahoraModificacao { get; set; }

        [JsonProperty("fio")]
        public string fio { get; set; }

        /// <summary>
        /// Typed as object so any JSON shape under "gps" deserializes without a fixed schema.
        /// </summary>
        [JsonProperty("gps")]
        public object gps { get; set; }

        [JsonProperty("ClientID")]
        public string ClientId { get; set; }

        /// <summary>
        /// Pairs a zone model with the identifier used to pick the client's credentials.
        /// </summary>
        public struct SoWillParam
        {
            public ZonaModel zona;
            public SoWill.IdentificadorSoWill identificadorSoWill;
        }
        public static List<ZonaModel> ListarZonas(SoWill.IdentificadorSoWill identificadorSoWill)
        {
            try
            {
                var credenciais = SoWill.RetornaDadosCliente(identificadorSoWill.CodInternoChave);

                // Sets the process-wide security protocol to TLS 1.2 before the request is sent.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var cliente = new RestClient($"{credenciais.servidor}{SoWill.URL_ACTION}" + "return_zones.php");
                IRestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new { token = credenciais.token, ClientID = identificadorSoWill.IdCliente });
                IRestResponse response = cliente.Execute(request);
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(response.Content);

                // Throws only when both hold: the status is not 200 and resposta reads "nao
                // encontrado". Any other outcome falls through and the body is parsed as a zone
                // list.
                if (response.StatusCode != HttpStatusCode.OK && resultado?.resposta.ToString().Equals("nao encontrado", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(resultado.mensagem.ToString());
                }

                // Only active zones survive. For example, three zones with situacao "A", "I" and
                // "A" yield two models.
                List<Zonas> filtro = FromJson(response.Content).Where(z => z.situacao == "A").ToList();
                var zonasModel = new List<ZonaModel>();
                filtro.ForEach(z => zonasModel.Add(new ZonaModel().ConvertPropertiesToModel(z)));

                return zonasModel;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Inactivation is an ordinary update with situacao "I", sent through the same endpoint.
        /// The caller's object is changed in place.
        /// </summary>
        internal static string InativarZona(Zonas zona, SoWill.IdentificadorSoWill identificadorSoWill)
        {
            zona.situacao = "I";

            return CadastrarZona(zona, identificadorSoWill);
        }

        internal static string CadastrarZona(Zonas zona, SoWill.IdentificadorSoWill identificadorSoWill)
        {
            try
            {
                var credenciais = SoWill.RetornaDadosCliente(identificadorSoWill.CodInternoChave);
                // id receives the caller's IdCliente, while ClientId comes from the stored
                // credentials' codCliente.
                zona.id = identificadorSoWill.IdCliente;
                zona.token = credenciais.token;
                zona.ClientId = credenciais.codCliente.ToString();
                // Invariant culture keeps the timestamp format independent of the server's
                // regional settings.
                zona.datahoraModificacao = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // An empty registro is taken to mean a new zone, so only then is a creation time
                // set. Existing zones keep whatever value they carry.
                if (string.IsNullOrEmpty(zona.registro))
                    zona.dataHoraCadastro = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var cliente = new RestClient($"{credenciais.servidor}{SoWill.URL_ACTION}" + "update_zone.php");
                IRestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(Serialize.ToJson(zona));

                IRestResponse response = cliente.Execute(request);
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(response.Content);

                // A 201 returns resposta at once. A 200 that is not "nao encontrado" reaches the
                // final return.
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    return (string)resultado?.resposta.ToString();
                }
                else if (response.StatusCode != HttpStatusCode.OK || Funcoes.removeAcentos(resultado?.resposta.ToString()).Equals("nao encontrado", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(resultado.mensagem.ToString());
                }

                return (string)resultado?.resposta.ToString();
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }

        }

        /// <summary>
        /// Expects a JSON array and deserializes it with the shared V3 converter settings.
        /// </summary>
        public static List<Zonas> FromJson(string json) => JsonConvert.DeserializeObject<List<Zonas>>(json, WebApiServiceMobile.Models.V3.SoWill.Converter.Settings);
    }
}
