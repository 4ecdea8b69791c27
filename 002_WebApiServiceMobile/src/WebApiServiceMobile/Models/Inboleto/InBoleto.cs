/*
 * Issues a PJBank boleto for a receivable and later reads back its PIX code. PreencheObjeto copies
 * payer and title from a Boleto and looks up the bank credential and key. Pagar then posts the
 * title and maps the JSON reply into an InBoletoResult, and AtualizaDadosInBoleto stores that
 * result on the ContasReceber row. GetPix later queries one issued transaction by its id_unico.
 * Each call to PJBank sets TLS 1.2 first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace WebApiServiceMobile.Models.Inboleto
{
    /// <summary>
    /// Boleto e PIX da cobrança Inside (bancos 900/950) na PJBank: emissão do boleto da duplicata,
    /// gravação do retorno na conta a receber e o "copia e cola" do PIX de um boleto já emitido.
    /// Credencial e chave vêm do BancosEmpresa da forma de pagamento da duplicata.
    /// </summary>
    public class InBoleto
    {
        private const string URL_PJBANK = "https://api.pjbank.com.br";

        /// <summary>
        /// Outcome of Pagar: success and the PJBank message, plus the identifiers that
        /// AtualizaDadosInBoleto writes to the receivable. nossoNumero is 0 when the reply carries
        /// none.
        /// </summary>
        public class InBoletoResult
        {
            public bool success;
            public string message;
            public string linkBoleto;
            public long nossoNumero;
            public string idUnico;
            public string linhaDigitavel;
        }

        /// <summary>
        /// Dados da emissão: o título (valor, vencimento, juros e multa em %) e o pagador.
        /// </summary>
        public class InBoletoItem
        {
            /// <summary>
            /// credencial goes into the request path and chave into the X-CHAVE header; both stay
            /// null when PreencheObjeto finds no BancosEmpresa row.
            /// </summary>
            public string credencial;
            public string chave;
            public DateTime vencimento;
            public decimal valor;
            public decimal juros;
            public decimal multa;
            public string nomeCliente;
            public string cpfCliente;
            public string endereco;
            public string numero;
            public string complemento;
            public string bairro;
            public string cidade;
            public string estado;
            public string cep;
            public string texto;
        }

        /// <summary>
        /// Copies title and payer from the Boleto, passing CPF/CNPJ and CEP through
        /// Funcoes.limpaLetras (a null becomes "" first). It then fetches the credential of the
        /// bank account tied to the receivable's payment method and company.
        /// </summary>
        public static InBoletoItem PreencheObjeto(int codCliente, Boleto boleto)
        {
            InBoletoItem item = new InBoletoItem
            {
                vencimento = boleto.bolDataVencimento,
                valor = boleto.bolValor,
                juros = boleto.bolJuros,
                multa = boleto.bolMulta,
                nomeCliente = boleto.sacNome,
                cpfCliente = Funcoes.limpaLetras(boleto.sacCPFCNPJ ?? ""),
                endereco = boleto.sacEndereco,
                numero = boleto.sacNumEndereco,
                complemento = boleto.complementoEndCobranca,
                bairro = boleto.sacBairro,
                cidade = boleto.sacCidade,
                estado = boleto.sacEstado,
                cep = Funcoes.limpaLetras(boleto.sacCEP ?? ""),
                texto = boleto.bolMsgLivre
            };

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(@"SELECT be.Credencial, be.Chave
                                                        FROM ContasReceber c
                                                        INNER JOIN BancosEmpresa be ON (be.FormaPagamento = c.FormaPagamento AND be.Empresa = c.Empresa)
                                                        WHERE c.CodInterno = @CodInterno AND c.Cliente = @CodCliente", conn))
                {
                    // bolNumeroDocumento must hold the receivable's numeric CodInterno, or
                    // Convert.ToInt32 throws. The client filter means a receivable of another
                    // client does not match.
                    cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = Convert.ToInt32(boleto.bolNumeroDocumento);
                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = codCliente;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // With no matching row, credencial and chave stay null, and Pagar still
                        // builds its request from them.
                        if (dr.Read())
                        {
                            item.credencial = Convert.ToString(Funcoes.DbNull(dr, "Credencial"));
                            item.chave = Convert.ToString(Funcoes.DbNull(dr, "Chave"));
                        }
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Emite o boleto na PJBank (pedido = código da duplicata).
        /// </summary>
        public static InBoletoResult Pagar(InBoletoItem item, int codDuplicata)
        {
            // ServicePointManager is process-wide, so this setting holds for every later HTTP call
            // in the application, not only this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            RestClient client = new RestClient($"{URL_PJBANK}/recebimentos/{item.credencial}/transacoes");
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("X-CHAVE", item.chave ?? "");
            // The due date is sent month first, e.g. 5 March becomes 03/05/ followed by the year.
            // The duplicate's code goes as pedido_numero, which ties the PJBank transaction back
            // to the receivable.
            request.AddJsonBody(new
            {
                vencimento = item.vencimento.ToString("MM/dd/yyyy"),
                valor = item.valor,
                juros = item.juros,
                multa = item.multa,
                nome_cliente = item.nomeCliente,
                cpf_cliente = item.cpfCliente,
                endereco_cliente = item.endereco,
                numero_cliente = item.numero,
                complemento_cliente = item.complemento,
                bairro_cliente = item.bairro,
                cidade_cliente = item.cidade,
                estado_cliente = item.estado,
                cep_cliente = item.cep,
                texto = item.texto,
                pedido_numero = codDuplicata.ToString()
            });

            IRestResponse response = client.Execute(request);
            InBoletoResult result = new InBoletoResult();

            try
            {
                JObject retorno = JObject.Parse(response.Content);
                // A status in the body wins over the HTTP status. A body with status 201 gives
                // success; a body with no status falls back to the HTTP code, so a plain HTTP 200
                // also counts as success.
                int status = retorno.Value<int?>("status") ?? (int)response.StatusCode;

                result.success = status == 200 || status == 201;
                result.message = retorno.Value<string>("msg");
                result.linkBoleto = retorno.Value<string>("linkBoleto");
                result.nossoNumero = retorno.Value<long?>("nossonumero") ?? 0;
                result.idUnico = retorno.Value<string>("id_unico");
                result.linhaDigitavel = retorno.Value<string>("linhaDigitavel");
            }
            catch (JsonException)
            {
                // A reply that is not JSON (an HTML error page, for example) lands here. The
                // message then comes from RestSharp's transport error or, when there is none, from
                // the HTTP status text.
                result.success = false;
                result.message = response.ErrorMessage ?? response.StatusDescription;
            }

            // Every call is recorded with the key masked. The error column stays empty on success,
            // and the raw response body is kept either way.
            Funcoes.gravaEventoAPI("Portal", "PJBank", "POST", client.BaseUrl.ToString(), JsonConvert.SerializeObject(request.Body?.Value), "X-CHAVE: ***",
                result.success ? "" : result.message, ((int)response.StatusCode).ToString(), response.Content);

            return result;
        }

        /// <summary>
        /// Grava na duplicata o boleto emitido: link, nosso número, id único, linha digitável e juros.
        /// </summary>
        public static void AtualizaDadosInBoleto(InBoletoResult result, int codDuplicata, DateTime vencimento, decimal jurosBoleto)
        {
            // Writes whatever the result holds, by CodInterno: null strings become "", and a
            // missing nosso número is stored as the text "0".
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(@"UPDATE ContasReceber
                                                        SET LinkBoleto = @LinkBoleto, NossoNumero = @NossoNumero, IDUnicoPJ = @IdUnico,
                                                            BoletoLinhaDigitavel = @LinhaDigitavel, JurosBoleto = @JurosBoleto
                                                        WHERE CodInterno = @CodInterno", conn))
                {
                    cmd.Parameters.Add("@LinkBoleto", SqlDbType.NVarChar).Value = result.linkBoleto ?? "";
                    cmd.Parameters.Add("@NossoNumero", SqlDbType.NVarChar).Value = result.nossoNumero.ToString();
                    cmd.Parameters.Add("@IdUnico", SqlDbType.NVarChar).Value = result.idUnico ?? "";
                    cmd.Parameters.Add("@LinhaDigitavel", SqlDbType.NVarChar).Value = result.linhaDigitavel ?? "";
                    cmd.Parameters.Add("@JurosBoleto", SqlDbType.Money).Value = jurosBoleto;
                    cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = codDuplicata;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// O PIX "copia e cola" do boleto já emitido; vazio se a PJBank não o devolver.
        /// </summary>
        public static string GetPix(string idUnico, string credencial, string chave)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                RestClient client = new RestClient($"{URL_PJBANK}/recebimentos/{credencial}/transacoes/{idUnico}");
                RestRequest request = new RestRequest(Method.GET);
                request.AddHeader("X-CHAVE", chave ?? "");

                IRestResponse response = client.Execute(request);
                // Any reply other than 200 yields an empty string rather than an error, so callers
                // see the same result for a missing PIX and a failed request.
                if (response.StatusCode != HttpStatusCode.OK)
                    return string.Empty;

                JToken retorno = JToken.Parse(response.Content);
                // The transaction may come back as one object or as an array. From an array only
                // the first element is read, and an empty array gives null, which the next line
                // turns into an empty string.
                if (retorno is JArray lista)
                    retorno = lista.First;

                return retorno?.Value<string>("pix") ?? string.Empty;
            }
            catch (Exception ex)
            {
                // Network, parsing and other errors are logged and also reduced to an empty
                // string.
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return string.Empty;
            }
        }
    }
}
