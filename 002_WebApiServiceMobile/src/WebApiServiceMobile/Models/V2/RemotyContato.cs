/*
 * Reads and writes the emergency contacts of a piece of equipment, and the list of device groups,
 * through the Remoty REST API for one monitoring company. Each static method gets an Authorization
 * value from Remoty.ConexaoRemoty, builds a RestSharp client on Remoty.URL, runs the request
 * synchronously and maps the JSON reply onto RemotyContato or DeviceGroup. The two contact reads
 * return an empty list when the reply is an object with idResult 135. The update and add methods
 * throw unless the status is OK and idResult is 1. adicionarContato calls listarContato after its
 * POST, so it returns the refreshed contact list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    public class RemotyContato
    {
        /// <summary>
        /// Group reference carried inside each contact, and also the element type returned by
        /// listarGruposDispositivo.
        /// </summary>
        public class DeviceGroup
        {
            public int idDeviceGroup { get; set; }
            public string nmDeviceGroup { get; set; }

            public DeviceGroup()
            {
                this.idDeviceGroup = 0;
                this.nmDeviceGroup = String.Empty;
            }
        }

        public int idDevice { get; set; }
        public string nmDeviceUser { get; set; }
        public string nmDeviceEmail { get; set; }
        public string nmDevicePhone { get; set; }
        public string nmDevicePhone2 { get; set; }
        public DeviceGroup deviceGroup { get; set; }

        /// <summary>
        /// The defaults make a new contact serialize with empty strings and a non-null group rather
        /// than nulls. Newtonsoft deserialization also starts from this constructor, so fields
        /// missing from the reply keep these values.
        /// </summary>
        public RemotyContato()
        {
            this.idDevice = 0;
            this.nmDeviceUser = String.Empty;
            this.nmDeviceEmail = String.Empty;
            this.nmDevicePhone = String.Empty;
            this.nmDevicePhone2 = String.Empty;
            this.deviceGroup = new DeviceGroup();
        }

        /// <summary>
        /// Lista o os Contatos de emeregencia do dispositivo
        /// </summary>
        /// <param name="idEquipamento">codigo do equipamento na remoty</param>
        /// <returns>Lista de contatos do equipamento</returns>
        public static List<RemotyContato> listarContato(int idEquipamento, int empresaMonitoramento)
        {
            string conexao = Remoty.ConexaoRemoty(empresaMonitoramento);
            // A null or empty connection value stops the call before any HTTP request is made.
            if (string.IsNullOrEmpty(conexao))
                throw new Exception("Cliente Remoty não configurado no Service.");

            // Remoty.URL is joined with no separator added, so it must already end in a slash. For
            // idEquipamento 42, "equipmentDevices/42" is appended directly to it.
            var client = new RestSharp.RestClient(string.Format("{0}equipmentDevices/{1}", Remoty.URL, idEquipamento));

            var request = new RestSharp.RestRequest(Method.GET);
            request.AddHeader("Authorization", conexao);
            // Adds an empty text/plain body to the GET request.
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);

            Console.WriteLine(response.Content);
            var jsonDeserialized = new List<RemotyContato>();
            // The reply is first parsed loosely because it can be either a JSON array of contacts
            // or a status object carrying idResult.
            var jsonResponse = JsonConvert.DeserializeObject<dynamic>(response.Content);
            // The JArray check keeps idResult from being read on an array. An object with any
            // idResult other than 135 goes on to the list deserialization below.
            if (jsonResponse.GetType() != typeof(JArray) && jsonResponse.idResult == 135)
                return jsonDeserialized;

            jsonDeserialized = JsonConvert.DeserializeObject<List<RemotyContato>>(response.Content);
            return jsonDeserialized;
        }

        /// <summary>
        /// Lista os contatos de emergencia do dispositivo
        /// </summary>
        /// <param name="idEquipamento">codigo do equipamento na remoty</param>
        /// <returns>Lista de contatos do equipamento</returns>
        public static List<RemotyContato> ListarContatosPortal(int idEquipamento, int empresaMonitoramento)
        {
            // Sends the same request and does the same parsing as listarContato, but the
            // connection value goes into the header without the empty check.
            string conexao = Remoty.ConexaoRemoty(empresaMonitoramento);

            var client = new RestSharp.RestClient(string.Format("{0}equipmentDevices/{1}", Remoty.URL, idEquipamento));

            var request = new RestSharp.RestRequest(Method.GET);
            request.AddHeader("Authorization", conexao);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);

            Console.WriteLine(response.Content);
            var jsonDeserialized = new List<RemotyContato>();
            var jsonResponse = JsonConvert.DeserializeObject<dynamic>(response.Content);
            if (jsonResponse.GetType() != typeof(JArray) && jsonResponse.idResult == 135)
                return jsonDeserialized;

            jsonDeserialized = JsonConvert.DeserializeObject<List<RemotyContato>>(response.Content);
            return jsonDeserialized;
        }

        /// <summary>
        /// Metodo que atualiza um contato na Remoty
        /// </summary>
        /// <param name="contato"></param>
        /// <returns></returns>
        public static bool atualizarContato(RemotyContato contato, int empresaMonitoramento)
        {
            string conexao = Remoty.ConexaoRemoty(empresaMonitoramento);
            if (string.IsNullOrEmpty(conexao))
                throw new Exception("Cliente Remoty não configurado no Service.");

            // The PUT path uses the contact's own idDevice, not an equipment id.
            var client = new RestSharp.RestClient(string.Format("{0}equipmentDevices/{1}", Remoty.URL, contato.idDevice));

            var request = new RestSharp.RestRequest(Method.PUT);
            request.AddHeader("Authorization", conexao);
            request.AddHeader("Content-Type", "application/json");

            // The whole contact is serialized to a JSON string first, including deviceGroup, and
            // that string is passed as the body.
            request.AddJsonBody(JsonConvert.SerializeObject(contato));
            IRestResponse response = client.Execute(request);

            dynamic jsonDeserialized = JsonConvert.DeserializeObject<dynamic>(response.Content);
            // This check lets the call succeed only when the status is 200 and idResult equals 1.
            // The message appends the reply's result field.
            if (response.StatusCode != System.Net.HttpStatusCode.OK || (response.StatusCode == System.Net.HttpStatusCode.OK && jsonDeserialized.idResult != 1))
                throw new Exception("Não foi possível atualizar o Contato da Central do cliente " + jsonDeserialized.result);

            // Only reached when idResult is 1, so this always returns true.
            return jsonDeserialized.idResult == 1;
        }

        /// <summary>
        /// Cadastrar novo contato e retorna os contatos de emergencia do dispositivo
        /// </summary>
        /// <param name="contato"></param>
        /// <param name="idEquipment"></param>
        /// <param name="empresaMonitoramento"></param>
        /// <returns>Novo contato assciada a central</returns>
        public static List<RemotyContato> adicionarContato(RemotyContato contato, int idEquipment, int empresaMonitoramento)
        {
            string conexao = Remoty.ConexaoRemoty(empresaMonitoramento);
            if (string.IsNullOrEmpty(conexao))
                throw new Exception("Cliente Remoty não configurado no Service.");

            var client = new RestSharp.RestClient(string.Format("{0}equipmentDevices/", Remoty.URL));

            var request = new RestSharp.RestRequest(Method.POST);
            request.AddHeader("Authorization", conexao);
            request.AddHeader("Content-Type", "application/json");

            // Builds the body {"equipment":{"idEquipment":N},"device":{...contact...}}. The
            // equipment id comes from the parameter, not from the contact.
            request.AddJsonBody(JsonConvert.SerializeObject(new { equipment = new { idEquipment = idEquipment }, device = contato }));
            IRestResponse response = client.Execute(request);

            dynamic jsonDeserialized = JsonConvert.DeserializeObject<dynamic>(response.Content);
            if (response.StatusCode != System.Net.HttpStatusCode.OK || (response.StatusCode == System.Net.HttpStatusCode.OK && jsonDeserialized.idResult != 1))
                throw new Exception("Não foi possível atualizar o Contato da Central do cliente " + jsonDeserialized.result);

            // A second GET fetches the equipment's full contact list, so the caller sees the new
            // contact alongside the existing ones.
            return RemotyContato.listarContato(idEquipment, empresaMonitoramento);
        }

        /// <summary>
        /// Lista os grupos de dispositivos
        /// </summary>
        /// <param name="empresaMonitoramento"></param>
        /// <returns>Listagem de grupos cadastrados na Remoty</returns>
        public static List<DeviceGroup> listarGruposDispositivo(int empresaMonitoramento)
        {
            string conexao = Remoty.ConexaoRemoty(empresaMonitoramento);
            if (string.IsNullOrEmpty(conexao))
                throw new Exception("Cliente Remoty não configurado no Service.");

            // The path has no id, so this lists every group visible to the connection.
            var client = new RestSharp.RestClient(string.Format("{0}deviceGroup", Remoty.URL));

            var request = new RestSharp.RestRequest(Method.GET);
            request.AddHeader("Authorization", conexao);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);

            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);
            // Unlike the contact reads, there is no idResult check here. The body is deserialized
            // straight into a group list.
            return JsonConvert.DeserializeObject<List<DeviceGroup>>(response.Content);
        }
    }
}
