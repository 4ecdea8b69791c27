/*
 * Re-registers a payment slip with the Mittu collection API when its value or due date changes,
 * and applies the change to the local receivables tables. AtualizaBoletoMittu drives the flow.
 * getMittu loads the account settings from BancosEmpresa into a Mittu instance, and the
 * thread-static URL is built from the stored address. getTokenMittu then obtains a bearer token,
 * after which the current title goes to atualizarTitulo and the new one to registrarTitulo. Each
 * bank call records its request and answer through Funcoes.gravaEventoAPI and throws on a non-OK
 * status, so a failure stops the chain before the next step. Only after both calls succeed does
 * AtualizaDadosBoleto archive the old receivable row and write the new number, due date and
 * interest.
 */
using System;
using WebApiServiceMobile.Models.V2;
using WebApiServiceMobile.Services;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Net;



namespace WebApiServiceMobile.Models.Bancos
{
    /// <summary>
    /// One instance holds the settings of a single company bank account, loaded by getMittu. Its
    /// instance methods retornaBody and getTokenMittu read those fields, so getMittu must run first
    /// on the same instance.
    /// </summary>
    public class Mittu
    {
        /// <summary>
        /// Base address of the bank API as stored; AtualizaBoletoMittu adds a slash if one is
        /// missing and then appends "aptcob/".
        /// </summary>
        public string endereco;
        public string user;
        public string pass;
        public string id;
        public string secret;
        /// <summary>
        /// Mora and multa are percentages sent through formataJurosMittu as the 8-digit interest
        /// and fine fields of the registration body.
        /// </summary>
        public decimal mora;
        public decimal multa;
        public decimal tarifa;
        public int contrato;
        public int idProduto;
        public int agencia;
        /// <summary>
        /// Agency and account are zero-padded to 4 and 6 digits and joined into nuNegociacao.
        /// </summary>
        public int conta;
        public int codProduto;
        public int codEspecie;
        /// <summary>
        /// When false, retornaBody sends both protest fields as empty strings and ignores the
        /// protesto text.
        /// </summary>
        public bool protestoAuto;
        public string protesto;
        public decimal percentualDesconto;
        private static string URL_HOMOLOGACAO = "http://cobranca.example:8080/aptcob/";
        /// <summary>
        /// Thread-static, so every thread has its own copy. AtualizaBoletoMittu sets it on the
        /// calling thread before getTokenMittu reads it, and that order must be kept.
        /// </summary>
        [ThreadStatic]
        private static string URL = "";

        internal static void AtualizaBoletoMittu(Boleto boleto)
        {
            // A fresh instance is made for each call, so settings never carry over between
            // integrations.
            var dadosMittu = new Mittu();
            dadosMittu.getMittu(boleto.codIntegracao);
            // Ensures exactly one slash before "aptcob/". For example, "base" and "base/" both
            // become "base/aptcob/".
            URL = dadosMittu.endereco + (!dadosMittu.endereco.EndsWith("/") ? "/" : string.Empty) + "aptcob/";
            // Must follow the URL assignment, because getTokenMittu builds its address from the
            // static URL rather than from this instance.
            string getToken = dadosMittu.getTokenMittu();

            // The body is built before any bank call, from the instance fields that getMittu
            // filled.
            string resultado = dadosMittu.retornaBody(boleto);

            // Both bank calls reuse this copy of the address, each appending its own operation
            // name.
            string URL_BASE = "";
            URL_BASE = URL;

            //Baixa boleto da mittu.
            baixaBoletoMittu(boleto, URL_BASE, getToken, dadosMittu.codProduto);

            // Registration runs only after baixaBoletoMittu returns. That method throws if the
            // bank rejects the cancellation; the receivable in the database is archived and
            // updated only after the bank has accepted this registration too.
            var client = new RestClient(URL_BASE + "registrarTitulo");
            // The body is sent with the JSON content headers and the token from gerarToken.
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", string.Format("Bearer {0}", getToken));
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            request.AddJsonBody(resultado);
            var response = client.Execute(request);
            Console.WriteLine(response.Content);
            string erro = "";

            // Starts as an empty object so the logging below still has something to print when the
            // reply cannot be parsed.
            dynamic json = new System.Dynamic.ExpandoObject();
            try
            {
                // A parse failure is only logged. Whether the call failed is decided by the HTTP
                // status below, not by the parse.
                json = JsonConvert.DeserializeObject<dynamic>(response?.Content);
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                                      ex.Message,
                                                                      System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            }

            // An error text is recorded only for a non-OK status, so an OK reply with an
            // unreadable body still continues to the database update.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                System.Diagnostics.Trace.WriteLine($"{DateTime.Now} - {(json as JObject)?["cdErro"]}: {(json as JObject)?["msgErro"]}");
                // Keeps the parsed JSON text when the body was valid JSON, otherwise the raw
                // content. This text is what is logged and appended to the exception.
                erro = json is JToken ? json.ToString() : response.Content;
            }

