/*
 * Cancels a remote payment transaction by sending an HTTP DELETE to
 * recebimentos/{credencial}/transacoes/{idTransacao}, with Chave sent as the X-CHAVE header.
 * Credencial, Chave and IdTransacao must be set before CancelarTransacao is called.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    public class CancelarTransacaoPJBank
    {
        private string Url
        {
            get
            {
                return "https://api.pjbank.com.br";
            }
        }
        public string Credencial { get; set; }
        public string Chave { get; set; }
        public string IdTransacao { get; set; }
        public Boolean CancelarTransacao()
        {
            var request = new RestRequest("recebimentos/{credencial}/transacoes/{idTransacao}", Method.DELETE);
            request.AddHeader("X-CHAVE", Chave)
                .AddUrlSegment("credencial", Credencial)
                .AddUrlSegment("idTransacao", IdTransacao);

            var client = new RestClient(Url);
            var retorno = client.Execute(request);

            dynamic json = JsonConvert.DeserializeObject(retorno.Content);
            // A non-OK HTTP status throws, with the body's msg field as the message when present.
            // An OK reply returns true only when the body's own status field equals "200", and
            // false when the body is empty.
            if (retorno.StatusCode != HttpStatusCode.OK)
                throw new Exception(json != null && !string.IsNullOrEmpty((string)json.msg) ? (string)json.msg : "Ocorreu erro na requisição de cancelamento da transação");

            return json != null && json.status == "200";
        }
    }
}
