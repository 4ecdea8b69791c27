/*
 * Wraps a remote zone and product REST API that lives under SigmaCloud.URL. Every method first
 * gets an authorization token from SigmaCloud.ConexaoSigma(empresaSigma), sends one RestSharp
 * request and parses the body as dynamic JSON before it checks the status code. Zone JSON is
 * mapped to and from SetorSigma. Create and update send a monitoring email and then call
 * listaZonasCentral, so the caller gets a freshly read list. Every failure is logged through
 * LogHandler and rethrown as a new exception that carries only message text.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public class SigmaCloudZona
    {
        /// <summary>
        /// Public fields named after the zone JSON properties; the methods below build SetorSigma
        /// objects and do not read or set these fields.
        /// </summary>
        public int account;
        public string button;
        public int id;
        public string name;
        public string observation;
        public Object partition;
        public Object products;
        public string zoneCode;


        /// <summary>
        /// Reads all zones of account codCentral with a GET to v1/accounts/{codCentral}/zones and
        /// maps each array element to a SetorSigma. The create and update methods use it to return
        /// the list after their change.
        /// </summary>
        public List<SetorSigma> listaZonasCentral(int codCentral, int empresaSigma)
        {
            List<SetorSigma> itensZonaSigma = new List<SetorSigma>();
            try
            {

                string bearer = SigmaCloud.ConexaoSigma(empresaSigma);

                // An empty token stops the call before any request is sent; the catch below
                // rethrows the message with the exception source appended.
                if (string.IsNullOrEmpty(bearer))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }

                var client = new RestSharp.RestClient(SigmaCloud.URL + "v1/accounts/" + codCentral + "/zones");
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", bearer);
                IRestResponse response = client.Execute(request);

                // The body is parsed before the status check so that the server's message property
                // can be added to the error text.
                dynamic resposta = JsonConvert.DeserializeObject(response.Content);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível Obter as zonas da central" + resposta.message);
                }
                else
                {
                    // The OK response is treated as a JSON array, with one element per zone.
                    foreach (dynamic setor in resposta)
                    {
                        SetorSigma zona = new SetorSigma();
                        // The field names cross over: the JSON id becomes cdEvento, account
                        // becomes cdCliente, and zoneCode becomes idEvento. atualizaZonaCentral
                        // later reads cdEvento back as the zone id in its URL.
                        zona.cdEvento = setor.id;
                        zona.cdCliente = setor.account;
                        zona.descricao = setor.name;
                        zona.obs = setor.observation;
                        zona.idEvento = setor.zoneCode;

                        // Only the first product of a zone is kept. A zone with an empty products
                        // array leaves descProduto and cdProduto at their defaults.
                        if (setor.products.Count > 0)
                        {
                            zona.descProduto = setor.products[0].name;
                            zona.cdProduto = setor.products[0].id;
                        }


                        itensZonaSigma.Add(zona);
                    }
                }

                return itensZonaSigma;
            }
            catch (Exception e)
            {
                // Logs the method and declaring type names, then throws a plain Exception with the
                // text "message - source". The original exception type and stack trace are not
                // passed on.
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Sends the same GET and does the same mapping as listaZonasCentral. It has no empty-token
        /// check, so the request is sent whatever ConexaoSigma returns.
        /// </summary>
        public List<SetorSigma> BuscarZonasCentral(int codCentral, int empresaSigma)
        {
            List<SetorSigma> itensZonaSigma = new List<SetorSigma>();
            try
            {

                string bearer = SigmaCloud.ConexaoSigma(empresaSigma);

                var client = new RestSharp.RestClient(SigmaCloud.URL + "v1/accounts/" + codCentral + "/zones");
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", bearer);
                IRestResponse response = client.Execute(request);

                dynamic resposta = JsonConvert.DeserializeObject(response.Content);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível Obter as zonas da central" + resposta.message);
                }
                else
                {
                    foreach (dynamic setor in resposta)
                    {
                        SetorSigma zona = new SetorSigma();
                        zona.cdEvento = setor.id;
                        zona.cdCliente = setor.account;
                        zona.descricao = setor.name;
                        zona.obs = setor.observation;
                        zona.idEvento = setor.zoneCode;

                        if (setor.products.Count > 0)
                        {
                            zona.descProduto = setor.products[0].name;
                            zona.cdProduto = setor.products[0].id;
                        }

                        itensZonaSigma.Add(zona);
                    }
                }

                return itensZonaSigma;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Creates a zone with a POST to the account's zones path. Only 201 Created counts as
        /// success. After that it sends a CREATE email and returns the list read again through
        /// listaZonasCentral.
        /// </summary>
        public List<SetorSigma> novaZonaCentral(SetorSigma zona, int codCentral, int empresaSigma, int unidade , string tecnico)
        {
            try
            {

                string bearer = SigmaCloud.ConexaoSigma(empresaSigma);

                if (string.IsNullOrEmpty(bearer))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }
         
                // An ExpandoObject is used so that the JSON body has exactly these property names.
                // No id is sent on create.
                dynamic itensZona = new ExpandoObject();
                itensZona.account = zona.cdCliente;
                itensZona.name = zona.descricao;
                itensZona.observation = zona.obs;
                itensZona.zoneCode = zona.idEvento;
                itensZona.products = new List<object>();

                // The body always has exactly one product, built from descProduto and cdProduto
                // even when they are empty.
                itensZona.products.Add(new { name = zona.descProduto, id = zona.cdProduto });



                var client = new RestSharp.RestClient(SigmaCloud.URL + "v1/accounts/" + codCentral + "/zones");
                var request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", bearer);
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(itensZona);
                IRestResponse response = client.Execute(request);

                dynamic resposta = JsonConvert.DeserializeObject(response.Content);

                // Any status other than Created is an error. For example, a body with messageKey
                // "duplicated_zone" gives the already-registered message, and every other body
                // gives the generic one.
                if (response.StatusCode != HttpStatusCode.Created)
                {
                    dynamic respostaErro = JsonConvert.DeserializeObject(response.Content);

                    if (respostaErro.messageKey == "duplicated_zone")
                    {
                        throw new JsonException("Setor Já cadastrado com o ID existente " + respostaErro.messageKey);
                    }

                    throw new JsonException("Não foi possível Atualizar a zona da central" + resposta.message);

                }

                // The email is sent only after the server has accepted the zone. If sending the
                // email throws, the catch still reports a failure even though the zone exists.
                new EnvioEmailMonitoramento(unidade).enviaEmailZonaSigma(zona, codCentral, empresaSigma,tecnico,
                EnvioEmailMonitoramento.Operacao.CREATE);


                // If this follow-up read fails, listaZonasCentral logs the error first and the
                // catch below logs it a second time.
                return listaZonasCentral(codCentral, empresaSigma);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Every error, including those from the email and the follow-up read, reaches the
                // caller as a JsonException that holds only the message.
                throw new JsonException(e.Message);
            }
        }

        /// <summary>
        /// Replaces a zone with a PUT to v1/accounts/{codCentral}/zones/{id}. Success means 200 OK.
        /// It then sends an UPDATE email and returns the list read again.
        /// </summary>
        public List<SetorSigma> atualizaZonaCentral(SetorSigma zona, int codCentral, int empresaSigma , int unidade, string tecnico)
        {
            try
            {

                string bearer = SigmaCloud.ConexaoSigma(empresaSigma);

                if (string.IsNullOrEmpty(bearer))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }


                dynamic itensZona = new ExpandoObject();
                // The zone id goes both into the body and into the URL below. It comes from
                // cdEvento, which listaZonasCentral fills from the JSON id.
                itensZona.id = zona.cdEvento;
                itensZona.account = zona.cdCliente;
                itensZona.name = zona.descricao;
                itensZona.observation = zona.obs;
                itensZona.zoneCode = zona.idEvento;
                itensZona.products = new List<object>();

                itensZona.products.Add(new { name = zona.descProduto, id = zona.cdProduto });

                // For example, codCentral 10 and cdEvento 55 give SigmaCloud.URL followed by
                // v1/accounts/10/zones/55.
                var client = new RestSharp.RestClient(SigmaCloud.URL + "v1/accounts/" + codCentral + "/zones/" + itensZona.id);
                var request = new RestRequest(Method.PUT);
                request.AddHeader("Authorization", bearer);
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(itensZona);
                IRestResponse response = client.Execute(request);

                dynamic resposta = JsonConvert.DeserializeObject(response.Content);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível Atualizar a zona da central" + resposta.message);
                }

                new EnvioEmailMonitoramento(unidade).enviaEmailZonaSigma(zona, codCentral, empresaSigma,tecnico,
                                EnvioEmailMonitoramento.Operacao.UPDATE);

                return listaZonasCentral(codCentral, empresaSigma);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Unlike the create path, the rethrown JsonException text also includes the
                // exception source.
                throw new JsonException(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Deletes the zone by id only, through v1/zones/{codZona}, with no account in the path.
        /// The zona and codCentral arguments are used only for the DELETE email.
        /// </summary>
        public bool deletaZonaCentral(int codZona, int empresaSigma, SetorSigma zona, int codCentral, int unidade, string tecnico)
        {
            try
            {

                string bearer = SigmaCloud.ConexaoSigma(empresaSigma);

                if (string.IsNullOrEmpty(bearer))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }

                var client = new RestSharp.RestClient(SigmaCloud.URL + "v1/zones/" + codZona);
                var request = new RestRequest(Method.DELETE);
                request.AddHeader("Authorization", bearer);
                IRestResponse response = client.Execute(request);

                dynamic resposta = JsonConvert.DeserializeObject(response.Content);

                // Only 200 OK counts as a deleted zone. Any other status throws before the email
                // is sent.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível deletar a zona da central" + resposta.message);
                }

                new EnvioEmailMonitoramento(unidade).enviaEmailZonaSigma(zona, codCentral, empresaSigma, tecnico,
                                                        EnvioEmailMonitoramento.Operacao.DELETE);
                // The method returns true on success and otherwise throws, so a caller never
                // receives false.
                return true;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }


        /// <summary>
        /// Lists products with a GET to v1/products and showDisabled=false in the query. Each
        /// element's id and name go into a SetorSigma.ProdutoSigma.
        /// </summary>
        public List<SetorSigma.ProdutoSigma> listaProdutosSigmaCloud(int empresaSigma)
        {
            try
            {
                List<SetorSigma.ProdutoSigma> itensProduto = new List<SetorSigma.ProdutoSigma>();

                string bearer = SigmaCloud.ConexaoSigma(empresaSigma);

                if (string.IsNullOrEmpty(bearer))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }

                var client = new RestSharp.RestClient(SigmaCloud.URL + "v1/products?showDisabled=false");
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", bearer);
                IRestResponse response = client.Execute(request);

                dynamic resposta = JsonConvert.DeserializeObject(response.Content);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível listar os produtos da central" + resposta.message);
                }
                else
                {
                    // The loop variables keep the zone names setor and zona, but each element here
                    // is a product. Its id becomes cdProduto and its name becomes descricao.
                    foreach (dynamic setor in resposta)
                    {
                        SetorSigma.ProdutoSigma zona = new SetorSigma.ProdutoSigma();
                        zona.cdProduto = setor.id;
                        zona.descricao = setor.name;

                        itensProduto.Add(zona);
                    }
                }

                return itensProduto;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
    }
}