            // The event is written before the throw below, so rejected registrations are recorded
            // as well as accepted ones.
            Funcoes.gravaEventoAPI("PORTAL", "Mittubank", "POST", client.BaseUrl.ToString(), resultado, getToken, erro, response.StatusCode.ToString(), json.ToString());

            if (!string.IsNullOrEmpty(erro))
                throw new Exception("Não foi Possível Atualizar o Boleto no Banco Mittu " + erro);

            // The local records change only after the bank has answered OK to the registration.
            AtualizaDadosBoleto(boleto);

            // Reads nuTituloGerado dynamically from the reply; when the body was not parsed, json
            // is the empty ExpandoObject.
            System.Diagnostics.Trace.WriteLine($"{DateTime.Now} - {json.nuTituloGerado}");

        }

        /// <summary>
        /// Cancels the current title at the bank; AtualizaBoletoMittu moves the local receivable
        /// to the new number and due date once the new title is registered. Any failure throws,
        /// so the method returns only true.
        /// </summary>
        private static bool baixaBoletoMittu(Boleto boleto, string url, string token, int codProduto)
        {
            // The cancellation body carries only the issuer document, access type and the current
            // nosso número.
            string resultado = retornaBodyAtualiza(boleto, codProduto);
            var client = new RestClient(url + "atualizarTitulo");
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", string.Format("Bearer {0}", token));
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            request.AddJsonBody(resultado);
            // Executed synchronously, so the registration in AtualizaBoletoMittu cannot start
            // before this answer is handled.
            var response = client.Execute(request);
            Console.WriteLine(response.Content);
            string erro = "";

            // Defaults to an empty string, unlike the ExpandoObject in AtualizaBoletoMittu, so an
            // unparsed reply logs as "".
            dynamic json = "";
            try
            {
                json = JsonConvert.DeserializeObject<dynamic>(response?.Content);
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name,
                                              ex.Message,
                                              System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }

            // As in the registration call, only the status code decides failure; the cdErro and
            // msgErro fields are only traced.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                System.Diagnostics.Trace.WriteLine($"{(json as JObject)?["cdErro"]} - {(json as JObject)?["msgErro"]}");
                erro = json is JToken ? json.ToString() : response.Content;
            }

            // Logged before the possible throw, so a rejected cancellation still leaves an event
            // row.
            Funcoes.gravaEventoAPI("PORTAL", "Mittubank", "POST", client.BaseUrl.ToString(), resultado, token, erro, response.StatusCode.ToString(), json.ToString());

            if (!string.IsNullOrEmpty(erro))
                throw new Exception("Não foi Possível Atualizar o Boleto no Banco Mittu " + erro);

