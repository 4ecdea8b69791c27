/*
 * Answers POST /token by building every response itself and passing nothing on. It reads the form,
 * checks grant_type and lets client_id pick the validator. On success it returns a signed bearer
 * token from TokenAcesso that carries a name and one role and expires after TokenAcesso.Validade.
 * Every failure becomes a 400 JSON body built by Erro and Resposta.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Providers
{
    /// <summary>
    /// POST /token (OAuth password grant, form fields grant_type=password, username, password, client_id):
    /// client_id names the role asked for and picks its validator.
    ///   Service -> Usuario.ValidarUsuario(username, password, false)   name: username
    ///   Portal  -> Portal.ValidarClientesPortal(username, password)     name: the customer code (CodCliente)
    ///   Horus   -> Usuario.ValidarUsuarioHorus(username, password)      name: username
    ///   PortalAdmin -> Usuario.ValidarAdmin(username, password, PORTAL_CLIENTE), role Portal, name: username
    /// "Login OK" answers {"access_token","token_type":"bearer","expires_in"}; any other answer of the
    /// validator (or its exception) is a 400 {"error":"invalid_grant","error_description":message}.
    /// </summary>
    public class ProvedorToken : HttpMessageHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A GET, or a POST without a body, is refused before the form is read.
            if (request.Method != HttpMethod.Post || request.Content == null)
                return Erro("invalid_request", "Use POST com os campos grant_type, username, password e client_id.");

            var form = await request.Content.ReadAsFormDataAsync(cancellationToken);
            // A missing username or password becomes an empty string; a missing client_id stays
            // null and falls to the default case below.
            string usuario = form["username"] ?? string.Empty, senha = form["password"] ?? string.Empty, cliente = form["client_id"];

            // grant_type is checked before client_id, and this error carries no error_description.
            if (form["grant_type"] != "password")
                return Erro("unsupported_grant_type", null);

            // By default the token's name is the username and its role is the client_id.
            string validacao, nome = usuario, papel = cliente;
            try
            {
                switch (cliente)
                {
                    case "Service":
                        validacao = Usuario.ValidarUsuario(usuario, senha, false);
                        break;
                    case "Portal":
                        validacao = Portal.ValidarClientesPortal(usuario, senha);
                        // The name is replaced by the customer code only after a successful portal
                        // login; if that lookup throws, the catch below turns it into
                        // invalid_grant.
                        if (validacao == Portal.LOGIN_OK) { nome = CodigoClientePortal(usuario); }
                        break;
                    case "Horus":
                        validacao = Usuario.ValidarUsuarioHorus(usuario, senha);
                        break;
                    case "PortalAdmin":
                        validacao = Usuario.ValidarAdmin(usuario, senha, Unidade.SegmentoUnidade.PORTAL_CLIENTE);
                        // PortalAdmin logins receive the Portal role, not a role of their own.
                        papel = "Portal";
                        break;
                    default:
                        return Erro("invalid_client", "client_id desconhecido: " + cliente);
                }
            }
            catch (Exception ex)
            {
                return Erro("invalid_grant", ex.Message);
            }

            // Any text other than Usuario.LOGIN_OK is passed back as the description, so the
            // validator's own message reaches the client.
            if (validacao != Usuario.LOGIN_OK)
                return Erro("invalid_grant", validacao);

            // Expiry is the current UTC time plus Validade, and expires_in reports the same span
            // in seconds: 24 hours gives 86400.
            string token = TokenAcesso.Gerar(nome, new[] { papel }, DateTime.UtcNow.Add(TokenAcesso.Validade));
            return Resposta(HttpStatusCode.OK, new JObject
            {
                ["access_token"] = token,
                ["token_type"] = "bearer",
                ["expires_in"] = (long)TokenAcesso.Validade.TotalSeconds
            });
        }

        /// <summary>The customer that ValidarClientesPortal accepted (the same WHERE as its query): its code is the token's name.</summary>
        private static string CodigoClientePortal(string usuario)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                // The username is compared with Email when it contains @, otherwise with
                // CodCliente, and in both cases also with CGCCPF stripped of '.', '-' and '/';
                // with several matches ExecuteScalar returns the code of the first row.
                string sql = $@"SELECT c.CodCliente FROM Clientes c
                            WHERE {(usuario.Contains("@") ? "c.Email" : "c.CodCliente")} = @codigoCliente
                               OR REPLACE(REPLACE(REPLACE(c.CGCCPF, '.', ''), '-', ''), '/', '') = @codigoCliente";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@codigoCliente", usuario);
                    return Convert.ToInt64(cmd.ExecuteScalar()).ToString();
                }
            }
        }

        private static HttpResponseMessage Erro(string erro, string descricao)
        {
            JObject corpo = new JObject { ["error"] = erro };
            if (descricao != null) { corpo["error_description"] = descricao; }
            return Resposta(HttpStatusCode.BadRequest, corpo);
        }

        private static HttpResponseMessage Resposta(HttpStatusCode status, JObject corpo)
        {
            return new HttpResponseMessage(status)
            {
                Content = new StringContent(corpo.ToString(Newtonsoft.Json.Formatting.None), System.Text.Encoding.UTF8, "application/json")
            };
        }
    }
}
