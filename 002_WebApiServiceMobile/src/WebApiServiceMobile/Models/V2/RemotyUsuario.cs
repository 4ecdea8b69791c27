/*
 * Lists and renames the users tied to a piece of equipment through a remote REST endpoint, scoped
 * to a monitoring company. Each method gets an API key from Remoty.ConexaoRemoty for that company,
 * then builds a RestSharp request on Remoty.URL plus "equipmentUsers/{id}" with the key as the
 * Authorization header. The three list methods send the same GET and parse the reply the same way;
 * only ListarUsuariosPortal skips the empty-key check. The update method sends a PUT with the new
 * name and turns any failure reply into an exception.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Newtonsoft binds each JSON element of the user list to these properties by name.
    /// </summary>
    public class RemotyUsuario
    {
        /// <summary>
        /// atualizarUsuario takes a value called idPassword and uses it as its PUT path id.
        /// </summary>
        public int idPassword { get; set; }
        public int codPassword { get; set; }
        public string nmUserPassword { get; set; }
        public static List<RemotyUsuario> listarUsuarios(int idEquipment, int empresaMonitoramento)
        {
            var apiKey = Remoty.ConexaoRemoty(empresaMonitoramento);
            // A null or empty key stops the call here, before any HTTP request is made.
            if (String.IsNullOrEmpty(apiKey))
            {
                throw new Exception("Cliente Remoty não configurado no Service.");
            }

            var client = new RestClient(Remoty.URL + $"equipmentUsers/{idEquipment}");
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", apiKey);
            // An empty text/plain body is attached even though this is a GET.
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);

            var _listAddresses = new List<RemotyUsuario>();
            // Parsing as dynamic first lets the code check whether the reply is an array or an
            // object before binding it to RemotyUsuario.
            var result = JsonConvert.DeserializeObject<dynamic>(response.Content);

            // An object reply with idResult 135 is taken to mean no users, so an empty list is
            // returned. An array reply is bound to the list below.
            if (result.GetType() != typeof(Newtonsoft.Json.Linq.JArray) && result.idResult == 135)
            {
                return _listAddresses;
            }

            _listAddresses = JsonConvert.DeserializeObject<List<RemotyUsuario>>(response.Content);
            return _listAddresses;
        }
        public static List<RemotyUsuario> ListarUsuariosPortal(int idEquipment, int empresaMonitoramento)
        {
            // Unlike the other methods, an empty key is not rejected here, so the request goes out
            // with it.
            var apiKey = Remoty.ConexaoRemoty(empresaMonitoramento);
            var client = new RestClient(Remoty.URL + $"equipmentUsers/{idEquipment}");
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", apiKey);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);

            var _listAddresses = new List<RemotyUsuario>();
            var result = JsonConvert.DeserializeObject<dynamic>(response.Content);


            if (result.GetType() != typeof(Newtonsoft.Json.Linq.JArray) && result.idResult == 135)
            {
                return _listAddresses;
            }

            _listAddresses = JsonConvert.DeserializeObject<List<RemotyUsuario>>(response.Content);
            return _listAddresses;
        }
        public static List<RemotyUsuario> retornaUsuariosPortal(int idEquipment, int empresaMonitoramento)
        {
            var apiKey = Remoty.ConexaoRemoty(empresaMonitoramento);
            if (String.IsNullOrEmpty(apiKey))
            {
                throw new Exception("Cliente Remoty não configurado no Service.");
            }

            var client = new RestClient(Remoty.URL + $"equipmentUsers/{idEquipment}");
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", apiKey);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);

            var _listAddresses = new List<RemotyUsuario>();
            var result = JsonConvert.DeserializeObject<dynamic>(response.Content);


            if (result.GetType() != typeof(Newtonsoft.Json.Linq.JArray) && result.idResult == 135)
            {
                return _listAddresses;
            }

            _listAddresses = JsonConvert.DeserializeObject<List<RemotyUsuario>>(response.Content);
            return _listAddresses;
        }
        public static bool atualizarUsuario(string usuario, int idPassword, int empresaMonitoramento)
        {
            var apiKey = Remoty.ConexaoRemoty(empresaMonitoramento);

            if (String.IsNullOrEmpty(apiKey))
            {
                throw new Exception("Cliente Remoty não configurado no Service.");
            }

            // The path id here is the idPassword argument, not an equipment id.
            var client = new RestClient(Remoty.URL + $"equipmentUsers/{idPassword}");
            var request = new RestRequest(Method.PUT);
            request.AddHeader("Authorization", apiKey);
            request.AddHeader("Content-Type", "application/json");
            // This serializes to {"nmUserPassword": usuario}, the same field name the list
            // endpoint returns.
            request.AddJsonBody(new { nmUserPassword = usuario });
            IRestResponse response = client.Execute(request);

            var result = JsonConvert.DeserializeObject<dynamic>(response.Content);

            var ok = response.StatusCode == HttpStatusCode.OK;
            // Both an HTTP 200 status and idResult 1 are required. For example, a 200 reply with
            // idResult 2 throws, and the message includes the reply's result field.
            if (!ok || (bool)(result.idResult != 1))
            {
                var name = (string)result.result;
                throw new Exception("Não foi possível atualizar o Usuário da Central do cliente " + name);
            }
            else return (bool)(result.idResult == 1);
        }
    }
}