            // Reached only when erro is empty, that is, when the status was OK.
            return true;
        }

        /// <summary>
        /// Builds the body for atualizarTitulo. The document number is split by position after its
        /// punctuation is removed and it is padded to 15 digits: characters 1 to 8, then 9 to 12, then
        /// everything from 13 on, so CNPJ 11.222.333/0001-81 gives "11222333", "0001" and "81".
        /// </summary>
        private static string retornaBodyAtualiza(Boleto boleto, int codProduto)
        {
            // Padding to 15 makes the three substrings valid for both CNPJ and CPF. A CPF such as
            // 123.456.789-09 becomes "000012345678909", which gives "00012345", "6789" and "09".
            string cnpjCpf = Funcoes.RemoveCaracteresCPFCNPJ(boleto.cedCPFCNPJ).PadLeft(15, '0');

            var resultado = new
            {
                nuCPFCNPJ = cnpjCpf.Substring(1, 8),
                filialCPFCNPJ = cnpjCpf.Substring(9, 4),
                ctrlCPFCNPJ = cnpjCpf.Substring(13),
                cdTipoAcesso = codProduto,
                nuCliente = 2,
                nuTitulo = boleto.bolNossoNumero
            };

            // Serialized to a string here; the caller passes that string to AddJsonBody.
            return JsonConvert.SerializeObject(resultado);
        }

        /// <summary>
        /// Builds the registration body from the slip and from the instance fields filled by
        /// getMittu. nuNegociacao pads the agency to 4 digits and the account to 6, so agency 12
        /// and account 345 give "0012000345". Dates are sent as dd.MM.yyyy. controleParticipante is
        /// company (4), customer code (6) and slip number (6), so "1", 25 and "7" give
        /// "0001000025000007". The payer's CEP is cut, in digits, as characters 0 to 4 and 5 onward, so
        /// "12345-678" and "12345678" both yield "12345" and "678". The payer is flagged 2 (CNPJ) when
        /// the document has more than 11 digits and 1 (CPF) otherwise, whatever its punctuation.
        /// </summary>
        private string retornaBody(Boleto boleto)
        {
            // The issuer document is split the same way as in retornaBodyAtualiza, so both calls
            // identify the same issuer.
            string cnpjCpf = Funcoes.RemoveCaracteresCPFCNPJ(boleto.cedCPFCNPJ).PadLeft(15, '0');

            // The literal codes in this initializer are sent as they stand; only the fields read
            // from the slip or from getMittu vary between calls.
            MittuDados dados = new MittuDados
            {
                nuCPFCNPJ = cnpjCpf.Substring(1, 8),
                filialCPFCNPJ = cnpjCpf.Substring(9, 4),
                ctrlCPFCNPJ = cnpjCpf.Substring(13),
                cdTipoAcesso = 2,
                cdTipoContrato = 48,
                nuSequenciaContrato = contrato,
                idProduto = idProduto,
                nuNegociacao = agencia.ToString().PadLeft(4, '0') + conta.ToString().PadLeft(6, '0'),
                cdBanco = 237,
                tpRegistro = 1,
                cdProduto = codProduto,
                nuTitulo = boleto.bolNossoNumero,
                nuCliente = boleto.bolNumeroDocumento,
                dtEmissaoTitulo = boleto.bolDataEmissao.ToString("dd.MM.yyyy"),
                dtVencimentoTitulo = boleto.bolDataVencimento.ToString("dd.MM.yyyy"),
                tpVencimento = 0,
                vlNominalTitulo = formataMonetarioMittu(boleto.bolValor),
                cdEspecieTitulo = codEspecie,
                tpProtestoAutomaticoNegativacao = protestoAuto ? "02 dias úteis para protesto" : string.Empty,
                prazoProtestoAutomaticoNegativacao = protestoAuto ? protesto : string.Empty,
                controleParticipante = boleto.bolCodigoEmpresa.PadLeft(4, '0') + boleto.sacCodigo.ToString().PadLeft(6, '0') + boleto.bolNumero.PadLeft(6, '0'),
                cdPagamentoParcial = "N",
                percentualJuros = formataJurosMittu(mora),
                vlJuros = boleto.bolJuros,
                qtdeDiasJuros = 1,
                percentualMulta = formataJurosMittu(multa),
                vlMulta = boleto.bolMulta,
                qtdeDiasMulta = 1,
                nomePagador = boleto.sacNome,
                logradouroPagador = boleto.sacEndereco.Split(',')[0],
                nuLogradouroPagador = boleto.sacNumEndereco,
                complementoLogradouroPagador = boleto.complementoEndCobranca,
                cepPagador = Funcoes.limpaLetras(boleto.sacCEP).Substring(0, 5),
                complementoCepPagador = Funcoes.limpaLetras(boleto.sacCEP).Substring(5),
                bairroPagador = boleto.sacBairro,
                municipioPagador = boleto.sacCidade,
                ufPagador = boleto.sacEstado,
                cdIndCpfcnpjPagador = Funcoes.RemoveCaracteresCPFCNPJ(boleto.sacCPFCNPJ).Length > 11 ? 2 : 1,
                nuCpfcnpjPagador = boleto.sacCPFCNPJ,
                endBravezaicoPagador = boleto.email,
            };

            // The slip and the stored discount percentage are handed over before serialization, so
            // anything set on dados here appears in the JSON.
            dados.retornaDescontos(boleto, percentualDesconto);

            string result = JsonConvert.SerializeObject(dados);

            return result;
        }

        /// <summary>
        /// Writes the value with five decimals and splits the text on a comma, which depends on a
        /// culture that uses it as the decimal separator. The integer part is padded to 3 digits
        /// and the fraction to 5, making 8 digits. For example, 2,5 becomes "002" + "50000" =
        /// "00250000", and 0 (a client without a discount percentage) "00000000".
        /// </summary>
        public static string formataJurosMittu(decimal mora)
        {
            // F5 always yields five fraction digits, so the PadRight is a guard. PadLeft never
            // truncates, so 1000 gives "100000000", which is 9 digits.
            string[] jurosSplit = mora.ToString("F5").Split(',');
            //valor contém 3 dígitos, preenchidos com zeros à esquerda, a parte inteira e 5 casas decimais, preenchidos com zeros à direita, totalizando 8 dígitos.
            return jurosSplit[0].PadLeft(3, '0') + jurosSplit[1].PadRight(5, '0');
        }
        /// <summary>
        /// Writes the value with two decimals and removes both separators, giving the amount in
        /// cents. For example, 1234,5 (or 1234,5000 as a money column gives it) becomes "123450".
        /// </summary>
        private static string formataMonetarioMittu(decimal bolValor)
        {
            // F2 rounds to cents and never adds group separators, so only the decimal separator is
            // removed, whichever character the culture uses.
            return bolValor.ToString("F2").Replace(".", string.Empty).Replace(",", string.Empty);
        }

        private string getTokenMittu()
        {
            //Autentica no banco
            var client = new RestClient(URL + "gerarToken");
            var request = new RestRequest(Method.POST);
            // Basic credentials are built as Base64(Base64(id) + ":" + Base64(secret)); each part
            // is encoded on its own before the pair is encoded again.
            request.AddHeader("Authorization", "basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(this.id)) + ":" + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(this.secret)))));
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            // Uses the password grant, sending the stored user and password as form fields next to
            // the basic header.
            request.AddParameter("grant_type", "password");
            request.AddParameter("username", this.user);
            request.AddParameter("password", this.pass);
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response?.StatusCode);
            // This parse is not guarded, so a body that is not JSON throws here, before the status
            // check.
            dynamic json = JsonConvert.DeserializeObject<dynamic>(response?.Content);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // The error detail comes from the reply's "result" field and is null when the body
                // has none.
                string erro = json?.result;
                throw new Exception("Não foi Possível autenticar no Mittu " + erro);
            }
            // The token is read dynamically; null is returned only when the reply itself parsed to
            // null.
            return json?.access_token;
        }

        internal void getMittu(int codIntegracao)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmSQL = new SqlCommand("", con))
                    {
                        // Reads one row per integration code; only the first row read is used.
                        cmSQL.CommandText = @"SELECT 
                                                MittuEndereço,
                                                MittuUser,
                                                MittuPass,
                                                MittuID,
                                                MittuSecret,
                                                Mora,
                                                Multa,
                                                Tarifa,
                                                MittuContrato,
                                                MittuIDProduto,
                                                Agência,
                                                Conta,
                                                MittuCDProduto,
                                                MittuCDEspecie,
                                                ProtestoAuto,
                                                Protesto,
                                                PercentualDesconto,
                                                MittuEndereço
                                            FROM BancosEmpresa
                                            WHERE CodInterno=@CodIntegracao";

                        cmSQL.Parameters.AddWithValue("@CodIntegracao", codIntegracao);

                        using (SqlDataReader dr2 = cmSQL.ExecuteReader())
                        {
                            // When no row matches, every field keeps its default, and the empty
                            // endereco check below rejects the configuration.
                            if (dr2.Read())
                            {
                                endereco = Convert.ToString(Funcoes.DbNull(dr2, "MittuEndereço"));
                                user = Convert.ToString(Funcoes.DbNull(dr2, "MittuUser"));
                                pass = Convert.ToString(Funcoes.DbNull(dr2, "MittuPass"));
                                id = Convert.ToString(Funcoes.DbNull(dr2, "MittuID"));
                                secret = Convert.ToString(Funcoes.DbNull(dr2, "MittuSecret"));
                                mora = Convert.ToDecimal(Funcoes.DbNull(dr2, "Mora"));
                                multa = Convert.ToDecimal(Funcoes.DbNull(dr2, "Multa"));
                                tarifa = Convert.ToDecimal(Funcoes.DbNull(dr2, "Tarifa"));
                                contrato = Convert.ToInt32(Funcoes.DbNull(dr2, "MittuContrato"));
                                idProduto = Convert.ToInt32(Funcoes.DbNull(dr2, "MittuIDProduto"));
                                agencia = Convert.ToInt32(Funcoes.DbNull(dr2, "Agência"));
                                conta = Convert.ToInt32(Funcoes.DbNull(dr2, "Conta"));
                                codProduto = Convert.ToInt32(Funcoes.DbNull(dr2, "MittuCDProduto"));
                                codEspecie = Convert.ToInt32(Funcoes.DbNull(dr2, "MittuCDEspecie"));
                                protestoAuto = Convert.ToBoolean(Funcoes.DbNull(dr2, "ProtestoAuto"));
                                protesto = Convert.ToString(Funcoes.DbNull(dr2, "Protesto"));
                                percentualDesconto = Convert.ToDecimal(Funcoes.DbNull(dr2, "PercentualDesconto"));
                            }
                        }                        
                    }

                    // Runs inside the try block, so this exception is also logged and rethrown
                    // with " - " and its Source appended.
                    if (string.IsNullOrEmpty(endereco))
                    {
                        throw new Exception("Configuração Mittu inválida");
                    }
                }
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                                      ex.Message,
                                                                      System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Rethrows as a plain Exception with message and Source, so callers see neither
                // the original exception type nor its stack.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Archives the current receivable in ContasReceberEliminadas, then rewrites it in place
        /// with the new nosso número, due date and accumulated interest. The two statements run on
        /// one command.
        /// </summary>
        private static bool AtualizaDadosBoleto(Boleto boleto)
        {
            dynamic dados;
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmSQL = new SqlCommand("", con))
                    {
                        cmSQL.CommandText = @"SELECT Planílha, Número, Letra, DataEmissão, Vencimento, Cliente,
                                  C.Nome, CR.Empresa, ValorDuplicata, CR.NossoNumero, EventosDuplicata, CR.CodInterno, CR.CentroResultados ,Remessa, 
                                  CR.FormaPagamento,LinkBoleto
                                  FROM ContasReceber CR
                                  INNER JOIN Clientes C ON C.CodCliente = CR.Cliente
                                  WHERE CodInterno = @codigoDuplicata";

                        // A dynamic bag keeps the read values between the SELECT and the INSERT.
                        // When no row matches, it stays empty and the first parameter assignment
                        // throws a binder exception, which the catch rethrows.
                        dados = new System.Dynamic.ExpandoObject();

                        // The slip's document number must be numeric, because it is converted to
                        // the integer CodInterno; other text makes Convert.ToInt32 throw.
                        cmSQL.Parameters.Add("@codigoDuplicata", SqlDbType.Int).Value = Convert.ToInt32(boleto.bolNumeroDocumento);
                        using (SqlDataReader dr2 = cmSQL.ExecuteReader())
                        {
                            if (dr2.Read())
                            {
                                dados.planilha = Convert.ToInt32(Funcoes.DbNull(dr2, "Planílha"));
                                dados.cliente = Convert.ToInt32(Funcoes.DbNull(dr2, "Cliente"));
                                dados.empresa = Convert.ToInt32(Funcoes.DbNull(dr2, "Empresa"));
                                dados.codinterno = Convert.ToInt32(Funcoes.DbNull(dr2, "CodInterno"));
                                dados.centroResultados = Convert.ToInt32(Funcoes.DbNull(dr2, "CentroResultados"));
                                dados.formaPagamento = Convert.ToInt32(Funcoes.DbNull(dr2, "FormaPagamento"));
                                dados.numero = Funcoes.DbNull(dr2, "Número").ToString();
                                dados.letra = Funcoes.DbNull(dr2, "Letra").ToString();
                                dados.nome = Funcoes.DbNull(dr2, "Nome").ToString();
                                // Nz turns a missing events value into an empty string before it
                                // is stored as NText.
                                dados.eventos = Funcoes.Nz(Funcoes.DbNull(dr2, "EventosDuplicata"), "").ToString();
                                dados.dataEmissao = Convert.ToDateTime(Funcoes.DbNull(dr2, "DataEmissão"));
                                dados.vencimento = Convert.ToDateTime(Funcoes.DbNull(dr2, "Vencimento"));
                                dados.valor = Convert.ToDecimal(Funcoes.DbNull(dr2, "ValorDuplicata"));
                                dados.remessa = Convert.ToBoolean(Funcoes.DbNull(dr2, "Remessa"));
                                dados.nossoNumero = Funcoes.DbNull(dr2, "NossoNumero").ToString();
                            }
                        }

                        // The archived copy keeps the original key in CodInternoOriginal, with the
                        // portal as user and a fixed reason text.
                        cmSQL.CommandText = $@"INSERT INTO ContasReceberEliminadas
                                (Planílha, DataCancelamento, Usuário, MotivoCancelamento, 
                                Número, Letra, Emissão, Vencimento, Cliente, NomeCliente,
                                Empresa, ValorDuplicata, NossoNúmero, EventosDuplicata, CodInternoOriginal,
                                CentroResultados,Remessa, FormaPagamento)
                                VALUES
                                (@planilha, GETDATE(), 'PORTAL', 'Atualização do boleto pelo Portal do Cliente com mudança de valores/vencimento',
                                @numero, @letra, @emissao, @vencimento, @cliente, @nomeCliente,
                                @empresa, @valor, @nossoNumero, @EventosDuplicata, @CodInternoOriginal,
                                @centroResultado, @remessa, @formaPagamento)";

                        // The command is reused, so the SELECT parameter must be dropped; the
                        // UPDATE below clears it again for the same reason.
                        cmSQL.Parameters.Clear();
                        cmSQL.Parameters.Add("@planilha", SqlDbType.Int).Value = dados.planilha;
                        cmSQL.Parameters.Add("@cliente", SqlDbType.Int).Value = dados.cliente;
                        cmSQL.Parameters.Add("@empresa", SqlDbType.Int).Value = dados.empresa;
                        cmSQL.Parameters.Add("@CodInternoOriginal", SqlDbType.Int).Value = dados.codinterno;
                        cmSQL.Parameters.Add("@centroResultado", SqlDbType.Int).Value = dados.centroResultados;
                        cmSQL.Parameters.Add("@formaPagamento", SqlDbType.Int).Value = dados.formaPagamento;
                        cmSQL.Parameters.Add("@numero", SqlDbType.NVarChar).Value = dados.numero;
                        cmSQL.Parameters.Add("@letra", SqlDbType.NVarChar).Value = dados.letra;
                        cmSQL.Parameters.Add("@nomeCliente", SqlDbType.NVarChar).Value = dados.nome;
                        cmSQL.Parameters.Add("@EventosDuplicata", SqlDbType.NText).Value = dados.eventos;
                        // Text that parses as an int goes through Funcoes.PadLeft with width 13.
                        // Anything else, including digits beyond int range such as a 14-digit
                        // number, is stored trimmed.
                        cmSQL.Parameters.Add("@nossoNumero", SqlDbType.NText).Value = int.TryParse(dados.nossoNumero, out int result) ? Funcoes.PadLeft(result, 13) : dados.nossoNumero.Trim();
                        cmSQL.Parameters.Add("@emissao", SqlDbType.DateTime).Value = dados.dataEmissao;
                        cmSQL.Parameters.Add("@vencimento", SqlDbType.DateTime).Value = dados.vencimento;
                        cmSQL.Parameters.Add("@remessa", SqlDbType.Bit).Value = dados.remessa;
                        cmSQL.Parameters.Add("@valor", SqlDbType.Decimal).Value = dados.valor;
                        cmSQL.ExecuteNonQuery();

                        cmSQL.CommandText = "UPDATE ContasReceber Set " +
                            "NossoNumero = @nossoNumero," +
                            "Vencimento = @dataVencimento," +
                            "JurosBoleto = (ISNULL(JurosBoleto,0) + @jurosNovo)" +
                         " Where CodInterno = @codDuplicata";

                        cmSQL.Parameters.Clear();
                        cmSQL.Parameters.Add("@codDuplicata", SqlDbType.Int).Value = boleto.bolNumeroDocumento;
                        cmSQL.Parameters.Add("@nossoNumero", SqlDbType.NVarChar).Value = boleto.bolNossoNumero;
                        // The stored due date is three days after the one sent to the bank. For
                        // example, a slip due on the 10th is saved as the 13th.
                        cmSQL.Parameters.Add("@dataVencimento", SqlDbType.Date).Value = boleto.bolDataVencimento.AddDays(3);
                        cmSQL.Parameters.Add("@jurosNovo", SqlDbType.Decimal).Value = boleto.bolJuros;
                        cmSQL.ExecuteNonQuery();
                    }
                }

                // Returns true only when both statements ran; any failure goes to the catch, which
                // throws.
                return true;
            }
            catch (Exception ex)
            { 
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                                      ex.Message,
                                                                      System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Only the message is kept, so the original exception type and stack are lost.
                throw new Exception(ex.Message);
            }
        }

    }
}
