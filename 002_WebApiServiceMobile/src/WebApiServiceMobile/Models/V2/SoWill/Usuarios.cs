/*
 * Reads and writes user records on a remote SoWill server over HTTP POST with RestSharp. The class
 * is also the JSON shape of a user: JsonProperty maps the server's snake_case fields onto these
 * properties. Listing posts the token and client id to return_users.php, parses the reply with
 * FromJson and converts each entry into a UsuarioModel. Saving posts a whole user to
 * update_user.php, and inactivating is a save with situacao set to "I". Both requests first get
 * the server address and token from RetornaDadosCliente, and any failure is logged and then thrown
 * again.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using static WebApiServiceMobile.Models.V2.SoWill.SoWill;

namespace WebApiServiceMobile.Models.V2.SoWill
{
    public class Usuarios
    {
        /// <summary>
        /// token and id have no JsonProperty attribute; CadastrarUsuario fills them with the
        /// client's token and IdCliente just before the user is serialized and sent.
        /// </summary>
        public string token { get; set; }
        public string id { get; set; }

        [JsonProperty("registro")]
        public string registro { get; set; }

        [JsonProperty("nome")]
        public string nome { get; set; }

        [JsonProperty("situacao")]
        public string situacao { get; set; }

        [JsonProperty("usuario_alarme")]
        public string usuarioAlarme { get; set; }

        [JsonProperty("telefone_1")]
        public string telefone1 { get; set; }

        [JsonProperty("telefone_2")]
        public string telefone2 { get; set; }

        [JsonProperty("telefone_3")]
        public string telefone3 { get; set; }

        [JsonProperty("senha")]
        public string senha { get; set; }

        [JsonProperty("contra_senha")]
        public string contraSenha { get; set; }

        [JsonProperty("email")]
        public string email { get; set; }

        [JsonProperty("cargo_parentesco")]
        public string cargoParentesco { get; set; }

        [JsonProperty("observacoes")]
        public object observacoes { get; set; }

        [JsonProperty("prioridade_contato")]
        public long? prioridadeContato { get; set; }

        [JsonProperty("nro_user_sistema")]
        public long? nroUserSistema { get; set; }

        [JsonProperty("auxiliar")]
        public string auxiliar { get; set; }

        /// <summary>
        /// dataHoraCadastro is a nullable DateTime, while dataHoraModificacao below is a plain
        /// string that CadastrarUsuario formats itself.
        /// </summary>
        [JsonProperty("datahora_cadastro")]
        public DateTime? dataHoraCadastro { get; set; }

        [JsonProperty("datahora_modificacao")]
        public string dataHoraModificacao { get; set; }

        [JsonProperty("rg")]
        public object rg { get; set; }

        [JsonProperty("contato")]
        public string contato { get; set; }

        /// <summary>
        /// Holds a user model together with the identifier that selects which client's SoWill
        /// server and token to use.
        /// </summary>
        public struct SoWillParam
        {
            public UsuarioModel usuario;
            public IdentificadorSoWill identificadorSoWill;
        }
        //Faz a requisição no SoWill
        public static List<UsuarioModel> ListarUsuarios(IdentificadorSoWill identificadorSoWill)
        {
            // Any exception inside the try, from the HTTP call, parsing or conversion, reaches the
            // catch, which logs it and throws it again.
            try
            {
                //Pega a URL, Token e o ID do cliente a partir do retorno da funcão RetornaDadosCliente
                DadosClienteSoWill dadosCliente = RetornaDadosCliente(identificadorSoWill.CodInternoChave, 0, 0);

                //Define o protocolo de segurança aceito (Tls12)
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                //Utilizado a biblioteca RestSharp para consumir a API

                // Define URL
                var client = new RestClient($"{dadosCliente.servidor}{URL_ACTION}return_users.php");
                //HTTP POST
                var request = new RestRequest(Method.POST);
                // Define cabeçalho   
                request.AddHeader("Content-Type", "application/json");
                //Body da requisição a ser enviada, enviando token e ID do cliente
                request.AddJsonBody(new { token = dadosCliente.token, cliente = identificadorSoWill.IdCliente });
                // Executa a ação da request
                IRestResponse response = client.Execute(request);
                // Deserializa a string do corpo da requisição (response.Content)
                dynamic responseObj = JsonConvert.DeserializeObject<dynamic>(response.Content);

                // Throws only when both hold: the status is not 200 and resposta equals "nao
                // encontrado", ignoring case. The server's mensagem text becomes the exception
                // message.
                if (response.StatusCode != HttpStatusCode.OK && responseObj?.resposta.ToString().Equals("nao encontrado", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(responseObj.mensagem.ToString());
                }

                // The raw body is parsed a second time, now as a typed list using the shared
                // converter settings.
                List<Usuarios> usuariosSoWillDtos = FromJson(response.Content);
                List<UsuarioModel> usuariosModel = new List<UsuarioModel>();

                // Keeps the server's order, one UsuarioModel for each user returned.
                usuariosSoWillDtos.ForEach(u =>
                {
                    usuariosModel.Add(new UsuarioModel().ConvertPropertiesToModel(u));
                });
                return usuariosModel;
            }
            catch (Exception ex)
            {
                // Logs the name of the current method and its declaring type through reflection.
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// The caller's object is changed in place, so situacao stays "I" on that instance after
        /// the call.
        /// </summary>
        internal static string InativarUsuario(Usuarios usuario, IdentificadorSoWill identificadorSoWill)
        {
            usuario.situacao = "I";
            return CadastrarUsuario(usuario, identificadorSoWill);
        }

        internal static string CadastrarUsuario(Usuarios usuario, IdentificadorSoWill identificadorSoWill)
        {
            try
            {
                DadosClienteSoWill dadosCliente = RetornaDadosCliente(identificadorSoWill.CodInternoChave, 0, 0);
                // These values overwrite whatever the caller put in id and token.
                usuario.id = identificadorSoWill.IdCliente;
                usuario.token = dadosCliente.token;
                // The invariant culture gives a fixed US-style month/day/year text, whatever the
                // server's locale.
                usuario.dataHoraModificacao = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                // An empty registro marks a new user, so only then is the creation time set.
                // Existing users keep the dataHoraCadastro they already have.
                if (string.IsNullOrEmpty(usuario.registro))
                {
                    usuario.dataHoraCadastro = DateTime.Now;
                }
                // This sets the protocol for the whole process, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var client = new RestClient($"{dadosCliente.servidor}{URL_ACTION}update_user.php");
                // HTTP POST
                var request = new RestRequest(Method.POST);
                // Define cabeçalho   
                request.AddHeader("Content-Type", "application/json");
                // Body da requisição a ser enviada, passando as informações do usuário
                request.AddJsonBody(SerializeUsuario.ToJson(usuario));
                // Executa a ação da request
                IRestResponse response = client.Execute(request);
                // Deserializa a string do corpo da requisição (response.Content)
                dynamic responseObj = JsonConvert.DeserializeObject<dynamic>(response.Content);

                // A 201 reply returns resposta right away and skips the "nao encontrado" check.
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    return responseObj?.resposta.ToString();
                }
                // resposta is passed through Funcoes.removeAcentos before the comparison. A
                // non-200 reply whose resposta does not match falls through and returns resposta
                // like a normal reply.
                if (response.StatusCode != HttpStatusCode.OK && Funcoes.removeAcentos(responseObj?.resposta.ToString()).Equals("nao encontrado", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(responseObj.mensagem.ToString());
                }

                return responseObj?.resposta.ToString();

            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
        /// <summary>
        /// ConverterUsuario.SettingsDeserialize controls how values such as dates are read. A body
        /// of literal null gives a null list.
        /// </summary>
        public static List<Usuarios> FromJson(string json) => JsonConvert.DeserializeObject<List<Usuarios>>(json, ConverterUsuario.SettingsDeserialize);
    }
}
