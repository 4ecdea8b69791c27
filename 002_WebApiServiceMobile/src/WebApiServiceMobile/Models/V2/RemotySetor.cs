/*
 * Fetches and updates the zones of one piece of equipment through the Remoty REST API's
 * equipmentZone endpoint, using one URL pattern for reading and writing. Each method asks
 * Remoty.ConexaoRemoty for an Authorization value for the given monitoring company and prefixes
 * its route with Remoty.URL. Responses are first parsed as dynamic JSON so that error objects can
 * be told apart from zone arrays before typed deserialization.
 */
using System;
using Newtonsoft.Json;
using RestSharp;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2 {
    public class RemotySetor {
        /// <summary>
        /// Property names match the API's JSON keys, which is how Newtonsoft maps response fields
        /// onto them.
        /// </summary>
        public int idEquipmentZone { get; set; }
        public int codZone { get; set; }
        public string nmZone { get; set; }
        public bool flActive { get; set; }

        /// <summary>
        /// When deserialization goes through this constructor, a zone whose JSON lacks flActive
        /// reads as active.
        /// </summary>
        private RemotySetor() {
            this.flActive = true;
        }

        /// <summary>
        /// Throws if no authorization is configured. Otherwise it returns the zones, or an empty
        /// list when the API answers with an object whose idResult is 135. For example, a body of
        /// {"idResult":135} gives an empty list.
        /// </summary>
        public static List<RemotySetor> listarSetores(int idEquipment, int empresaMonitoramento) {
            var remotyAuthorization = Remoty.ConexaoRemoty(empresaMonitoramento);

            if (string.IsNullOrEmpty(remotyAuthorization))
                throw new Exception("Cliente Remoty não configurado no Service.");

            var apiURL = Remoty.URL;

            var client = new RestClient($"{apiURL}equipmentZone/{idEquipment}");
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", remotyAuthorization);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);

            var listaSetores = new List<RemotySetor>();

            dynamic monitoringData = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content);
            // The type check runs first so idResult is read only on object payloads. Any other
            // object reaches the typed call below, which expects an array.
            if (!monitoringData.GetType().ToString().Equals("Newtonsoft.Json.Linq.JArray") && monitoringData.idResult == 135)
                return listaSetores;
            else {
                listaSetores = Newtonsoft.Json.JsonConvert.DeserializeObject<List<RemotySetor>>(response.Content);
            }

            return listaSetores;
        }

        /// <summary>
        /// Same request and parsing as listarSetores, but without the empty-authorization check.
        /// </summary>
        public static List<RemotySetor> ListarSetoresPortal(int idEquipment, int empresaMonitoramento) {
            var remotyAuthorization = Remoty.ConexaoRemoty(empresaMonitoramento);

            var apiURL = Remoty.URL;

            var client = new RestClient($"{apiURL}equipmentZone/{idEquipment}");
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", remotyAuthorization);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);

            var listaSetores = new List<RemotySetor>();

            dynamic monitoringData = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content);
            if (!monitoringData.GetType().ToString().Equals("Newtonsoft.Json.Linq.JArray") && monitoringData.idResult == 135)
                return listaSetores;
            else {
                listaSetores = Newtonsoft.Json.JsonConvert.DeserializeObject<List<RemotySetor>>(response.Content);
            }

            return listaSetores;
        }

        /// <summary>
        /// Sends the new name and active flag in a PUT to the equipment's zone route. It never
        /// returns false, because any outcome other than success throws with the API's result text.
        /// </summary>
        public static bool atualizarSetor(string nome, int idEquipment, int empresaMonitoramento, bool ativo) {
            var remotyAuthorization = Remoty.ConexaoRemoty(empresaMonitoramento);

            if (string.IsNullOrEmpty(remotyAuthorization))
                throw new Exception("Cliente Remoty não configurado no Service.");

            var apiURL = Remoty.URL;

            var client = new RestClient($"{apiURL}equipmentZone/{idEquipment}");
            var request = new RestRequest(Method.PUT);
            request.AddHeader("Authorization", remotyAuthorization);
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(new { nmZone = nome, flActive = ativo });
            IRestResponse response = client.Execute(request);

            dynamic monitoringData = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content);
            // This is true when the status is not 200. For example, a 500 response throws even if
            // idResult is 1.
            var retorno = (response.StatusCode == HttpStatusCode.OK) ? false : true;
            if (retorno || (bool)(monitoringData.idResult != 1)) {
                string retornoApi = monitoringData.result;
                throw new Exception("Não foi possível atualizar o Setor da Central do cliente " + retornoApi);
            }

            return (bool)(monitoringData.idResult == 1);
        }
    }
}
