/*
 * Reads, creates, updates and deletes the users of one account (central) through a remote REST
 * API, mapping its JSON to the nested structs below. listaUsuarioCentral fetches everything under
 * userAndContacts and keeps only entries that SigmaCloudContato.isContato does not flag. It maps
 * each one through preencheParticao and preencheListaParticoes, then loads the account's
 * partitions with a second request. The write methods build their payload with montarBody, call
 * the inherited request helpers, and send a notification email through EnvioEmailMonitoramento
 * only after the API reports success. Every public method logs a failure with its method and class
 * name, then throws a new Exception carrying the message.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// The base class supplies GETRequest, POSTRequest, PUTRequest and DELETEResquest, which take a
    /// route, a body and the empresaSigma value.
    /// </summary>
    public class SigmaCloudUsuario : SigmaCloudRequest
    {
        /// <summary>
        /// Filled only on the instance returned by listaUsuarioCentral, from
        /// SigmaCloudParticao.GetParticoes, not from the users' own partition data.
        /// </summary>
        public List<SigmaCloudParticao> particoesLista = new List<SigmaCloudParticao>();

        public List<Usuario> usuarios = new List<SigmaCloudUsuario.Usuario>();

        /// <summary>
        /// Builds and returns a fresh instance, so the fields of the instance it is called on stay
        /// unchanged. That instance is used only to call preencheParticao.
        /// </summary>
        public SigmaCloudUsuario listaUsuarioCentral(int codCentral, int empresaSigma)
        {
            try
            {
                SigmaCloudUsuario sigmaUsuarios = new SigmaCloudUsuario();

                var response = SigmaCloudRequest.GETRequest(string.Format("v1/accounts/{0}/userAndContacts", codCentral), "", empresaSigma);

                // The body is parsed before the status check so that an error response's message
                // field can be appended to the thrown text.
                dynamic objRetorno = JsonConvert.DeserializeObject(response.Content);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception("Não foi possível Obter os usuários da central." + objRetorno.message);

                // The response is iterated as a top-level array. Any element whose partitions
                // object isContato accepts is skipped entirely.
                foreach (var usuario in objRetorno)
                {
                    if (!SigmaCloudContato.isContato(usuario.partitions))
                    {
                        var UsuarioObj = new Usuario();

                        UsuarioObj.senhaCoacao = Convert.ToString(usuario.answerCoercion);
                        UsuarioObj.senhaResposta = Convert.ToString(usuario.answerPassword);
                        UsuarioObj.senhaPergunta = Convert.ToString(usuario.questionPassword);
                        UsuarioObj.id = Convert.ToInt32(usuario.id);
                        UsuarioObj.nome = Convert.ToString(usuario.name);
                        UsuarioObj.observacao = Convert.ToString(usuario.observation);
                        // priority and list are assigned straight from dynamic values, so the
                        // conversion to int happens in the runtime binder rather than through
                        // Convert.
                        UsuarioObj.prioridade = usuario.priority;
                        UsuarioObj.lista = usuario.list;
                        UsuarioObj.particao = this.preencheParticao(usuario.partitions);

                        // With no function, descFuncao keeps its null default and idFuncao stays
                        // 0.
                        if (usuario.function != null)
                        {
                            UsuarioObj.descFuncao = usuario.function.name;
                            UsuarioObj.idFuncao = usuario.function.id;
                        }

                        UsuarioObj.fone1 = usuario.phone01;
                        UsuarioObj.fone2 = usuario.phone02;

                        sigmaUsuarios.usuarios.Add(UsuarioObj);

                    }
                }


                // This runs after all users are mapped, and a failure here discards the users too,
                // because the whole method then throws.
                sigmaUsuarios.particoesLista = SigmaCloudParticao.GetParticoes(codCentral, empresaSigma);

                return sigmaUsuarios;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message,
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
                // The rethrown exception's message is the original message, then " - ", then
                // ex.Source. The original exception is not attached as an inner exception.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// A struct, so every method that receives a Usuario works on a copy, and changes made
        /// inside montarBody or the email call are not seen by the caller.
        /// </summary>
        public struct Usuario
        {
            public int id { get; set; }
            public int lista { get; set; }
            public int prioridade { get; set; }
            public string senhaCoacao { get; set; }
            public string senhaResposta { get; set; }
            public string senhaPergunta { get; set; }
            public string nome { get; set; }
            public string observacao { get; set; }
            public Particao particao { get; set; }
            public string descFuncao { get; set; }
            public int idFuncao { get; set; }
            public string fone1 { get; set; }
            public string fone2 { get; set; }
            public bool IsContato { get; set; }
        }

        /// <summary>
        /// When isTodasParticoes is false, the particoes list names the individual partitions.
        /// montarBody needs particoes to be non-null whenever contato is false, because it calls
        /// ForEach on it.
        /// </summary>
        public struct Particao
        {
            public bool isTodasParticoes { get; set; }
            public string codigoTodasParticoes { get; set; }
            public List<Particoes> particoes { get; set; }

            public Particao(bool isTodasParticoes, string codigoTodasParticoes, List<Particoes> particoes)
            {
                this.isTodasParticoes = isTodasParticoes;
                this.codigoTodasParticoes = codigoTodasParticoes;
                this.particoes = particoes;
            }
        }

        public struct Particoes
        {
            public string codigo { get; set; }
            public string particao { get; set; }
            public long id { get; set; }
        }

        /// <summary>
        /// The route uses only usuarioId. The usuario, unidade, codCentral and tecnico values are
        /// passed only to the notification email.
        /// </summary>
        public object deletarUsuario(int empresaSigma, int usuarioId, Usuario usuario, int unidade, int codCentral, string tecnico)
        {
            try
            {
                var response = DELETEResquest(string.Format("v1/userAndContacts/{0}", usuarioId), "", empresaSigma);

                dynamic objRetorno = JsonConvert.DeserializeObject(response.Content);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception("Não foi possível deletar o usuário da central", SigmaCloud.TraduzirMensagensErros(objRetorno.messageKey.Value));

                // The email is sent after the remote delete succeeds. If sending fails, the catch
                // still throws, although the user is already gone.
                EnvioEmailMonitoramento email_sigma = new EnvioEmailMonitoramento(unidade);

                email_sigma.enviaEmailUsuarioSigma(usuario, codCentral, empresaSigma, tecnico, EnvioEmailMonitoramento.Operacao.DELETE);

                // Failures always throw, so callers only ever receive true here.
                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message,
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        private Particao preencheParticao(dynamic particao)
        {
            Particao partObj = new Particao(Convert.ToBoolean(particao.allPartitions), Convert.ToString(particao.codeAllPartitions), preencheListaParticoes(particao.partitions));

            return partObj;
        }

        /// <summary>
        /// An empty partitions array yields an empty list rather than null.
        /// </summary>
        private List<Particoes> preencheListaParticoes(dynamic particoes)
        {
            List<Particoes> particoesLista = new List<Particoes>();

            foreach (var particaoInfo in particoes)
            {
                Particoes particaoObj = new Particoes();

                particaoObj.particao = Convert.ToString(particaoInfo.partition);
                particaoObj.id = Convert.ToInt64(particaoInfo.partitionId);
                particaoObj.codigo = Convert.ToString(particaoInfo.code);

                particoesLista.Add(particaoObj);
            }

            return particoesLista;
        }

        public bool atualizarUsuario(Usuario usuario, int empresaSigma, int centralId, int unidade, string tecnico, bool contato)
        {
            try
            {

                // contato selects the API version. For example, contato=false, centralId 15 and
                // usuario.id 7 give the route "v2/accounts/15/userAndContacts/7". contato=true
                // gives the v1 route instead.
                var v = contato ? "1" : "2";

                IRestResponse response = PUTRequest(empresaSigma: empresaSigma, rota: string.Format("v{2}/accounts/{0}/userAndContacts/{1}", centralId, usuario.id, v), body: montarBody(usuario, contato));

                dynamic objRetorno = JsonConvert.DeserializeObject(response.Content);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(SigmaCloud.TraduzirMensagensErros(objRetorno.messageKey.Value));

                EnvioEmailMonitoramento email_sigma = new EnvioEmailMonitoramento(unidade);

                email_sigma.enviaEmailUsuarioSigma(usuario, centralId, empresaSigma, tecnico, EnvioEmailMonitoramento.Operacao.UPDATE);

                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message,
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as atualizarUsuario, but it posts to the collection route and returns the id
        /// that the API assigns.
        /// </summary>
        public string gravarNovoUsuario(SigmaCloudUsuario.Usuario usuario, int empresaSigma, int centralId, int unidade, string tecnico, bool contato)
        {
            try
            {
                var v = contato ? "1" : "2";

                IRestResponse response = POSTRequest(empresaSigma: empresaSigma, rota: string.Format("v{1}/accounts/{0}/userAndContacts", centralId, v), body: montarBody(usuario, contato));

                dynamic objRetorno = JsonConvert.DeserializeObject(response.Content);

                // Creation counts as successful only on 201 Created. A 200 response is treated as
                // a failure.
                if (response.StatusCode != System.Net.HttpStatusCode.Created)
                    throw new Exception("Não foi possível gravar o contato na central" + SigmaCloud.TraduzirMensagensErros(Convert.ToString(objRetorno.messageKey)));

                EnvioEmailMonitoramento email_sigma = new EnvioEmailMonitoramento(unidade);

                email_sigma.enviaEmailUsuarioSigma(usuario, centralId, empresaSigma, tecnico, EnvioEmailMonitoramento.Operacao.CREATE);

                // The new record's id is read from the success body and returned as a string.
                return Convert.ToString(objRetorno.id);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message,
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Field names mirror the ones listaUsuarioCentral reads, so a listed Usuario can be sent
        /// back unchanged.
        /// </summary>
        private dynamic montarBody(Usuario usuario, bool contato = false)
        {
            dynamic body = new System.Dynamic.ExpandoObject();

            body.list = usuario.lista;

            body.questionPassword = usuario.senhaPergunta;
            body.answerPassword = usuario.senhaResposta;
            body.answerCoercion = usuario.senhaCoacao;

            body.observation = usuario.observacao;
            body.name = usuario.nome;
            body.priority = usuario.prioridade;

            // New users have id 0, so their payload omits id entirely.
            if (usuario.id > 0)
                body.id = usuario.id;

            // Null phone numbers are sent as empty strings rather than null.
            body.phone01 = usuario.fone1 ?? "";
            body.phone02 = usuario.fone2 ?? "";
            // function is always included. Without a function it goes out as name null and id 0.
            body.function = new { name = usuario.descFuncao, id = usuario.idFuncao };

            // Contacts are sent without any partitions object. Only users carry partition data.
            if (!contato)
            {
                body.partitions = new
                {
                    allPartitions = usuario.particao.isTodasParticoes,
                    codeAllPartitions = usuario.particao.codigoTodasParticoes ?? "",
                    partitions = new List<object>()
                };

                usuario.particao.particoes.ForEach(particao =>
                {
                    // body.partitions is an anonymous object whose partitions property is the
                    // List<object> created above, so each mapped partition is appended to that
                    // list.
                    body.partitions.partitions.Add(new { partition = particao.particao, partitionId = particao.id, code = particao.codigo });
                });
            }

            return body;
        }
    }
}
