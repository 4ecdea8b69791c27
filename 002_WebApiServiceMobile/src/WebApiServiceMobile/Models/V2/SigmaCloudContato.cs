/*
 * Wraps a Sigma Cloud REST API for an account's users and contacts: listing them, creating,
 * updating and deleting one, and listing the enabled functions. Each method gets an Authorization
 * value from SigmaCloud.ConexaoSigma for the company, builds a RestClient on SigmaCloud.URL,
 * deserializes the response body into a dynamic object and throws when the status code is not the
 * expected one. After a successful create or update, a notification email goes out through
 * EnvioEmailMonitoramento and the contact list is fetched again through ListaContatosCentral.
 * Delete sends the same kind of email and returns true. Every method logs failures through
 * LogHandler and rethrows a plain Exception carrying the message and source.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Reflection;
using System.Web;
using WebApiServiceMobile.Handlers;
using Newtonsoft.Json;

namespace WebApiServiceMobile.Models.V2
{
    public class SigmaCloudContato
    {   
        /// <summary>
        /// These public fields are named after the JSON keys that the static methods read from each
        /// userAndContacts item; partitions and function are typed object because they arrive as
        /// nested JSON objects.
        /// </summary>
        public string answerCoercion;
        public string answerPassword;
        public string taxpayerIdentification;
        public string questionPassword;
        public string identificationNumber;
        public int id;
        public string nextel;
        public string observation;
        public object partitions;
        public string email;
        public int list;
        public int priority;
        public string phone02;
        public string name;
        public string phone01;
        public object function;

        /// <summary>
        /// Sends a GET to the account's userAndContacts endpoint and maps every returned item to a
        /// SigmaCloudUsuario.Usuario, but keeps only items whose showUserAsContact is true. It then
        /// attaches the account's partition list. An empty JSON array gives a result with no users
        /// that still has partitions.
        /// </summary>
        public static SigmaCloudUsuario ListaContatosCentral(int codCentral, int empresaSigma)
        {
            SigmaCloudUsuario retorno = new SigmaCloudUsuario();
            try
            {
                string conexaoSigma = SigmaCloud.ConexaoSigma(empresaSigma);
                // A null or empty connection means the company has no Sigma Cloud client
                // configured. The method throws before making any HTTP call.
                if (string.IsNullOrEmpty(conexaoSigma))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }

                var client = new RestClient(SigmaCloud.URL + "v1/accounts/" + codCentral + "/userAndContacts");
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", conexaoSigma);
                IRestResponse response = client.Execute(request);

                // The body is deserialized before the status check so that the error branch can
                // append result.message from the API's error payload.
                dynamic result = JsonConvert.DeserializeObject<dynamic>(response.Content);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível Obter os contatos da central" + result.message);
                }

                // The body is expected to be a JSON array; iterating the dynamic array yields one
                // JSON token per user or contact.
                foreach (dynamic item in result)
                {
                    
                    SigmaCloudUsuario.Usuario pessoa = new SigmaCloudUsuario.Usuario();
                    pessoa.id = item.id;

                    // The function object is optional on an item, so name and id are read only
                    // when it is present.
                    if (item.function != null)
                    {
                        pessoa.descFuncao = item.function.name;
                        pessoa.idFuncao = item.function.id;
                    }

                    pessoa.lista     = item.list;
                    pessoa.nome      = item.name;
                    pessoa.fone1     = item.phone01;
                    pessoa.fone2     = item.phone02;
                    pessoa.prioridade = item.priority;
                    // A missing showUserAsContact key reads as null, and null == true is false, so
                    // such items get IsContato false.
                    pessoa.IsContato = (item.showUserAsContact == true) ? true : false ;

                    // The Usuario's existing particao is read, its all-partitions flag is set, and
                    // it is assigned back, so the change reaches pessoa whether Particao is a
                    // class or a value type.
                    SigmaCloudUsuario.Particao particao = pessoa.particao;
                    particao.isTodasParticoes = Convert.ToBoolean(item.partitions.allPartitions);
                    pessoa.particao = particao;
                    // Convert.ToString turns each dynamic JSON token into a plain string before it
                    // is stored on the Usuario.
                    pessoa.senhaCoacao      = Convert.ToString(item.answerCoercion);
                    pessoa.senhaPergunta    = Convert.ToString(item.questionPassword);
                    pessoa.senhaResposta    = Convert.ToString(item.answerPassword);
                    pessoa.observacao       = Convert.ToString(item.observation);

                    // Filtering happens after the full mapping. Items that are not shown as
                    // contacts are built and then dropped.
                    if (item.showUserAsContact == true)
                    {
                        retorno.usuarios.Add(pessoa);
                    }
                }

                // Partitions are requested only after the contact loop has finished without
                // throwing, using the same account and company.
                retorno.particoesLista = SigmaCloudParticao.GetParticoes(codCentral, empresaSigma);

            }
            catch (Exception ex)
            {
                // The method and class names are taken by reflection for the log entry. The new
                // exception keeps only the message and source of the original.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return retorno;
        }

        /// <summary>
        /// Uses the same GET endpoint as ListaContatosCentral but chooses items with isContato
        /// instead of showUserAsContact. It sets neither IsContato nor the particao flag on the
        /// mapped users.
        /// </summary>
        public static SigmaCloudUsuario RetornaListaContatosPortal(int codCentral, int empresaSigma)
        {
            SigmaCloudUsuario retorno = new SigmaCloudUsuario();

            try
            {
                string conexaoSigma = SigmaCloud.ConexaoSigma(empresaSigma);
                var client = new RestClient(SigmaCloud.URL + "v1/accounts/" + codCentral + "/userAndContacts");

                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", conexaoSigma);
                IRestResponse response = client.Execute(request);

                dynamic result = JsonConvert.DeserializeObject<dynamic>(response.Content);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível Obter os contatos da central" + result.message);
                }

                foreach (dynamic item in result)
                {
                    // This passes item.partitions, and isContato then reads .partitions and
                    // .codeAllPartitions from that object. The nested partitions object must
                    // therefore hold its own partitions array and a codeAllPartitions value.
                    if (isContato(item.partitions))
                    {
                        SigmaCloudUsuario.Usuario pessoa = new SigmaCloudUsuario.Usuario();

                        pessoa.id = item.id;

                        if (item.function != null)
                        {
                            pessoa.descFuncao = item.function.name;
                            pessoa.idFuncao = item.function.id;

                        }

                        
                        pessoa.lista = item.list;
                        pessoa.nome = item.name;
                        pessoa.fone1 = item.phone01;
                        pessoa.fone2 = item.phone02;
                        pessoa.prioridade = item.priority;
                        pessoa.senhaCoacao = Convert.ToString(item.answerCoercion);
                        pessoa.senhaPergunta = Convert.ToString(item.questionPassword);
                        pessoa.senhaResposta = Convert.ToString(item.answerPassword);
                        pessoa.observacao = Convert.ToString(item.observation);

                        retorno.usuarios.Add(pessoa);
                    }
                }

                retorno.particoesLista = SigmaCloudParticao.GetParticoes(codCentral, empresaSigma);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return retorno;
        }
        /// <summary>
        /// Returns true only when no entry in the partitions array has a non-empty code and
        /// codeAllPartitions is also empty. For example, entries with codes "" and "1" return false
        /// at the second entry. Any exception, such as calling ToString on a missing key, ends in
        /// the catch and returns false.
        /// </summary>
        public static bool isContato(object item)
        {
            try
            {
                foreach(var codpart in ((dynamic)item).partitions)
                {
                    if (!String.IsNullOrEmpty(codpart?.code.ToString()))
                    {
                        return false;
                    }
                }

                if (!String.IsNullOrEmpty(((dynamic)item).codeAllPartitions.ToString()))
                {
                    return false;
                }

                return true;

            } catch { return false; }
            
        }

        /// <summary>
        /// Método para criar os contatos das centrais
        /// </summary>
        public static SigmaCloudUsuario NovoContatoCentral(ContatoSigma contato, int codCentral, int empresaSigma, int unidade, string tecnico)
        {
            // Creates a contact by sending a POST of the ContatoSigma data to the account's
            // userAndContacts endpoint. It then emails a CREATE notice and returns the refreshed
            // contact list.
            try
            {
                string conexaoSigma = SigmaCloud.ConexaoSigma(empresaSigma);

                if (string.IsNullOrEmpty(conexaoSigma))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }

                var client = new RestClient(SigmaCloud.URL + "v1/accounts/" + codCentral + "/userAndContacts");

                var request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", conexaoSigma);
                request.AddHeader("Content-Type", "application/json");

                // The body carries only list, name, the two phones, priority and function. Null
                // phones are sent as empty strings, and function becomes a nested {name, id}
                // object.
                dynamic info = new ExpandoObject();
                info.list = contato.lista;
                info.name = contato.nome;
                info.phone01 = contato.fone1 != null ? contato.fone1 : "";
                info.phone02 = contato.fone2 != null ? contato.fone2 : "";
                info.priority = contato.prioridade;
                info.function = new { name = contato.descFuncao, id = contato.idFuncao };


                request.AddJsonBody(info);
                IRestResponse response = client.Execute(request);
                dynamic result = JsonConvert.DeserializeObject<dynamic>(response.Content);

                // Only 201 Created counts as success. Any other code, 200 included, throws with
                // the API's message appended.
                if (response.StatusCode != HttpStatusCode.Created)
                {
                    throw new Exception("Não foi possível Atualizar o contato da central" + result.message);
                }

                // Enviar email
                EnvioEmailMonitoramento email = new EnvioEmailMonitoramento(unidade);
                // The email is sent only after the API accepts the contact. If the email fails,
                // the catch rethrows even though the contact already exists remotely.
                email.enviaEmailContatoSigma(contato, codCentral, empresaSigma, tecnico, EnvioEmailMonitoramento.Operacao.CREATE);

                // The returned list is a fresh GET through ListaContatosCentral, filtered by
                // showUserAsContact in the same way.
                return ListaContatosCentral(codCentral, empresaSigma);

            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Updates a contact with a PUT to userAndContacts/{cdProvidencia} under the account,
        /// repeating cdProvidencia as id in the body. It expects 200 OK, then emails an UPDATE
        /// notice and returns the refreshed list.
        /// </summary>
        public static SigmaCloudUsuario AtualizaContatoCentral(ContatoSigma contato, int codCentral, int empresaSigma, int unidade, string tecnico)
        {
            try
            {
                string conexaoSigma = SigmaCloud.ConexaoSigma(empresaSigma);
                if (string.IsNullOrEmpty(conexaoSigma))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }

                var client = new RestClient(SigmaCloud.URL + "v1/accounts/" + codCentral + "/userAndContacts/" + contato.cdProvidencia);

                var request = new RestRequest(Method.PUT);
                request.AddHeader("Authorization", conexaoSigma);
                request.AddHeader("Content-Type", "application/json");

                dynamic info = new ExpandoObject();
                // Apart from id, the body fields and the null-phone handling are the same as in
                // NovoContatoCentral.
                info.id = contato.cdProvidencia;
                info.list = contato.lista;
                info.name = contato.nome;
                info.phone01 = contato.fone1 != null ? contato.fone1 : "";
                info.phone02 = contato.fone2 != null ? contato.fone2 : "";
                info.priority = contato.prioridade;
                info.function = new { name = contato.descFuncao, id = contato.idFuncao };

                request.AddJsonBody(info);
                IRestResponse response = client.Execute(request);
                dynamic result = JsonConvert.DeserializeObject<dynamic>(response.Content);


                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível Atualizar o contato da central" + result.message);
                }

                // Enviar email
                EnvioEmailMonitoramento email = new EnvioEmailMonitoramento(unidade);
                email.enviaEmailContatoSigma(contato, codCentral, empresaSigma, tecnico, EnvioEmailMonitoramento.Operacao.UPDATE);

                return ListaContatosCentral(codCentral, empresaSigma);

            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Método para Deletar contato
        /// </summary>
        public bool DeletaContatoCentral(int codContato, int empresaSigma, ContatoSigma contato, int unidade, int codCentral, string tecnico)
        {
            // Deletes by contact id at v1/userAndContacts/{codContato}, without the account in the
            // path. codCentral and contato are used only for the email. The method returns true on
            // success and throws on any failure, so it never returns false.
            try
            {
                string conexaoSigma = SigmaCloud.ConexaoSigma(empresaSigma);
                if (string.IsNullOrEmpty(conexaoSigma))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }

                var client = new RestClient(SigmaCloud.URL + "v1/userAndContacts/" + codContato);

                var request = new RestRequest(Method.DELETE);
                request.AddHeader("Authorization", conexaoSigma);

                IRestResponse response = client.Execute(request);

                // A successful DELETE may return an empty body. The deserialized result is read
                // only in the error branch.
                dynamic result = JsonConvert.DeserializeObject<dynamic>(response.Content);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível deletar o contato da central" + result.message);
                }

                // Enviar email
                EnvioEmailMonitoramento email = new EnvioEmailMonitoramento(unidade);
                // The DELETE notice is sent after the API confirms with 200 OK. An email failure
                // still makes the method throw.
                email.enviaEmailContatoSigma(contato, codCentral, empresaSigma, tecnico, EnvioEmailMonitoramento.Operacao.DELETE);

                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }


        /// <summary>
        /// Lists the functions available to the company's Sigma Cloud client, mapping each item's
        /// id to codigo and name to descricao.
        /// </summary>
        public List<ContatoSigma.FuncaoSigma> ListaFuncoesSigmaCloud(int empresaSigma)
        {
            try
            {
                List<ContatoSigma.FuncaoSigma> retorno = new List<ContatoSigma.FuncaoSigma>();
                string conexaoSigma = SigmaCloud.ConexaoSigma(empresaSigma);
                if (string.IsNullOrEmpty(conexaoSigma))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }

                // The query string limits the list to enabled functions on the server side, and
                // the request is not tied to any account.
                var client = new RestClient(SigmaCloud.URL + "v1/functions?enabled=true");

                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", conexaoSigma);
                IRestResponse response = client.Execute(request);

                dynamic result = JsonConvert.DeserializeObject<dynamic>(response.Content);

                // A status other than 200 throws, so the caller never receives a partial list.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível listar as funções da central" + result.message);
                }

                foreach (dynamic item in result)
                {
                    ContatoSigma.FuncaoSigma funcao = new ContatoSigma.FuncaoSigma();

                    funcao.codigo = item.id;
                    funcao.descricao = item.name;

                    retorno.Add(funcao);
                }

                return retorno;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
    }
}
