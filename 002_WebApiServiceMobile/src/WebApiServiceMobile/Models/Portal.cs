/*
 * Handles the portal's customer login and its administration data in SQL Server. A login is
 * checked against the Clientes table, and repeated failures lead to a lockout held in two static
 * dictionaries. The per-unit portal settings, payment-form lists, useful phones, social-network
 * links and access statistics are read and written through separate static methods. Look-and-feel
 * values live as custom properties in PortalService/css/config.css under the application base
 * directory, while the two image-visibility flags live in ConfiguracoesPortal, so the CSS read and
 * write methods touch both the file and the database. retornaDados assembles one Portal object
 * from most of the read methods, and each successful login adds the log row that retornaAcessos
 * later counts.
 */
using Dapper;
using MyApp;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.PortalDoCliente;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Models.V2;
namespace WebApiServiceMobile.Models
{
    public class Portal
    {
        /// <summary>
        /// Failures counted per login string before a lock is set. With 5, the first four wrong
        /// tries return the incorrect-password text with 4, 3, 2 and 1 tries left, and the fifth
        /// returns USUARIO_BLOQUEADO.
        /// </summary>
        private const int MAXIMO_TENTATIVAS_BLOQUEIO = 5;

        /// <summary>
        /// ValidarTentativaLogin returns this text with a suffix, so the first failure reads as
        /// this sentence followed by ", 4 tentativas restantes". The text has no trailing period,
        /// and the suffix is appended after a comma.
        /// </summary>
        public const string USUARIO_SENHA_INCORRETA = "Usuário e/ou senha incorretos. Tente novamente";

        /// <summary>
        /// Returned when the matched customer's SenhaOnline is empty or NULL. This result is not
        /// counted as a failed attempt, so it never leads to a lock.
        /// </summary>
        public const string USUARIO_SEM_SENHA = "Usuário não possui senha cadastrada, entre em contato com a empresa.";

        /// <summary>
        /// Returned when the unit fails the module check and its connection version is anything
        /// other than SERVICE.
        /// </summary>
        public const string MODULO_BLOQUEADO = "Sistema indisponível.";

        /// <summary>
        /// Returned when the matched customer's unit has no ConfiguracoesPortal row. This check
        /// comes before the module and password checks and does not count an attempt.
        /// </summary>
        public const string SISTEMA_NAO_CONFIGURADO = "O acesso ao sistema ainda não está disponível. Por favor, entre em contato com o suporte.";

        /// <summary>
        /// Returned by the two success paths of ValidarClientesPortal. Every other result is a
        /// user-facing message, so a caller can tell success apart only by this exact text.
        /// </summary>
        public const string LOGIN_OK = "Login OK";

        /// <summary>
        /// Returned only when the unit's ConfigPortalBloqueiaInativos is set and the customer's
        /// Inativo flag is true. By then the password has already matched, and no access row is
        /// written.
        /// </summary>
        public const string USUARIO_INATIVO = "O usuário está inativo, entre em contato com a empresa.";

        /// <summary>
        /// The text promises a five-minute wait, which matches _tempoBloqueio. Changing either one
        /// alone makes the message disagree with the real lock length.
        /// </summary>
        public const string USUARIO_BLOQUEADO = "O usuário foi bloqueado devido ter excedido o número máximo de tentativas, tente novamente em 5 minutos.";

        /// <summary>
        /// TempoBloqueio
        /// </summary>
        private static readonly TimeSpan _tempoBloqueio = TimeSpan.FromMinutes(5);
        /// <summary>
        /// tentativaLogin
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> _tentativasLogin = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();
        /// <summary>
        /// cleintes bloqueados
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, DateTime> _clientesBloqueados = new System.Collections.Concurrent.ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// Set by retornaDados to true when any code in unidades is 300 or less. An empty unit list
        /// leaves it false.
        /// </summary>
        public bool bloqueiaLayout;
        /// <summary>
        /// Starts as an empty string; retornaDados does not assign it.
        /// </summary>
        public string wsSigma = "";
        /// <summary>
        /// Every CodUnidade in the Unidades table, in the order the reader returns them. Filled by
        /// retornaDados.
        /// </summary>
        public List<int> unidades;
        /// <summary>
        /// Values parsed from config.css plus the two image-display flags from ConfiguracoesPortal,
        /// built by retornaVariaveisCSS.
        /// </summary>
        public objCSS objCss;
        public PortalProspectConfig.PortalProspect prospectConfig;
        /// <summary>
        /// One entry per Unidades row from retornaConfiguracoes. This includes units that have no
        /// ConfiguracoesPortal row yet, which carry conPorCodigo 0.
        /// </summary>
        public List<ConfiguracoesPortal> configs;

        public bool viagem;
        /// <summary>
        /// Set by retornaDados. It is false only when the ConexãoSigma row flagged as ConexãoPadrão
        /// = 1 has TipoConexão 1.
        /// </summary>
        public bool eventos;
        public bool rastreamento;
        /// <summary>
        /// Set by retornaDados to true when the sum of CodFormaPagto over FormasPagto rows with
        /// Bloqueto = 901 is nonzero.
        /// </summary>
        public bool usaIntegracaoCartaoInside;
        /// <summary>
        /// Useful phone entries taken from Unidade.BuscaTelefonesUteis by retornaDados.
        /// </summary>
        public List<TelefoneUtil> telefonesUteis;
        /// <summary>
        /// Login counters and lists built by retornaAcessos from LogAcessoPortal.
        /// </summary>
        public Acessos acesso;
        public LinksRedesSociais linksRedesSociais;
        public List<FormaPagamentoBloqueto> formasPagamento;

        /// <summary>
        /// Struct ClienteLogAcesso
        /// </summary>
        public struct ClienteLogAcesso
        {
            /// <summary>
            /// Codigo
            /// </summary>
            public int codigo;
            /// <summary>
            /// Nome
            /// </summary>
            public string nome;
            /// <summary>
            /// Contador
            /// </summary>
            public int contador;
            /// <summary>
            /// Data/Hora Login
            /// </summary>
            public DateTime dataHora;
        }

        /// <summary>
        /// Struct Acessos
        /// </summary>
        public struct Acessos
        {
            /// <summary>
            /// Hoje
            /// </summary>
            public int hoje;
            /// <summary>
            /// Ontem
            /// </summary>
            public int ontem;
            /// <summary>
            /// Mes
            /// </summary>
            public int mes;
            /// <summary>
            /// Mês anterior
            /// </summary>
            public int anterior;
            /// <summary>
            /// Ultimos
            /// </summary>
            public List<ClienteLogAcesso> ultimos;
            /// <summary>
            /// Listagem Clientes
            /// </summary>
            public List<ClienteLogAcesso> clientes;
            /// <summary>
            /// Filled by retornaAcessosPeriodo with logins from one month ago up to the current
            /// day, newest first, each with the customer name.
            /// </summary>
            public List<ClienteLogAcesso> periodo;
        }

        /// <summary>
        /// Returns a message string instead of a boolean: LOGIN_OK on success, otherwise the reason
        /// for refusal. user may be a customer code, an e-mail address or the digits of the CGCCPF
        /// value. senha is plain text and is compared with the decrypted stored password. The
        /// checks run in this order: active lock, customer lookup, portal configured, unit module,
        /// password, inactive status. Only an unknown login or a wrong password feeds the attempt
        /// counter.
        /// </summary>
        public static string ValidarClientesPortal(string user, string senha)
        {
            try
            {
                // Each call reassigns the application-wide Web API JSON formatter. Responses then
                // use camelCase property names through Json.NET rather than
                // DataContractJsonSerializer, and the change affects every response, not only this
                // one.
                HttpConfiguration httpConfiguration = GlobalConfiguration.Configuration;

                httpConfiguration.Formatters.JsonFormatter.SerializerSettings.ContractResolver =
                    new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();

                httpConfiguration.Formatters.JsonFormatter.UseDataContractJsonSerializer = false;

                // Runs before the query below, which selects cp.ConfigPortalBloqueiaInativos.
                AtualizaBancoScripts.AdicionarColunaConfigPortalBloqueiaInativos();

                // Any '@' switches the compared column from CodCliente to Email. The CGCCPF
                // comparison applies in both cases. A null user throws at this point, and the
                // catch logs and rethrows it.
                var isEmail = user.Contains('@');

                // Locks are keyed by the exact user string, so a customer's code and e-mail are
                // counted and locked separately. An expired lock is removed together with its
                // counter, so the next failure starts again at 1.
                if (_clientesBloqueados.TryGetValue(user, out var tempoBloqueio))
                {
                    // Compares local web-server time with the lock end time stored by
                    // ValidarTentativaLogin.
                    if (DateTime.Now < tempoBloqueio)
                        return USUARIO_BLOQUEADO;
                    else
                    {
                        _clientesBloqueados.TryRemove(user, out _);
                        _tentativasLogin.TryRemove(user, out _);
                        
                    }
                }

                // The interpolation only picks one of two fixed column names; the typed value goes
                // in as @codigoCliente. Stored CGCCPF values lose '.', '-' and '/' before
                // comparison, so '1.234-5/6' in the table matches a typed '123456' but not the
                // punctuated form. PortalConfigurado counts the unit's ConfiguracoesPortal rows,
                // and the LEFT JOIN keeps the customer row when that count is zero.
                string sql = $@"SELECT c.CodCliente, 
                                   c.SenhaOnline, 
                                   c.Nome, 
                                   c.Unidade,
                                   c.Inativo,
                                   cp.ConfigPortalBloqueiaInativos,
                                    (SELECT COUNT(1) FROM ConfiguracoesPortal cp WHERE cp.Uni_Codigo = c.Unidade) PortalConfigurado
                            FROM Clientes c
                            LEFT JOIN ConfiguracoesPortal cp ON (cp.Uni_Codigo =  c.Unidade)
                            WHERE 
                                {(isEmail ? "c.Email" : "c.CodCliente")} = @codigoCliente 
                               OR REPLACE(REPLACE(REPLACE(c.CGCCPF, '.', ''), '-', ''), '/', '') = @codigoCliente";

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@codigoCliente", user);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Only the first row is read. When several rows match, for example two
                            // customers sharing an e-mail or a unit with two config rows, the row
                            // used depends on the server's row order because the query has no
                            // ORDER BY.
                            if (dr.Read())
                            {
                                // A unit with zero config rows ends the check here. The module and
                                // password are never examined, and the attempt counter is left
                                // untouched.
                                if (dr["PortalConfigurado"].DefaultInt(0) <= 0)
                                    return SISTEMA_NAO_CONFIGURADO;

                                long codUnidade = Convert.ToInt64(dr["Unidade"]);
                                long codCliente = Convert.ToInt64(dr["CodCliente"]);
                                // Zero-pads the unit code to four digits for the helper calls:
                                // unit 7 becomes '0007'. Unit 12345 stays '12345' because PadLeft
                                // never truncates.
                                string selectedCode = codUnidade.ToString().PadLeft(4, '0');
                                // conexao is compared with 'SERVICE' twice: once to open the
                                // alternative module path and once to choose the refusal message.
                                string conexao = Funcoes.ObterVersao(selectedCode);

                                // Missing or NULL values default to false. A unit without a stored
                                // ConfigPortalBloqueiaInativos value never blocks inactive
                                // customers.
                                bool usuarioInativo = dr["Inativo"].DefaultBoolean(false);
                                bool bloqueiaInativos = dr["ConfigPortalBloqueiaInativos"].DefaultBoolean(false);

                                SqlParameter[] param = new SqlParameter[] { new SqlParameter("@CodUnidade", codUnidade) };
                                // The unit passes if the tenth character of its ModLib, padded
                                // with 'X' to at least 13 characters, is 'A'. A ModLib shorter
                                // than ten characters yields 'X' there and fails this test.
                                // Failing that, a SERVICE connection can still pass through
                                // Funcoes.ValidaSegmento with 19 and the padded unit code.
                                if (Funcoes.Pesquisa("SUBSTRING(LEFT(ModLib+'XXXXXXXXXXXXX',13),10,1)", "Unidades", param, false).ToString() == "A"
                                    || (conexao.Equals("SERVICE") && Funcoes.ValidaSegmento(19, selectedCode)))
                                {
                                    // An empty or NULL SenhaOnline returns USUARIO_SEM_SENHA
                                    // without counting an attempt.
                                    if (!string.IsNullOrEmpty(dr["SenhaOnline"].DefaultString("")))
                                    {
                                        // The stored value goes through
                                        // Funcoes.DescriptografaSenha and is compared to senha
                                        // with ordinal, case-sensitive string equality. A mismatch
                                        // counts one failure and returns the counter's message.
                                        if (Funcoes.DescriptografaSenha(dr["SenhaOnline"].DefaultString("")) != senha)
                                            return ValidarTentativaLogin(user);
                                        else
                                        {
                                            // A correct password clears this login string's
                                            // failure counter, so earlier misses no longer count
                                            // toward the next lock.
                                            _tentativasLogin.TryRemove(user, out _);
                                        }
                                        
                                        // The inactive check follows the password check. An
                                        // inactive customer with a wrong password therefore gets
                                        // the incorrect-password message and a counted failure.
                                        if (bloqueiaInativos)
                                        {
                                            if (usuarioInativo)
                                                return USUARIO_INATIVO;
                                            else
                                                gravarLogLogin(Convert.ToInt64(codCliente));

                                            return LOGIN_OK;
                                        }
                                        else
                                        {
                                            // Each successful login adds one LogAcessoPortal row
                                            // through gravarLogLogin, and those rows are what
                                            // retornaAcessos counts.
                                            gravarLogLogin(Convert.ToInt64(codCliente));
                                            return LOGIN_OK;
                                        }
                                    }
                                    else
                                        return USUARIO_SEM_SENHA;
                                }
                                else
                                {
                                    // A module refusal is not a failed attempt. A SERVICE unit
                                    // gets the longer contract message, and any other unit gets
                                    // MODULO_BLOQUEADO.
                                    if (conexao.Equals("SERVICE"))
                                    {
                                        return "Módulo não contratado, caso deseje usar essa aplicação entre em contato com nosso atendimento para contratação.";
                                    }
                                    return MODULO_BLOQUEADO;
                                }
                            }
                            else
                                return ValidarTentativaLogin(user);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method and class names with the message, then rethrows the same
                // exception object to the caller.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Validar tentativas login
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static string ValidarTentativaLogin(string username)
        {
            // AddOrUpdate stores 1 for a new key or adds one to the existing count atomically.
            // Concurrent failures for the same login therefore each return a distinct count.
            int attempts = _tentativasLogin.AddOrUpdate(username, 1, (key, oldAttempts) => oldAttempts + 1);

            // On reaching the limit, the lock end is set to now plus five minutes and the counter
            // is dropped. While the lock holds, ValidarClientesPortal returns before querying, so
            // no further counts build up until it expires.
            if (attempts >= MAXIMO_TENTATIVAS_BLOQUEIO)
            {
                // The indexer replaces any lock time already stored for this login string.
                _clientesBloqueados[username] = DateTime.Now.Add(_tempoBloqueio);
                _tentativasLogin.TryRemove(username, out _);
                return USUARIO_BLOQUEADO;
            }
            else
            {
                // Remaining tries are the limit minus the new count. A third failure gives count
                // 3, so the caller receives the incorrect-password text followed by ", 2
                // tentativas restantes".
                return $"{USUARIO_SENHA_INCORRETA}, {MAXIMO_TENTATIVAS_BLOQUEIO - attempts} tentativas restantes";
            }
        }

        /// <summary>
        /// Reseta tentativas de login
        /// </summary>
        /// <param name="username"></param>
        public static void ResetTentativasLogin(string username)
        {
            // Clears both the counter and any active lock for this exact string. Other spellings
            // of the same customer's login keep their own entries.
            _tentativasLogin.TryRemove(username, out _);
            _clientesBloqueados.TryRemove(username, out _);
        }

        /// <summary>
        /// Retorna configurações do portal
        /// </summary>
        /// <returns></returns>
        public static Portal retornaDados()
        {
            // Called outside the try. A failure here reaches the caller without the log line and
            // without the 'retornaDados()' prefix that the catch adds.
            AtualizaBancoScripts.AtualizarBancoLoginPortal();
            try
            {
                // Each part below comes from its own query, helper or file read. A failure in any
                // of them aborts the whole result.
                Portal retorno = new Portal();

                // Also reads config.css and may append missing properties to it; see
                // retornaVariaveisCSS.
                retorno.objCss = retornaVariaveisCSS();
                retorno.configs = retornaConfiguracoes();
                retorno.prospectConfig = PortalProspectConfig.PortalProspect.BuscarConfiguracoes();
                retorno.telefonesUteis = Unidade.BuscaTelefonesUteis();
                retorno.acesso = retornaAcessos();
                // Convert.ToInt16 turns a null result into 0, which leaves eventos true. Only a
                // TipoConexão of exactly 1 makes it false.
                retorno.eventos = !Convert.ToInt16(Funcoes.Pesquisa("TipoConexão", "ConexãoSigma", "ConexãoPadrão = 1")).Equals((short)1);
                // Sums the CodFormaPagto values of forms whose Bloqueto is 901. Any such row with
                // a nonzero code makes the sum nonzero and sets the flag.
                retorno.usaIntegracaoCartaoInside = !Convert.ToInt16(Funcoes.dSUM("CodFormaPagto", "FormasPagto", "Bloqueto = 901")).Equals(0);
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT CodUnidade FROM Unidades", connection))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // The list is created before reading, so an empty Unidades table gives
                            // an empty list rather than null.
                            retorno.unidades = new List<int>();
                            while (dr.Read())
                            {
                                retorno.unidades.Add(Convert.ToInt32(dr[0]));
                            }
                        }
                    }
                }
                // Any returns false for an empty list, so bloqueiaLayout is false when no unit
                // exists.
                retorno.bloqueiaLayout = retorno.unidades.Any(u => u <= 300);

                return retorno;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Wraps the error with the method name directly followed by the original message,
                // and keeps the original as the inner exception.
                throw new Exception($"retornaDados(){ex.Message}", ex);
            }
        }

        /// <summary>
        /// Struct ConfiguracoesPortal
        /// </summary>
        public struct ConfiguracoesPortal
        {
            /// <summary>
            /// ConPor_Codigo
            /// </summary>
            public int conPorCodigo;
            /// <summary>
            /// ServidorSmtp
            /// </summary>
            public string servidorSmtp;
            /// <summary>
            /// UniCodigo
            /// </summary>
            public int uniCodigo;
            /// <summary>
            /// UniUnidade
            /// </summary>
            public string uniUnidade;
            /// <summary>
            /// Email
            /// </summary>
            public string email;
            /// <summary>
            /// Nome
            /// </summary>
            public string nome;
            /// <summary>
            /// Autentica
            /// </summary>
            public bool autentica;
            /// <summary>
            /// Usuario
            /// </summary>
            public string usuario;
            /// <summary>
            /// Senha
            /// </summary>
            public string senha;
            /// <summary>
            /// Porta
            /// </summary>
            public string porta;
            /// <summary>
            /// ssl
            /// </summary>
            public int ssl;
            /// <summary>
            /// Leitura
            /// </summary>
            public bool leitura;
            /// <summary>
            /// Copia
            /// </summary>
            public bool copia;
            /// <summary>
            /// enviaEmailViagem
            /// </summary>
            public bool enviaEmailViagem;
            /// <summary>
            /// emailViagem
            /// </summary>
            public string emailViagem;
            /// <summary>
            /// limitaOs
            /// </summary>
            public bool limitaOs;
            /// <summary>
            /// bolEntradaConfirmada
            /// </summary>
            public bool bolEntradaConfirmada;
            /// <summary>
            /// nfsOcultarInfos
            /// </summary>
            public bool nfsOcultarInfos;
            /// <summary>
            /// nfsOcultarLink
            /// </summary>
            public bool nfsOcultarLink;
            /// <summary>
            /// OriginalBoleto
            /// </summary>
            public bool bolExibeOriginal;
            /// <summary>
            /// Exibe Alteracao Cadastro
            /// </summary>
            public bool exibeAlteracaoCadastro;
            /// <summary>
            /// Email Alteração Cadastro
            /// </summary>
            public string emailAlteracaoCadastro;

            /// <summary>
            /// Email SAC
            /// </summary>
            public string emailSac;

            /// <summary>
            /// Exibe Alteração Cartão
            /// </summary>
            public bool exibeAlteracaoCartao;

            /// <summary>
            /// Email Alteração Cartão
            /// </summary>
            public string emailAlteracaoCartao;

            /// <summary>
            /// ExibeChavesAvisoViagem
            /// </summary>
            public bool exibeChavesAvisoViagem;

            /// <summary>
            /// enviarAvisoAberturaOs
            /// </summary>
            public bool enviarAvisoAberturaOs;

            /// <summary>
            /// Read from ConPor_EmailOs, with an empty string when the column is NULL.
            /// </summary>
            public string emailOs;

            public bool exibirOsFechadas;

            public bool abrirOsSemFaturamento;

            /// <summary>
            /// OS sem técnico
            /// </summary>
            public bool osSemTecnico;

            /// <summary>
            /// Oculta Boletos
            /// </summary>
            public bool bolOcultaFormasPgto;

            /// <summary>
            /// This unit's hidden payment forms, read from ConfiguracoesPortalFormasPagto and
            /// rewritten by gravarConfiguracoes only when bolOcultaFormasPgto is true.
            /// </summary>
            public List<FormaPagamentoBloqueto> formasPagamentoOcultas;
            /// <summary>
            /// All active boleto forms minus those in formasPagamentoOcultas, matched by codigo.
            /// Only retornaConfiguracoes fills this list.
            /// </summary>
            public List<FormaPagamentoBloqueto> formasPagamento;
            /// <summary>
            /// Empresa Padão OS
            /// </summary>
            public bool empresaPadraoOS;
            /// <summary>
            /// OS Empresa Padrão
            /// </summary>
            public string osEmpresaPadrao;

            /// <summary>
            /// When false, gravarConfiguracoes clears the unit's
            /// ConfiguracoesPortalFormasPagtoNaoAtualiza rows and inserts none.
            /// </summary>
            public bool bolAtualizaBoletos;

            /// <summary>
            /// All active boleto forms minus those in formasPagamentoNaoAtualiza, matched by
            /// codigo. Only retornaConfiguracoes fills this list.
            /// </summary>
            public List<FormaPagamentoBloqueto> formasPagamentoAtualiza;
            /// <summary>
            /// Forms stored in ConfiguracoesPortalFormasPagtoNaoAtualiza for the unit.
            /// gravarConfiguracoes writes them back only when bolAtualizaBoletos is true.
            /// </summary>
            public List<FormaPagamentoBloqueto> formasPagamentoNaoAtualiza;

            /// <summary>
            /// Defaults to true when ConPor_ChaveResidenciaViagem is NULL, unlike most flags here,
            /// which default to false.
            /// </summary>
            public bool chaveResidencia;

            /// <summary>
            /// True when PagamentoCartao.possuiFormaPagamentoCartaoUnidade returns any item for the
            /// unit. It is computed on read and has no column of its own.
            /// </summary>
            public bool permitePagamentoCartao;

            /// <summary>
            /// Filled by retornaConfiguracoes from ConPor_ExibeMensagemAberturaOS and written back
            /// to that column by gravarConfiguracoes.
            /// </summary>
            public bool exibeMensagemAbrirOs;

            /// <summary>
            /// Filled by retornaConfiguracoes from ConPor_MensagemAberturaOS. gravarConfiguracoes
            /// saves null as an empty string.
            /// </summary>
            public string mensagemAberturaOs;

            /// <summary>
            /// Mapped to ConPor_AlteraFormaPgtoAutomatico in both reading and saving.
            /// </summary>
            public bool atualizaAutomaticoCartao;

            /// <summary>
            /// In retornaConfiguracoes it is forced to false unless permitePagamentoCartao is true.
            /// BuscarConfiguracoesUnidade takes the stored flag as it is.
            /// </summary>
            public bool pagamentoCartaoAtivo;

            /// <summary>
            /// These three confirmation texts are read without a default and saved with null turned
            /// into an empty string.
            /// </summary>
            public string mensagemSMSConfirmacaoPgto;
            public string assuntoEmailConfirmacaoPgto;
            public string mensagemEmailConfirmacaoPgto;

            /// <summary>
            /// Per-module switches from Clientes.RetornaConfigLiberacoesPortal. gravarConfiguracoes
            /// writes each one as 1 or 0, but only the UPDATE statement uses all of them.
            /// </summary>
            public Clientes.LiberacoesPortal liberacoesPortal;

            /// <summary>
            /// Read from ConfigPortalListaChave, false when NULL.
            /// </summary>
            public bool enviaListaChave;

            /// <summary>
            /// Verifica se realiza a validação das configurações do cartão de crédito
            /// </summary>
            public bool validaCartaoCredito;

            /// <summary>
            /// Filled only by BuscarConfiguracoesUnidade, from the same column that
            /// retornaConfiguracoes maps to exibeMensagemAbrirOs.
            /// </summary>
            public bool exibeAvisoAberturaOs;

            /// <summary>
            /// Filled only by BuscarConfiguracoesUnidade, from ConPor_MensagemAberturaOS, with an
            /// empty string when NULL.
            /// </summary>
            public string avisoAberturaOs;
            
            public bool visualizaFaturaCartaoVencida;

            public bool visualizaDetalhesContrato;

            public int limiteDiasVisualizaCritica;

            public bool bloqueiaInativos;

            public DateTime? limiteDataRetroativa;

            public bool? ocultaBoletosAssessoria;
        }

        /// <summary>
        /// Struct ConfiguracoesTestarEmail
        /// </summary>
        public struct ConfiguracoesTestarEmail
        {
            public string email;
            public bool copia;
            public string nome;
        }

        /// <summary>
        /// Busca configurações Portal
        /// </summary>
        /// <returns></returns>
        public static List<ConfiguracoesPortal> retornaConfiguracoes()
        {
            try
            {
                // One entry per row of the join below, in reader order.
                List<ConfiguracoesPortal> retorno = new List<ConfiguracoesPortal>();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    // Unidades drives the join, so a unit without ConfiguracoesPortal gets NULL
                    // ConPor_* columns that fall back to the Nz defaults, including conPorCodigo
                    // 0. gravarConfiguracoes treats 0 as a new row. ConfiguracoesPortal.* returns
                    // every config column, and a unit with two config rows appears twice.
                    using (SqlCommand cmd = new SqlCommand(@"SELECT Unidades.CodUnidade as CodigoUnidade, ISNULL(Unidade,'') as Uni_Unidade, ConfiguracoesPortal.* FROM Unidades
	                            LEFT JOIN ConfiguracoesPortal  ON (Unidades.CodUnidade = ConfiguracoesPortal.Uni_Codigo)", connection))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                ConfiguracoesPortal config = new ConfiguracoesPortal();

                                // Nz swaps NULL for "0" before conversion, which is what marks a
                                // unit with no stored settings.
                                config.conPorCodigo = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Codigo"), "0"));
                                config.uniCodigo = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "CodigoUnidade"), "0"));
                                // No Nz here; ISNULL in the query already turns a missing unit
                                // name into an empty string.
                                config.uniUnidade = Funcoes.DbNull(dr, "Uni_Unidade").ToString();
                                config.servidorSmtp = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Servidor"), "").ToString();
                                config.email = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Email"), "").ToString();
                                config.nome = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Nome"), "").ToString();
                                config.autentica = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Autentica"), "false"));
                                config.usuario = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Usuario"), "").ToString();
                                // The stored password is decrypted here and re-encrypted by
                                // gravarConfiguracoes, so the struct carries the plain value
                                // between the two.
                                config.senha = Funcoes.DescriptografaSenha(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Senha"), "").ToString());
                                config.porta = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Porta"), "").ToString();
                                config.ssl = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_SSL"), "0"));
                                config.leitura = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Leitura"), "false"));
                                config.copia = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Copia"), "false"));
                                config.enviaEmailViagem = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EnviaEmailViagem"), "false"));
                                config.emailViagem = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EmailViagem"), "").ToString();
                                config.limitaOs = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_LimitaOs"), "false"));
                                config.bolEntradaConfirmada = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_BolEntradaConfirmada"), "false"));
                                config.nfsOcultarInfos = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_NfsOcultarInfos"), "false"));
                                config.nfsOcultarLink = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_NfsOcultarLink"), "false"));
                                config.bolExibeOriginal = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_BolExibeOriginal"), "false"));
                                config.exibeAlteracaoCadastro = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ExibeAlteracaoCadastro"), "false"));
                                config.emailAlteracaoCadastro = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EmailAlteracaoCadastro"), "").ToString();
                                config.emailSac = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EmailSac"), "").ToString();
                                config.exibeAlteracaoCartao = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ExibeAlteracaoCartao"), "false"));
                                config.emailAlteracaoCartao = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EmailAlteracaoCartao"), "").ToString();
                                config.exibeChavesAvisoViagem = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ExibeChavesAvisoViagem"), "false"));
                                config.emailOs = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EmailOs"), "").ToString();
                                config.enviarAvisoAberturaOs = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EnviarAvisoAberturaOs"), "false"));
                                config.exibirOsFechadas = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ExibirOsFechadas"), "false"));
                                config.abrirOsSemFaturamento = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_AbrirOsSemFaturamento"), "false"));
                                // The column names here mix the ConPor_ and ComPor_ prefixes. They
                                // must match the table exactly as written, and the same names
                                // appear in BuscarConfiguracoesUnidade and gravarConfiguracoes.
                                config.osSemTecnico = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_OsSemTecnico"), "false"));
                                config.bolOcultaFormasPgto = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_BolOcultaFormasPgto"), "false"));
                                // Runs one query per row. A uniCodigo of 0 makes the helper drop
                                // its unit filter and return the hidden forms of every unit.
                                config.formasPagamentoOcultas = buscaFormasPagamentoOcultas(config.uniCodigo);
                                // buscaFormasPagamento runs a new query here and again below for
                                // each row. The filter keeps forms whose codigo is not hidden:
                                // with active forms 1, 2 and 3 and form 2 hidden, the result is 1
                                // and 3.
                                config.formasPagamento = buscaFormasPagamento()
                                        .Where(fp => !config.formasPagamentoOcultas.Any(fpo => fpo.codigo == fp.codigo))
                                        .ToList();

                                // Same pattern as the hidden forms. The stored "do not update"
                                // list is subtracted from all active boleto forms to give
                                // formasPagamentoAtualiza.
                                config.formasPagamentoNaoAtualiza = buscaFormasPagamentoNaoAtualiza(config.uniCodigo);
                                config.formasPagamentoAtualiza = buscaFormasPagamento()
                                        .Where(fp => !config.formasPagamentoNaoAtualiza.Any(fpo => fpo.codigo == fp.codigo))
                                        .ToList();

                                config.empresaPadraoOS = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_EmpresaPadraoOS"), "false"));
                                config.osEmpresaPadrao = Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_OSEmpresaPadrao"), "").ToString();

                                config.bolAtualizaBoletos = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_BolAtualizaBoletos"), "false"));

                                // A NULL value here becomes true, unlike the neighbouring flags.
                                config.chaveResidencia = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ChaveResidenciaViagem"), "true"));

                                // This queries card forms for each unit on every read, and the
                                // result also gates pagamentoCartaoAtivo on the next line.
                                config.permitePagamentoCartao = PagamentoCartao.possuiFormaPagamentoCartaoUnidade(config.uniCodigo).Any();
                                // The stored flag counts only when the unit has a card form. A
                                // stored true with no card form reads as false.
                                config.pagamentoCartaoAtivo = config.permitePagamentoCartao && Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_PagamentoCartaoAtivo"), "false"));

                                config.exibeMensagemAbrirOs = Convert.ToBoolean(Funcoes.DbNull(dr, "ConPor_ExibeMensagemAberturaOS"));

                                config.mensagemAberturaOs = Convert.ToString(Funcoes.DbNull(dr, "ConPor_MensagemAberturaOS"));

                                config.atualizaAutomaticoCartao = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_AlteraFormaPgtoAutomatico"), "false"));

                                config.mensagemSMSConfirmacaoPgto = Convert.ToString(Funcoes.DbNull(dr, "ConPor_MensagemSMSConfirmacaoPgto"));
                                config.assuntoEmailConfirmacaoPgto = Convert.ToString(Funcoes.DbNull(dr, "ConPor_AssuntoEmailConfirmacaoPgto"));
                                config.mensagemEmailConfirmacaoPgto = Convert.ToString(Funcoes.DbNull(dr, "ConPor_MensagemEmailConfirmacaoPgto"));

                                // ConfigPortalListaChave is read without a prefix, with false when
                                // NULL.
                                config.enviaListaChave = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConfigPortalListaChave"), "false"));

                                // This flag and the next one default to true when NULL. They are
                                // also the two columns whose missing-column message triggers the
                                // retry in the catch.
                                config.validaCartaoCredito = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConfigPortalValidaCartaoCredito"), "true"));

                                config.visualizaFaturaCartaoVencida = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConfigPortalVisualizaFaturaCartaoVencida"), "true"));
                                // Uses both the unit code and the config key, so a unit without
                                // settings is looked up with conPorCodigo 0.
                                config.liberacoesPortal = Clientes.RetornaConfigLiberacoesPortal(config.uniCodigo, config.conPorCodigo);
                                retorno.Add(config);
                            }
                        }
                    }

                }
                return retorno;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // When the message equals one of these two column names exactly,
                // MigrationConfigPortalBanco runs and the whole read starts over. Any other
                // failure is rethrown as a new Exception that carries only the message.
                if(ex.Message.Equals("ConfigPortalValidaCartaoCredito") || ex.Message.Equals("ConfigPortalVisualizaFaturaCartaoVencida"))
                {
                    AtualizaBancoScripts.MigrationConfigPortalBanco();
                    return retornaConfiguracoes();
                }
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Busca configuracao portal para unidade
        /// </summary>
        /// <param name="uniCodigo"></param>
        /// <returns></returns>
        public static ConfiguracoesPortal BuscarConfiguracoesUnidade(int uniCodigo)
        {
            try
            {
                ConfiguracoesPortal config = new ConfiguracoesPortal();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();

                    // 0 means no unit was given. The method then uses the Uni_Codigo that
                    // Funcoes.Pesquisa returns first from ConfiguracoesPortal.
                    if (uniCodigo == 0)
                        uniCodigo = Convert.ToInt32(Funcoes.Pesquisa("Top 1 ISNULL(Uni_Codigo,0)", "ConfiguracoesPortal", ""));

                    // Reads at most one row. If the unit has no settings, the method returns a
                    // struct with zero, false and null fields.
                    using (SqlCommand cmd = new SqlCommand($@"SELECT * FROM ConfiguracoesPortal
                                WHERE Uni_Codigo = {uniCodigo}", connection))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // This method leaves the payment-form lists, liberacoesPortal,
                            // validaCartaoCredito, permitePagamentoCartao and the confirmation
                            // texts at their defaults. Only retornaConfiguracoes fills those.
                            if (dr.Read())
                            {
                                config.conPorCodigo = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Codigo"), "0"));
                                config.uniCodigo = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "Uni_Codigo"), "0"));
                                config.servidorSmtp = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Servidor"), "").ToString();
                                config.email = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Email"), "").ToString();
                                config.nome = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Nome"), "").ToString();
                                config.autentica = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Autentica"), "false"));
                                config.usuario = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Usuario"), "").ToString();
                                config.senha = Funcoes.DescriptografaSenha(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Senha"), "").ToString());
                                config.porta = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Porta"), "").ToString();
                                config.ssl = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_SSL"), "0"));
                                config.leitura = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Leitura"), "false"));
                                config.copia = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_Copia"), "false"));
                                config.enviaEmailViagem = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EnviaEmailViagem"), "false"));
                                config.emailViagem = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EmailViagem"), "").ToString();
                                config.limitaOs = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_LimitaOs"), "false"));
                                config.bolEntradaConfirmada = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_BolEntradaConfirmada"), "false"));
                                config.nfsOcultarInfos = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_NfsOcultarInfos"), "false"));
                                config.nfsOcultarLink = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_NfsOcultarLink"), "false"));
                                config.bolExibeOriginal = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_BolExibeOriginal"), "false"));
                                config.exibeAlteracaoCadastro = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ExibeAlteracaoCadastro"), "false"));
                                config.emailAlteracaoCadastro = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EmailAlteracaoCadastro"), "").ToString();
                                config.emailSac = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EmailSac"), "").ToString();
                                config.exibeAlteracaoCartao = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ExibeAlteracaoCartao"), "false"));
                                config.emailAlteracaoCartao = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EmailAlteracaoCartao"), "").ToString();
                                config.exibeChavesAvisoViagem = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ExibeChavesAvisoViagem"), "false"));
                                config.emailOs = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EmailOs"), "").ToString();
                                config.enviarAvisoAberturaOs = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_EnviarAvisoAberturaOs"), "false"));
                                config.exibirOsFechadas = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ExibirOsFechadas"), "false"));
                                config.abrirOsSemFaturamento = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_AbrirOsSemFaturamento"), "false"));
                                config.osSemTecnico = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_OsSemTecnico"), "false"));
                                config.bolOcultaFormasPgto = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_BolOcultaFormasPgto"), "false"));
                                // Unlike retornaConfiguracoes, this value is not passed through Nz
                                // before ToString.
                                config.osEmpresaPadrao = Funcoes.DbNull(dr, "ComPor_OSEmpresaPadrao").ToString();
                                config.empresaPadraoOS = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_EmpresaPadraoOS"), "false"));
                                config.bolAtualizaBoletos = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_BolAtualizaBoletos"), "false"));

                                // Defaults to true when NULL, as in retornaConfiguracoes.
                                config.chaveResidencia = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ChaveResidenciaViagem"), "true"));

                                // Taken as stored, without the card-form check that
                                // retornaConfiguracoes applies.
                                config.pagamentoCartaoAtivo = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_PagamentoCartaoAtivo"), "false"));

                                // Fills exibeAvisoAberturaOs and avisoAberturaOs, the fields
                                // retornaConfiguracoes leaves empty, from the columns it maps
                                // elsewhere.
                                config.exibeAvisoAberturaOs = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_ExibeMensagemAberturaOS"), "false"));

                                config.avisoAberturaOs = Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_MensagemAberturaOS"), "").ToString();
                            }
                        }
                    }
                }
                return config;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Struct objCSS
        /// </summary>
        public struct objCSS
        {
            /// <summary>
            /// mainColor
            /// </summary>
            public string mainColor;
            /// <summary>
            /// borderMenu
            /// </summary>
            public string borderMenu;
            /// <summary>
            /// bgMenu
            /// </summary>
            public string bgMenu;
            /// <summary>
            /// bgSearchButton
            /// </summary>
            public string bgSearchButton;
            /// <summary>
            /// loginColor
            /// </summary>
            public string loginColor;
            /// <summary>
            /// menuColor
            /// </summary>
            public string menuColor;
            /// <summary>
            /// buttonSave
            /// </summary>
            public string buttonSave;
            /// <summary>
            /// buttonCancel
            /// </summary>
            public string buttonCancel;
            /// <summary>
            /// iconMenu
            /// </summary>
            public string iconMenu;
            /// <summary>
            /// atention
            /// </summary>
            public string atention;
            /// <summary>
            /// bgBody
            /// </summary>
            public string bgBody;
            /// <summary>
            /// imageLogo
            /// </summary>
            public string imageLogo;
            /// <summary>
            /// bgLogin
            /// </summary>
            public string bgLogin;
            /// <summary>
            /// bgHome
            /// </summary>
            public string bgHome;
            /// <summary>
            /// selectMenu
            /// </summary>
            public string selectMenu;
            /// <summary>
            /// heigthLogo
            /// </summary>
            public string heigthLogo;
            /// <summary>
            /// imagemAbertura
            /// </summary>
            public string imagemAbertura;
            /// <summary>
            /// imagemAviso
            /// </summary>
            public string imagemAviso;
            /// <summary>
            /// exibeAbertura
            /// </summary>
            public bool exibeAbertura;
            /// <summary>
            /// exibeAviso
            /// </summary>
            public bool exibeAviso;
        }

        /// <summary>
        /// Retorna as informações do arquivo de css do portal
        /// </summary>
        /// <returns></returns>
        public static objCSS retornaVariaveisCSS()
        {
            try
            {
                objCSS config = new objCSS();
                // Both this method and gravarVariaveisCSS work on the same file, built from the
                // application base directory.
                string line, caminho = AppDomain.CurrentDomain.BaseDirectory + "PortalService/css/config.css";
                var file = new System.IO.StreamReader(caminho);
                while ((line = file.ReadLine()) != null)
                {
                    // A '--' at index 0 gives IndexOf 0 and the line is skipped, so only indented
                    // property lines count. Lines without '--' are ignored.
                    if (line.IndexOf("--") > 0)
                    {
                        // The value is the text between the first ':' and the first ';', trimmed:
                        // '\t--MAIN-COLOR: #0a0a0a;' gives '#0a0a0a'. A line with '--' but no ':'
                        // or ';' produces a negative length and throws.
                        string valor = line.Substring(line.IndexOf(":") + 1, (line.IndexOf(";") - line.IndexOf(":") - 1)).Trim();

                        // The key length is the colon's index minus one. That equals the name's
                        // length only when exactly one character, such as a tab, comes before
                        // '--': '\t--MAIN-COLOR:' gives '--MAIN-COLOR', while two leading spaces
                        // would include the ':' and match no case.
                        switch (line.Substring(line.IndexOf("--"), (line.IndexOf(":") - 1)))
                        {
                            case "--MAIN-COLOR":
                                config.mainColor = valor;
                                break;
                            case "--BACKGROUND-BODY":
                                config.bgBody = valor;
                                break;
                            case "--BACKGROUND-MENU":
                                config.bgMenu = valor;
                                break;
                            case "--BACKGROUND-SEARCH-BUTTON":
                                config.bgSearchButton = valor;
                                break;
                            case "--LOGIN-TITLE-COLOR":
                                config.loginColor = valor;
                                break;
                            case "--SELECT-MENU-BORDER":
                                config.borderMenu = valor;
                                break;
                            case "--MENU-ITEM-COLOR":
                                config.menuColor = valor;
                                break;
                            case "--BUTTON-SAVE-COLOR":
                                config.buttonSave = valor;
                                break;
                            case "--BUTTON-CANCEL-COLOR":
                                config.buttonCancel = valor;
                                break;
                            case "--TOP-MOB-BUTTON-COLOR":
                                config.iconMenu = valor;
                                break;
                            case "--BOLETO-VENCIDO":
                                config.atention = valor;
                                break;
                            case "--IMAGE-LOGO":
                                config.imageLogo = valor;
                                break;
                            case "--BACKGROUND-LOGIN":
                                config.bgLogin = valor;
                                break;
                            case "--BACKGROUND-HOME":
                                config.bgHome = valor;
                                break;
                            case "--SELECT-MENU":
                                config.selectMenu = valor;
                                break;
                            case "--HEIGTH-LOGO":
                                // Strips the unit from the height: '30px' becomes '30'. A value
                                // without 'px' makes IndexOf return -1, Substring throws, and the
                                // catch rethrows the error wrapped.
                                config.heigthLogo = valor.Substring(0, valor.IndexOf("px")).Trim();
                                break;
                            case "--ABERTURA-IMAGEM":
                                config.imagemAbertura = valor;
                                break;
                            case "--AVISO-IMAGEM":
                                config.imagemAviso = valor;
                                break;
                            // Properties not listed here stay in the file but do not reach the
                            // struct.
                            default:
                                break;
                        }
                    }
                }
                // The reader is closed before the rewrites below, because File.WriteAllText cannot
                // open the file while the reader still holds it.
                file.Close();
                // Each missing property is added by replacing every '}' in the file with the new
                // line plus '}', so a file with several rule blocks gets it in each. The line
                // starts with one tab, which fits the key-length rule used when parsing, and the
                // struct receives the same default.
                if (config.selectMenu == null)
                {
                    string text = System.IO.File.ReadAllText(caminho);
                    // The menu selection colour defaults to mainColor read above. If mainColor was
                    // missing too, the line is written with an empty value.
                    text = text.Replace("}", "\r\n\t--SELECT-MENU: " + config.mainColor + ";\r\n}");
                    System.IO.File.WriteAllText(caminho, text);
                    config.selectMenu = config.mainColor;
                }
                if (config.heigthLogo == null)
                {
                    string text = System.IO.File.ReadAllText(caminho);
                    // Writes '30px' to the file and stores '30' in the struct, matching the way
                    // the parser strips 'px'.
                    text = text.Replace("}", "\r\n\t--HEIGTH-LOGO: 30px;\r\n}");
                    System.IO.File.WriteAllText(caminho, text);
                    config.heigthLogo = "30";
                }
                if (config.imagemAbertura == null)
                {
                    string text = System.IO.File.ReadAllText(caminho);
                    // Missing image properties are written as 'none', the same marker that
                    // gravarVariaveisCSS checks before building a url().
                    text = text.Replace("}", "\r\n\t--ABERTURA-IMAGEM: none;\r\n}");
                    System.IO.File.WriteAllText(caminho, text);
                    config.imagemAbertura = "none";
                }
                if (config.imagemAviso == null)
                {
                    string text = System.IO.File.ReadAllText(caminho);
                    text = text.Replace("}", "\r\n\t--AVISO-IMAGEM: none;\r\n}");
                    System.IO.File.WriteAllText(caminho, text);
                    config.imagemAviso = "none";

                }
                // Only the first ConfiguracoesPortal row is read, so these two flags act as global
                // values; gravarVariaveisCSS writes them to every row. With no row, both stay
                // false.
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand("Select TOP 1 ConPor_StyleExibeAviso, ConPor_StyleExibeAbertura From ConfiguracoesPortal", connection))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                config.exibeAbertura = Convert.ToBoolean(Funcoes.DbNull(dr, "ConPor_StyleExibeAbertura"));
                                config.exibeAviso = Convert.ToBoolean(Funcoes.DbNull(dr, "ConPor_StyleExibeAviso"));
                            }
                        }
                    }
                }
                return config;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Wraps the error with the method name and keeps the original as the inner
                // exception.
                throw new Exception("retornaVariaveisCSS():" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Struct variavelCss
        /// </summary>
        public struct variavelCss
        {
            /// <summary>
            /// nome
            /// </summary>
            public string nome;
            /// <summary>
            /// valor
            /// </summary>
            public string valor;
            /// <summary>
            /// linha
            /// </summary>
            public string linha;
        }

        /// <summary>
        /// Grava as informações do CSS
        /// </summary>
        /// <param name="style"></param>
        /// <returns></returns>
        public static bool gravarVariaveisCSS(objCSS style)
        {
            // This method has no try/catch, so file and database errors reach the caller
            // unwrapped.
            string line, caminho = AppDomain.CurrentDomain.BaseDirectory + "PortalService/css/config.css";
            List<variavelCss> lista = new List<variavelCss>();

            var file = new System.IO.StreamReader(caminho);
            while ((line = file.ReadLine()) != null)
            {
                // Uses the same '--' position and key-length rules as retornaVariaveisCSS, so only
                // lines those rules can name are rewritten.
                if (line.IndexOf("--") > 0)
                {
                    variavelCss var = new variavelCss();
                    // Unlike the reader, the key is trimmed, so trailing spaces before the colon
                    // do not stop the match.
                    var.nome = line.Substring(line.IndexOf("--"), (line.IndexOf(":") - 1)).Trim();

                    switch (var.nome)
                    {
                        case "--MAIN-COLOR":
                            var.valor = style.mainColor;
                            break;
                        case "--BACKGROUND-MENU":
                            var.valor = style.bgMenu;
                            break;
                        case "--BACKGROUND-BODY":
                            var.valor = style.bgBody;
                            break;
                        case "--TOP-MOB-BUTTON-COLOR":
                            var.valor = style.iconMenu;
                            break;
                        case "--BACKGROUND-SEARCH-BUTTON":
                            var.valor = style.bgSearchButton;
                            break;
                        case "--LOGIN-TITLE-COLOR":
                            var.valor = style.loginColor;
                            break;
                        case "--SELECT-MENU-BORDER":
                            var.valor = style.borderMenu;
                            break;
                        case "--MENU-ITEM-COLOR":
                            var.valor = style.menuColor;
                            break;
                        case "--BUTTON-SAVE-COLOR":
                            var.valor = style.buttonSave;
                            break;
                        case "--BUTTON-CANCEL-COLOR":
                            var.valor = style.buttonCancel;
                            break;
                        case "--BOLETO-VENCIDO":
                            var.valor = style.atention;
                            break;
                        case "--SELECT-MENU":
                            var.valor = style.selectMenu;
                            break;
                        case "--IMAGE-LOGO":
                            // Keeps only the part from the last '/' and rebuilds the url:
                            // 'uploads/logo.png' becomes "url('../img/logo.png')". An empty value
                            // is skipped, and a non-empty value without '/' makes Substring throw.
                            if (!string.IsNullOrEmpty(style.imageLogo))
                                var.valor = "url('../img" + style.imageLogo.Substring(style.imageLogo.LastIndexOf("/")).Trim() + "')";
                            break;
                        case "--BACKGROUND-LOGIN":
                            if (!string.IsNullOrEmpty(style.bgLogin))
                                var.valor = "url('../img" + style.bgLogin.Substring(style.bgLogin.LastIndexOf("/")).Trim() + "')";
                            break;
                        case "--BACKGROUND-HOME":
                            if (!string.IsNullOrEmpty(style.bgHome))
                                var.valor = "url('../img" + style.bgHome.Substring(style.bgHome.LastIndexOf("/")).Trim() + "')";
                            break;
                        case "--HEIGTH-LOGO":
                            // The height is stored without its unit and written with 'px'
                            // appended: '30' becomes '30px'.
                            var.valor = style.heigthLogo + "px";
                            break;
                        case "--ABERTURA-IMAGEM":
                            // An image is written only when its flag is on and the value is not
                            // 'none'; otherwise 'none' is written. With the flag off, the image
                            // value is never read, so a null value causes no error.
                            var.valor = (style.exibeAbertura && !style.imagemAbertura.Equals("none")) ? "url('../img" + style.imagemAbertura.Substring(style.imagemAbertura.LastIndexOf("/")).Trim() + "')" : "none";
                            break;
                        case "--AVISO-IMAGEM":
                            var.valor = (style.exibeAviso && !style.imagemAviso.Equals("none")) ? "url('../img" + style.imagemAviso.Substring(style.imagemAviso.LastIndexOf("/")).Trim() + "')" : "none";
                            break;
                        default:
                            // continue skips keys not listed, so those lines are neither collected
                            // nor rewritten.
                            continue;
                    }
                    // linha is the old text from '--' up to but not including ';', for example
                    // '--MAIN-COLOR: #0a0a0a', which is what Replace searches for below.
                    var.linha = line.Substring(line.IndexOf("--"), (line.IndexOf(";") - line.IndexOf("--")));
                    lista.Add(var);
                }
            }
            file.Close();
            string texto = System.IO.File.ReadAllText(caminho);
            foreach (variavelCss item in lista)
            {
                // An item with an empty value keeps its old line, so an empty colour or image
                // leaves the current one in place. Replace changes every occurrence of the exact
                // old text in the file.
                if (!string.IsNullOrEmpty(item.valor))
                    texto = texto.Replace(item.linha, item.nome + ": " + item.valor);
            }
            System.IO.File.WriteAllText(caminho, texto);
            
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                connection.Open();
                using (SqlCommand cmd = new SqlCommand(string.Empty, connection))
                {
                    // There is no WHERE clause, so both flags are set on every ConfiguracoesPortal
                    // row, which matches retornaVariaveisCSS reading them from the first row.
                    cmd.CommandText = string.Format(@"UPDATE
                                            ConfiguracoesPortal SET
                                        ConPor_StyleExibeAbertura = {0}, 
                                        ConPor_StyleExibeAviso = {1}", (style.exibeAbertura ? "1" : "0"), (style.exibeAviso ? "1" : "0"));
                    cmd.ExecuteNonQuery();
                }
            }

            return true;
        }

        /// <summary>
        /// Throws on the first config whose OS settings need a default company that does not exist
        /// in Empresas for its unit. The exception message is just the unit code, for example '12',
        /// so a caller can report which unit failed. Configs with neither flag set are not checked.
        /// </summary>
        public static void validaEmpresaPadrao(List<ConfiguracoesPortal> configs)
        {
            configs.ForEach(config =>
            {
                if (config.empresaPadraoOS || config.abrirOsSemFaturamento)
                {
                    // An empty osEmpresaPadrao is checked as company 0. A non-numeric value makes
                    // Convert.ToInt32 throw a FormatException instead.
                    if (Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "Empresas", string.Format(@"Unidade = {0}
                                        AND CodEmpresa = {1}", config.uniCodigo, Convert.ToInt32(string.IsNullOrEmpty(config.osEmpresaPadrao) ? "0" : config.osEmpresaPadrao)))) <= 0)
                        throw new Exception(config.uniCodigo.ToString());
                }
            });
        }

        /// <summary>
        /// Gravar Configurações Portal
        /// </summary>
        /// <param name="configs"></param>
        /// <returns></returns>
        public static bool gravarConfiguracoes(List<ConfiguracoesPortal> configs)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    SqlTransaction trans;
                    // One transaction covers every config in the list, and all commands below run
                    // on it. An exception leaves Commit unreached, and closing the connection then
                    // rolls the pending work back.
                    trans = con.BeginTransaction(IsolationLevel.ReadUncommitted);
                    // Assigned inside the lambda for each config before the command uses it.
                    string sql;
                    configs.ForEach(c =>
                    {
                        // A positive conPorCodigo updates the existing row by its key. A code of 0
                        // leads to deleting the unit's rows and inserting a new one.
                        if (c.conPorCodigo > 0)
                        {
                            // The UPDATE leaves Uni_Codigo and both ConPor_Style* flags untouched;
                            // gravarVariaveisCSS sets those flags. It writes every ConfigPortal*
                            // switch taken from liberacoesPortal.
                            sql = @"UPDATE ConfiguracoesPortal SET
	                                ConPor_Servidor = @servidor,
	                                ConPor_Email = @email,
	                                ConPor_Nome = @nome,
	                                ConPor_Autentica = @autentica,
	                                ConPor_Usuario = @usuario,
	                                ConPor_Senha = @senha,
	                                ConPor_Porta = @porta,
	                                ConPor_SSL = @ssl,
	                                ConPor_Leitura = @leitura,
	                                ConPor_Copia = @copia,
                                    ConPor_EnviaEmailViagem = @enviaViagem,
                                    ConPor_EmailViagem = @emailViagem,
                                    ConPor_LimitaOs = @limitaOs,
                                    ConPor_BolEntradaConfirmada = @entradaConfirmada,
                                    ConPor_NfsOcultarInfos = @ocultarInfos,
                                    ConPor_NfsOcultarLink = @ocultarLink,
                                    ConPor_BolExibeOriginal = @exibeBoletoOriginal,
                                    ConPor_ExibeAlteracaoCadastro = @exibeAlteracaoCadastro,
                                    ConPor_EmailAlteracaoCadastro = @emailAlteracaoCadastro,
                                    ConPor_EmailSac = @emailSac,
                                    ConPor_ExibeAlteracaoCartao = @exibeAlteracaoCartao,
                                    ConPor_EmailAlteracaoCartao = @emailAlteracaoCartao,
                                    ConPor_ExibeChavesAvisoViagem = @exibeChavesAvisoViagem,
                                    ConPor_EnviarAvisoAberturaOs = @enviarAvisoAberturaOs,
                                    ConPor_EmailOs = @emailOs,
                                    ConPor_ExibirOsFechadas = @exibirOsFechadas,
                                    ConPor_AbrirOsSemFaturamento = @abrirOsSemFaturamento,
                                    ComPor_OsSemTecnico = @ComPor_OsSemTecnico,
                                    ComPor_BolOcultaFormasPgto = @ComPor_BolOcultaFormasPgto,
                                    ComPor_OSEmpresaPadrao = @ComPor_OSEmpresaPadrao,
                                    ComPor_BolAtualizaBoletos = @ComPor_BolAtualizaBoletos,
                                    ComPor_EmpresaPadraoOS = @ComPor_EmpresaPadraoOS,
                                    ConPor_ChaveResidenciaViagem = @ConPor_ChaveResidenciaViagem,
                                    ComPor_PagamentoCartaoAtivo = @ComPor_PagamentoCartaoAtivo,
                                    ConPor_ExibeMensagemAberturaOS = @ConPor_ExibeMensagemAberturaOS,
                                    ConPor_MensagemAberturaOS = @ConPor_MensagemAberturaOS,
                                    ConPor_AlteraFormaPgtoAutomatico = @ConPor_AlteraFormaPgtoAutomatico,
                                    ConPor_MensagemSMSConfirmacaoPgto = @ConPor_MensagemSMSConfirmacaoPgto,
                                    ConPor_AssuntoEmailConfirmacaoPgto = @ConPor_AssuntoEmailConfirmacaoPgto,
                                    ConPor_MensagemEmailConfirmacaoPgto = @ConPor_MensagemEmailConfirmacaoPgto,
                                    ConfigPortalOS = @ConfigPortalOS,
                                    ConfigPortalSAC = @ConfigPortalSAC, 
                                    ConfigPortalNFE = @ConfigPortalNFE, 
                                    ConfigPortalBoleto = @ConfigPortalBoleto,
                                    ConfigPortalViagem = @ConfigPortalViagem,
                                    ConfigPortalEventos = @ConfigPortalEventos, 
                                    ConfigPortalRastreamento = @ConfigPortalRastreamento,
                                    ConfigPortalDadosConta = @ConfigPortalDadosConta,
                                    ConfigPortalCartaoCredito = @ConfigPortalCartaoCredito,
                                    ConfigPortalFoneUtil = @ConfigPortalFoneUtil,
                                    ConfigPortalDocumentoUtil = @ConfigPortalDocumentoUtil,
                                    ConfigPortalListaChave = @ConfigPortalListaChave,
                                    ConfigPortalValidaCartaoCredito = @ConfigPortalValidaCartaoCredito,
                                    ConfigPortalVisualizaFaturaCartaoVencida = @ConfigPortalVisualizaFaturaCartaoVencida
                                WHERE ConPor_Codigo = @codigo";
                        }
                        else
                        {
                            // The INSERT starts both style flags at 0. Among the switches it
                            // writes only ConfigPortalListaChave, ConfigPortalRastreamento,
                            // ConfigPortalValidaCartaoCredito and
                            // ConfigPortalVisualizaFaturaCartaoVencida; the other liberation
                            // columns get no value from this statement.
                            sql = @"INSERT INTO ConfiguracoesPortal 
                                    (
                                        ConPor_Servidor,ConPor_Email,ConPor_Nome,ConPor_Autentica,ConPor_Usuario,ConPor_Senha,ConPor_Porta,ConPor_SSL,ConPor_Leitura,ConPor_Copia, 
                                        Uni_Codigo,ConPor_EnviaEmailViagem,ConPor_EmailViagem,ConPor_LimitaOs, ConPor_BolEntradaConfirmada, ConPor_NfsOcultarInfos, ConPor_NfsOcultarLink,
                                        ConPor_BolExibeOriginal, ConPor_StyleExibeAbertura, ConPor_StyleExibeAviso, ConPor_ExibeAlteracaoCadastro, ConPor_EmailAlteracaoCadastro, ConPor_EmailSac, 
                                        ConPor_ExibeAlteracaoCartao, ConPor_EmailAlteracaoCartao, ConPor_ExibeChavesAvisoViagem, ConPor_EnviarAvisoAberturaOs , ConPor_EmailOs, 
                                        ConPor_ExibirOsFechadas, ConPor_AbrirOsSemFaturamento, ComPor_OsSemTecnico, ComPor_BolOcultaFormasPgto, ComPor_OSEmpresaPadrao,ComPor_BolAtualizaBoletos, ComPor_EmpresaPadraoOS,
                                        ConPor_AlteraFormaPgtoAutomatico, ConPor_ChaveResidenciaViagem,
                                        ComPor_PagamentoCartaoAtivo,
                                        ConPor_ExibeMensagemAberturaOS, ConPor_MensagemAberturaOS, ConPor_MensagemSMSConfirmacaoPgto, ConPor_AssuntoEmailConfirmacaoPgto, ConPor_MensagemEmailConfirmacaoPgto,
                                        ConfigPortalListaChave, ConfigPortalRastreamento, ConfigPortalValidaCartaoCredito, ConfigPortalVisualizaFaturaCartaoVencida
                                    )
                                   VALUES 
                                    (
                                        @servidor, @email, @nome, @autentica, @usuario, @senha, @porta, @ssl, @leitura, @copia,
                                        @unidade, @enviaViagem, @emailViagem,@limitaOs, @entradaConfirmada, @ocultarInfos, 
                                        @ocultarLink,@exibeBoletoOriginal, 0, 0, @exibeAlteracaoCadastro, @emailAlteracaoCadastro, @emailSac,
                                        @exibeAlteracaoCartao, @emailAlteracaoCartao, @exibeChavesAvisoViagem, @enviarAvisoAberturaOs, @emailOs, 
                                        @exibirOsFechadas, @abrirOsSemFaturamento, @ComPor_OsSemTecnico, @ComPor_BolOcultaFormasPgto, @ComPor_OSEmpresaPadrao, @ComPor_BolAtualizaBoletos, @ComPor_EmpresaPadraoOS,
                                        @ConPor_AlteraFormaPgtoAutomatico, @ConPor_ChaveResidenciaViagem,
                                        @ComPor_PagamentoCartaoAtivo,
                                        @ConPor_ExibeMensagemAberturaOS, @ConPor_MensagemAberturaOS, @ConPor_MensagemSMSConfirmacaoPgto, @ConPor_AssuntoEmailConfirmacaoPgto, @ConPor_MensagemEmailConfirmacaoPgto,
                                        @ConfigPortalListaChave, @ConfigPortalRastreamento, @ConfigPortalValidaCartaoCredito, @ConfigPortalVisualizaFaturaCartaoVencida
                                   )";
                        }
                        // One command, bound to the shared transaction, serves every statement for
                        // this config.
                        using (SqlCommand cmd = new SqlCommand(string.Empty, con, trans))
                        {
                            // AdicionaMensagemPgtoCartaoPortal receives this transaction-bound
                            // command before any parameter is added.
                            AtualizaBancoScripts.AdicionaMensagemPgtoCartaoPortal(cmd);
                            cmd.Parameters.Add("@servidor", SqlDbType.NVarChar).Value = c.servidorSmtp;
                            cmd.Parameters.Add("@email", SqlDbType.NVarChar).Value = c.email;
                            cmd.Parameters.Add("@nome", SqlDbType.NVarChar).Value = c.nome;
                            cmd.Parameters.Add("@autentica", SqlDbType.Bit).Value = c.autentica;
                            cmd.Parameters.Add("@usuario", SqlDbType.NVarChar).Value = c.usuario;
                            // The password is encrypted here, mirroring the decryption in the read
                            // methods.
                            cmd.Parameters.Add("@senha", SqlDbType.NVarChar).Value = Funcoes.CriptografaSenha(c.senha);
                            cmd.Parameters.Add("@porta", SqlDbType.NVarChar).Value = c.porta;
                            cmd.Parameters.Add("@ssl", SqlDbType.Int).Value = c.ssl;
                            cmd.Parameters.Add("@leitura", SqlDbType.Bit).Value = c.leitura;
                            cmd.Parameters.Add("@copia", SqlDbType.Bit).Value = c.copia;
                            cmd.Parameters.Add("@enviaViagem", SqlDbType.Bit).Value = c.enviaEmailViagem;
                            cmd.Parameters.Add("@emailViagem", SqlDbType.NVarChar).Value = c.emailViagem;
                            cmd.Parameters.Add("@limitaOs", SqlDbType.Bit).Value = c.limitaOs;
                            cmd.Parameters.Add("@entradaConfirmada", SqlDbType.Bit).Value = c.bolEntradaConfirmada;
                            cmd.Parameters.Add("@ocultarInfos", SqlDbType.Bit).Value = c.nfsOcultarInfos;
                            cmd.Parameters.Add("@ocultarLink", SqlDbType.Bit).Value = c.nfsOcultarLink;
                            cmd.Parameters.Add("@exibeBoletoOriginal", SqlDbType.Bit).Value = c.bolExibeOriginal;
                            // @codigo is added only for updates. Parameters a statement does not
                            // reference are sent to the server but have no effect.
                            if (c.conPorCodigo > 0)
                                cmd.Parameters.Add("@codigo", SqlDbType.Int).Value = c.conPorCodigo;
                            cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = c.uniCodigo;
                            cmd.Parameters.Add("@exibeAlteracaoCadastro", SqlDbType.Bit).Value = c.exibeAlteracaoCadastro;
                            // Null texts for these e-mail fields are sent as empty strings.
                            cmd.Parameters.Add("@emailAlteracaoCadastro", SqlDbType.NVarChar).Value = c.emailAlteracaoCadastro == null ? "" : c.emailAlteracaoCadastro;
                            cmd.Parameters.Add("@emailSac", SqlDbType.NVarChar).Value = c.emailSac == null ? "" : c.emailSac;
                            cmd.Parameters.Add("@exibeAlteracaoCartao", SqlDbType.Bit).Value = c.exibeAlteracaoCartao;
                            cmd.Parameters.Add("@emailAlteracaoCartao", SqlDbType.NVarChar).Value = c.emailAlteracaoCartao == null ? "" : c.emailAlteracaoCartao;
                            cmd.Parameters.Add("@exibeChavesAvisoViagem", SqlDbType.Bit).Value = c.exibeChavesAvisoViagem;
                            cmd.Parameters.Add("@enviarAvisoAberturaOs", SqlDbType.Bit).Value = c.enviarAvisoAberturaOs;
                            cmd.Parameters.Add("@emailOs", SqlDbType.NVarChar).Value = c.emailOs;
                            cmd.Parameters.Add("@exibirOsFechadas", SqlDbType.Bit).Value = c.exibirOsFechadas;
                            cmd.Parameters.Add("@abrirOsSemFaturamento", SqlDbType.Bit).Value = c.abrirOsSemFaturamento;
                            cmd.Parameters.Add("@ComPor_OsSemTecnico", SqlDbType.Bit).Value = c.osSemTecnico;
                            cmd.Parameters.Add("@ComPor_BolOcultaFormasPgto", SqlDbType.Bit).Value = c.bolOcultaFormasPgto;
                            cmd.Parameters.Add("@ComPor_OSEmpresaPadrao", SqlDbType.NVarChar).Value = c.osEmpresaPadrao;
                            cmd.Parameters.Add("@ComPor_BolAtualizaBoletos", SqlDbType.Bit).Value = c.bolAtualizaBoletos;
                            cmd.Parameters.Add("@ComPor_EmpresaPadraoOS", SqlDbType.Bit).Value = c.empresaPadraoOS;
                            cmd.Parameters.Add("@ConPor_ChaveResidenciaViagem", SqlDbType.Bit).Value = c.chaveResidencia;
                            cmd.Parameters.Add("@ComPor_PagamentoCartaoAtivo", SqlDbType.Bit).Value = c.pagamentoCartaoAtivo;
                            cmd.Parameters.Add("@ConPor_ExibeMensagemAberturaOS", SqlDbType.Bit).Value = c.exibeMensagemAbrirOs;
                            cmd.Parameters.Add("@ConPor_MensagemAberturaOS", SqlDbType.NVarChar).Value = c.mensagemAberturaOs ?? string.Empty;
                            cmd.Parameters.Add("@ConPor_AlteraFormaPgtoAutomatico", SqlDbType.Bit).Value = c.atualizaAutomaticoCartao;
                            cmd.Parameters.Add("@ConPor_MensagemSMSConfirmacaoPgto", SqlDbType.NVarChar).Value = c.mensagemSMSConfirmacaoPgto ?? string.Empty;
                            cmd.Parameters.Add("@ConPor_AssuntoEmailConfirmacaoPgto", SqlDbType.NVarChar).Value = c.assuntoEmailConfirmacaoPgto ?? string.Empty;
                            cmd.Parameters.Add("@ConPor_MensagemEmailConfirmacaoPgto", SqlDbType.NVarChar).Value = c.mensagemEmailConfirmacaoPgto ?? string.Empty;
                            // Each liberation switch is sent as 1 or 0 in an NVarChar parameter.
                            cmd.Parameters.Add("@ConfigPortalOS", SqlDbType.NVarChar).Value = (c.liberacoesPortal.os ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalSAC", SqlDbType.NVarChar).Value = (c.liberacoesPortal.sac ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalNFE", SqlDbType.NVarChar).Value = (c.liberacoesPortal.notaFiscal ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalBoleto", SqlDbType.NVarChar).Value = (c.liberacoesPortal.boleto ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalViagem", SqlDbType.NVarChar).Value = (c.liberacoesPortal.viagem ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalEventos", SqlDbType.NVarChar).Value = (c.liberacoesPortal.monitoramento ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalRastreamento", SqlDbType.NVarChar).Value = (c.liberacoesPortal.rastreamento ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalDadosConta", SqlDbType.NVarChar).Value = (c.liberacoesPortal.dadosConta ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalCartaoCredito", SqlDbType.NVarChar).Value = (c.liberacoesPortal.cartao ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalFoneUtil", SqlDbType.NVarChar).Value = (c.liberacoesPortal.telefonesUteis ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalDocumentoUtil", SqlDbType.NVarChar).Value = (c.liberacoesPortal.documentosUteis ? 1 : 0);
                            cmd.Parameters.Add("@ConfigPortalListaChave", SqlDbType.Bit).Value = c.enviaListaChave;
                            cmd.Parameters.Add("@ConfigPortalValidaCartaoCredito", SqlDbType.Bit).Value = c.validaCartaoCredito;
                            cmd.Parameters.Add("@ConfigPortalVisualizaFaturaCartaoVencida", SqlDbType.Bit).Value = c.visualizaFaturaCartaoVencida;
                            // For a new row, the unit's existing rows are deleted first, so the
                            // unit ends with exactly one ConfiguracoesPortal row after the insert.
                            if (c.conPorCodigo == 0)
                            {
                                cmd.CommandText = "DELETE FROM ConfiguracoesPortal WHERE Uni_Codigo = @unidade";
                                cmd.ExecuteNonQuery();
                            }
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                            // The unit's "do not update" list is always cleared. It is rebuilt
                            // only when bolAtualizaBoletos is true and a list is present.
                            cmd.CommandText = "DELETE FROM ConfiguracoesPortalFormasPagtoNaoAtualiza WHERE Unidade = @unidade";
                            cmd.ExecuteNonQuery();
                            if (c.bolAtualizaBoletos && c.formasPagamentoNaoAtualiza != null)
                            {
                                c.formasPagamentoNaoAtualiza.ForEach(fp =>
                                {
                                    // Parameters.Clear drops every earlier parameter, so @unidade
                                    // is added again here. The DELETE that follows the loop
                                    // depends on that re-added @unidade.
                                    cmd.Parameters.Clear();
                                    cmd.CommandText = "INSERT INTO ConfiguracoesPortalFormasPagtoNaoAtualiza (Unidade, CodFormaPagto) VALUES (@unidade, @CodFormaPagto)";
                                    cmd.Parameters.AddWithValue("@CodFormaPagto", fp.codigo);
                                    cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = c.uniCodigo;
                                    cmd.ExecuteNonQuery();
                                });
                            }
                            // Same clear-then-rebuild rule for hidden forms, gated by
                            // bolOcultaFormasPgto.
                            cmd.CommandText = "DELETE FROM ConfiguracoesPortalFormasPagto WHERE Unidade = @unidade";
                            cmd.ExecuteNonQuery();
                            if (c.bolOcultaFormasPgto && c.formasPagamentoOcultas != null)
                            {
                                c.formasPagamentoOcultas.ForEach(fp =>
                                {
                                    cmd.Parameters.Clear();
                                    cmd.CommandText = "INSERT INTO ConfiguracoesPortalFormasPagto (Unidade, CodFormaPagto) VALUES (@unidade, @CodFormaPagto)";
                                    cmd.Parameters.AddWithValue("@CodFormaPagto", fp.codigo);
                                    cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = c.uniCodigo;
                                    cmd.ExecuteNonQuery();
                                });
                            }
                        }
                    });
                    // Commit runs only after every config and its lists have been written.
                    trans.Commit();
                    trans.Dispose();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Grava acesso de cliente
        /// </summary>
        /// <param name="cliente"></param>
        public static void gravarLogLogin(Int64 cliente)
        {
            // Adds one row per call, timestamped by the database server's GetDate rather than the
            // web server's clock.
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("INSERT INTO LogAcessoPortal (Cliente, DataLogin) VALUES (@cli, GetDate())", con))
                {
                    cmd.Parameters.AddWithValue("@cli", cliente);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reseta as informações no arquivo CSS
        /// </summary>
        /// <returns></returns>
        public static bool resetVariaveisCSS()
        {
            // Overwrites config.css with resetConfig.css from the same folder. The two flags in
            // ConfiguracoesPortal are not reset, and the next retornaVariaveisCSS appends any
            // property the reset file lacks.
            string caminho = AppDomain.CurrentDomain.BaseDirectory + "PortalService/css/config.css";
            string text = System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "PortalService/css/resetConfig.css");
            System.IO.File.WriteAllText(caminho, text);
            return true;
        }

        /// <summary>
        ///  Struct TelefoneUtil
        /// </summary>
        public struct TelefoneUtil
        {
            /// <summary>
            ///  Descrição
            /// </summary>
            public string descricao;
            /// <summary>
            ///  telefone
            /// </summary>
            public string telefone;
            /// <summary>
            /// Unidade
            /// </summary>
            public string unidade;
        }

        /// <summary>
        /// Grava novo Telefone Portal
        /// </summary>
        /// <param name="descricao"></param>
        /// <param name="telefone"></param>
        /// <param name="unidade"></param>
        /// <param name="excluir"></param>
        /// <returns></returns>
        public static bool gravarNovoTelefone(string descricao, string telefone, int unidade, bool excluir)
        {
            try
            {
                string sql = string.Empty;
                // excluir chooses between delete and insert. Both statements use the same three
                // parameters.
                if (!excluir)
                    sql = "INSERT INTO TelefonesUteisPortal (Descricao, Telefone, Unidade) VALUES (@des, @tel, @uni)";
                else
                    sql = @"DELETE FROM TelefonesUteisPortal WHERE descricao = @des AND telefone = @tel AND ISNULL(unidade,0) = @uni";

                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        cmd.Parameters.Add("@des", SqlDbType.NVarChar).Value = descricao;
                        cmd.Parameters.Add("@tel", SqlDbType.NVarChar).Value = telefone;
                        // The unit number is sent as an NVarChar parameter holding the int.
                        cmd.Parameters.Add("@uni", SqlDbType.NVarChar).Value = unidade;
                        cmd.ExecuteNonQuery();
                        // Returns true even when the delete matched no row.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Struct FormaPagamentoBloqueto
        /// </summary>
        public struct FormaPagamentoBloqueto
        {
            /// <summary>
            /// Código
            /// </summary>
            public int codigo;
            /// <summary>
            /// Descricao
            /// </summary>
            public string descricao;
            /// <summary>
            /// Unidade
            /// </summary>
            public int unidade;
        }

        /// <summary>
        /// Busca formas de pagamento
        /// </summary>
        /// <returns></returns>
        public static List<FormaPagamentoBloqueto> buscaFormasPagamento()
        {
            try
            {
                List<FormaPagamentoBloqueto> lista = new List<FormaPagamentoBloqueto>();
                // Returns only forms with a non-empty Bloqueto that are not inactive, where a NULL
                // Inativa counts as active. unidade stays 0 on each item.
                string sql = @"SELECT CodFormaPagto, FormaPagto FROM FormasPagto WHERE ISNULL(Bloqueto,'') <> '' AND ISNULL(Inativa,0) = 0";
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                FormaPagamentoBloqueto fp = new FormaPagamentoBloqueto();
                                fp.codigo = dr["CodFormaPagto"].DefaultInt(0);
                                fp.descricao = dr["FormaPagto"].ToString();
                                lista.Add(fp);
                            }
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Busca formas de pagamento Oculta
        /// </summary>
        /// <param name="unidade"></param>
        /// <returns></returns>
        public static List<FormaPagamentoBloqueto> buscaFormasPagamentoOcultas(int unidade = 0)
        {
            try
            {
                List<FormaPagamentoBloqueto> lista = new List<FormaPagamentoBloqueto>();
                // A unidade of 0 drops the WHERE and returns the hidden forms of all units, each
                // tagged with its unit. The INNER JOIN leaves out hidden codes that no longer
                // exist in FormasPagto.
                string sql = @"SELECT cp.CodFormaPagto, cp.Unidade , fp.FormaPagto
                                    FROM ConfiguracoesPortalFormasPagto cp 
                                    INNER JOIN FormasPagto fp ON (fp.CodFormaPagto = cp.CodFormaPagto)"
                                    + (unidade == 0 ? "" : $" WHERE Unidade = {unidade}");
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                FormaPagamentoBloqueto fp = new FormaPagamentoBloqueto();
                                fp.codigo = dr["CodFormaPagto"].DefaultInt(0);
                                fp.descricao = dr["FormaPagto"].ToString();
                                fp.unidade = dr["Unidade"].DefaultInt(0);
                                lista.Add(fp);
                            }
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Busca formas pagamento Não Atualiza
        /// </summary>
        /// <param name="unidade"></param>
        /// <returns></returns>
        public static List<FormaPagamentoBloqueto> buscaFormasPagamentoNaoAtualiza(int unidade = 0)
        {
            try
            {
                List<FormaPagamentoBloqueto> lista = new List<FormaPagamentoBloqueto>();
                // Same rules as buscaFormasPagamentoOcultas, applied to the "do not update" table.
                string sql = @"SELECT cp.CodFormaPagto, cp.Unidade , fp.FormaPagto
                                    FROM ConfiguracoesPortalFormasPagtoNaoAtualiza cp 
                                    INNER JOIN FormasPagto fp ON (fp.CodFormaPagto = cp.CodFormaPagto)"
                                    + (unidade == 0 ? "" : $" WHERE Unidade = {unidade}");
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                FormaPagamentoBloqueto fp = new FormaPagamentoBloqueto();
                                fp.codigo = dr["CodFormaPagto"].DefaultInt(0);
                                fp.descricao = dr["FormaPagto"].ToString();
                                fp.unidade = dr["Unidade"].DefaultInt(0);
                                lista.Add(fp);
                            }
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Busca informações para página de Acessos
        /// </summary>
        /// <param name="filtro"></param>
        /// <returns></returns>
        public static Acessos retornaAcessos(string filtro = "")
        {
            try
            {
                Acessos acesso = new Acessos();

                // Style 112 renders dates as yyyymmdd, so equal strings mean the same calendar day
                // by the database server's clock.
                acesso.hoje = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "LogAcessoPortal", "CONVERT(varchar, DataLogin,112) = CONVERT(varchar, GETDATE(),112)"));
                acesso.ontem = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "LogAcessoPortal", "CONVERT(varchar, DataLogin,112) = CONVERT(varchar, DATEADD(DAY, -1, GETDATE()),112)"));
                // The first six characters, yyyymm, compare whole months. The previous month comes
                // from DATEADD(MONTH, -1), so in January it counts the prior December.
                acesso.mes = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "LogAcessoPortal", "SUBSTRING(CONVERT(CHAR(8),DataLogin,112),1,6) = SUBSTRING(CONVERT(CHAR(8),getDate(),112),1,6)"));
                acesso.anterior = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "LogAcessoPortal", "SUBSTRING(CONVERT(CHAR(8),DataLogin,112),1,6) = SUBSTRING(CONVERT(CHAR(8),DATEADD(MONTH, -1, GETDATE()),112),1,6)"));
                // Covers logins from one month ago to today; retornaAcessosPeriodo explains how
                // the end day is bounded.
                acesso.periodo = retornaAcessosPeriodo(System.DateTime.Now.AddMonths(-1), System.DateTime.Now);
                acesso.ultimos = new List<ClienteLogAcesso>();
                acesso.clientes = new List<ClienteLogAcesso>();

                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand("", con))
                    {
                        // The 30 most recent logins with customer names. The INNER JOIN leaves out
                        // logins whose customer is not in Clientes.
                        cmd.CommandText = @"SELECT TOP 30 l.Cliente , l.DataLogin, c.Nome 
                                            FROM LogAcessoPortal l
                                            INNER JOIN Clientes c ON (l.Cliente = c.CodCliente)
                                            ORDER BY DataLogin DESC";

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                ClienteLogAcesso cla = new ClienteLogAcesso();
                                cla.codigo = Convert.ToInt32(dr["Cliente"]);
                                cla.nome = dr["Nome"].ToString();
                                cla.dataHora = Convert.ToDateTime(dr["DataLogin"]);
                                acesso.ultimos.Add(cla);
                            }
                        }
                    }
                    // Reuses this open connection, so listarLogCLiente does not open its own. The
                    // empty filter lists every customer.
                    acesso.clientes = listarLogCLiente("", con);
                }


                return acesso;
            }
            catch (Exception ex)
            {
                // Unlike the other readers, this catch does not log; it rethrows a new Exception
                // with only the message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Busca listagem de acessos de período
        /// </summary>
        /// <param name="dataIni"></param>
        /// <param name="dataFim"></param>
        /// <returns></returns>
        public static List<ClienteLogAcesso> retornaAcessosPeriodo(DateTime dataIni, DateTime dataFim)
        {
            try
            {
                List<ClienteLogAcesso> periodo = new List<ClienteLogAcesso>();

                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand("", con))
                    {
                        // Both bounds are formatted as dates without a time. The range therefore
                        // runs from midnight of dataIni to midnight at the start of dataFim, and
                        // logins later on the dataFim day fall outside it.
                        cmd.CommandText = @"
                            SELECT l.Cliente , l.DataLogin, c.Nome 
                            FROM LogAcessoPortal l
                            INNER JOIN Clientes c ON (l.Cliente = c.CodCliente)
                            WHERE 
                                l.DataLogin BETWEEN '" + dataIni.ToString("yyyy-MM-dd") + "' AND '" + dataFim.ToString("yyyy-MM-dd") + @"'
                                ORDER BY l.DataLogin DESC;";

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                ClienteLogAcesso cla = new ClienteLogAcesso();
                                cla.codigo = Convert.ToInt32(dr["Cliente"]);
                                cla.nome = dr["Nome"].ToString();
                                cla.dataHora = Convert.ToDateTime(dr["DataLogin"]);
                                periodo.Add(cla);
                            }
                        }
                    }
                }

                return periodo;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Lista de acesso do cliente
        /// </summary>
        /// <returns></returns>
        public static List<ClienteLogAcesso> listarLogCLiente(string filtro, SqlConnection con)
        {
            // A null connection makes the method open its own. A connection passed in must already
            // be open and is left open for the caller.
            if (con == null)
            {
                con = new SqlConnection(Funcoes.ConnString(false));
                con.Open();
            }

            try
            {
                List<ClienteLogAcesso> lista = new List<ClienteLogAcesso>();
                using (SqlCommand cmd = new SqlCommand("", con))
                {
                    // Returns one row per customer, with the login count in column c and the
                    // latest DataLogin. The filter matches any name or client code containing the
                    // text, so '' matches all.
                    cmd.CommandText = @"SELECT l.Cliente , c.Nome, COUNT(1) c,  MAX(DataLogin) DataLogin
                                            FROM LogAcessoPortal l
                                            INNER JOIN Clientes c ON (l.Cliente = c.CodCliente)
                                            WHERE c.Nome LIKE '%' + @filtro + '%' OR l.Cliente LIKE '%' + @filtro + '%'
                                            GROUP BY l.Cliente, c.Nome
                                            ORDER BY c.Nome";
                    // A null filter is sent as an empty string, which lists every customer.
                    cmd.Parameters.AddWithValue("@filtro", filtro ?? "");

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ClienteLogAcesso cla = new ClienteLogAcesso();
                            cla.codigo = Convert.ToInt32(dr["Cliente"]);
                            cla.nome = dr["Nome"].ToString();
                            cla.contador = Convert.ToInt32(dr["c"]);
                            cla.dataHora = Convert.ToDateTime(dr["DataLogin"]);
                            lista.Add(cla);
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }
        
        /// <summary>
        /// Struct UnidadePortal
        /// </summary>
        public struct UnidadePortal
        {
            public int codigoUnidade;
            public string nomeUnidade;
            public string enderecoExterno;
            public string enderecoInterno;
        }

        /// <summary>
        /// Struct ArquivosUteis
        /// </summary>
        public struct ArquivosUteis
        {
            public string nome;
            public string extencao;
            public bool armazenadoS3;
        }

        /// <summary>
        /// Struct UnidadesArquivos
        /// </summary>
        public struct UnidadesArquivos
        {
            public int unidade;
            public string descricao;
            public List<ArquivosUteis> arrArquivosUteisPortal;
        }

        /// <summary>
        /// Struct UtilidadesResult
        /// </summary>
        public struct UtilidadesResult
        {
            public List<ArquivosUteis> arquivosUteis;
            public List<TelefoneUtil> telefonesUteis;
        }

        public static LinksRedesSociais BuscaRedesSociaisPadrao()
        {
            try
            {
                // Runs before the query, which filters on the Unidade column.
                AtualizaBancoScripts.AdicionarColunaConfigPortalLinksRedesSociaisUnidade();
                LinksRedesSociais retorno = new LinksRedesSociais();

                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();

                    using (SqlCommand cmd = new SqlCommand("", con))
                    {
                        // The default links are the row whose Unidade is NULL.
                        cmd.CommandText = @"SELECT
                            ConPorLinkFacebook,
                            ConPorLinkWhatsapp,
                            ConPorLinkInstagram,
                            ConPorLinkTelegram,
                            ConPorLinkLinkedin,
                            ConPorLinkTiktok,
                            ConPorLinkYoutube,
                            ConPorPhone,
                            Unidade
                        FROM ConfiguracoesPortalLinksRedesSociais
                        WHERE Unidade IS NULL";

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // With no default row, the struct comes back with null strings and
                            // codUnidade 0.
                            if (dr.Read())
                            {
                                retorno.facebook = dr["ConPorLinkFacebook"].DefaultString("");
                                retorno.whatsapp = dr["ConPorLinkWhatsapp"].DefaultString("");
                                retorno.instagram = dr["ConPorLinkInstagram"].DefaultString("");
                                retorno.telegram = dr["ConPorLinkTelegram"].DefaultString("");
                                retorno.linkedin = dr["ConPorLinkLinkedin"].DefaultString("");
                                retorno.tiktok = dr["ConPorLinkTiktok"].DefaultString("");
                                retorno.youtube = dr["ConPorLinkYoutube"].DefaultString("");
                                retorno.phone = dr["ConPorPhone"].DefaultString("");
                                // A NULL Unidade becomes 0 through DefaultInt.
                                retorno.codUnidade = dr["Unidade"].DefaultInt(0);
                            }
                        }
                    }
                }
                return retorno;
            }
            catch (Exception ex)
            {
                // When the error mentions the table and AdicionarTabelaLinksRedesSociaisPortal
                // reports success, the read starts over. Otherwise a new Exception with only the
                // message is thrown.
                if (ex.Message.Contains("ConfiguracoesPortalLinksRedesSociais") &&
                    AtualizaBancoScripts.AdicionarTabelaLinksRedesSociaisPortal())
                {
                    return BuscaRedesSociaisPadrao();
                }
                throw new Exception(ex.Message);
            }
        }

        public static LinksRedesSociais BuscaRedesSociaisUnidade(int codUnidade)
        {
            try
            {
                AtualizaBancoScripts.AdicionarColunaConfigPortalLinksRedesSociaisUnidade();
                LinksRedesSociais retorno = new LinksRedesSociais();

                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();

                    using (SqlCommand cmd = new SqlCommand("", con))
                    {
                        // Selects only the given unit's row. A unit without its own row gets an
                        // empty struct, not the default links.
                        cmd.CommandText = $@"SELECT
                            ConPorLinkFacebook,
                            ConPorLinkWhatsapp,
                            ConPorLinkInstagram,
                            ConPorLinkTelegram,
                            ConPorLinkLinkedin,
                            ConPorLinkTiktok,
                            ConPorLinkYoutube,
                            ConPorPhone,
                            Unidade
                        FROM ConfiguracoesPortalLinksRedesSociais
                        WHERE Unidade = {codUnidade}";

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                retorno.facebook = dr["ConPorLinkFacebook"].DefaultString("");
                                retorno.whatsapp = dr["ConPorLinkWhatsapp"].DefaultString("");
                                retorno.instagram = dr["ConPorLinkInstagram"].DefaultString("");
                                retorno.telegram = dr["ConPorLinkTelegram"].DefaultString("");
                                retorno.linkedin = dr["ConPorLinkLinkedin"].DefaultString("");
                                retorno.tiktok = dr["ConPorLinkTiktok"].DefaultString("");
                                retorno.youtube = dr["ConPorLinkYoutube"].DefaultString("");
                                retorno.phone = dr["ConPorPhone"].DefaultString("");
                                retorno.codUnidade = dr["Unidade"].DefaultInt(0);
                            }
                        }
                    }
                }
                return retorno;
            }
            catch (Exception ex)
            {
                // Same retry rule as BuscaRedesSociaisPadrao, repeated with the same unit code.
                if (ex.Message.Contains("ConfiguracoesPortalLinksRedesSociais") &&
                    AtualizaBancoScripts.AdicionarTabelaLinksRedesSociaisPortal())
                {
                    return BuscaRedesSociaisUnidade(codUnidade);
                }
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Struct LinksRedesSociais
        /// </summary>
        public struct LinksRedesSociais
        {
            public string whatsapp;
            public string linkedin;
            public string instagram;
            public string facebook;
            public string tiktok;
            public string youtube;
            public string telegram;
            public string phone;
            /// <summary>
            /// 0 when the stored Unidade is NULL, which is the case for the default links.
            /// </summary>
            public int codUnidade;
        }

        /// <summary>
        /// Inserts or updates the links row for codUnidade and returns the input struct unchanged.
        /// </summary>
        public static LinksRedesSociais SalvaLinksRedesSociais([System.Web.Http.FromBody] LinksRedesSociais linksRedesSociais)
        { 
            try
            { 
                AtualizaBancoScripts.AdicionarColunaConfigPortalLinksRedesSociaisUnidade();

                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    
                    // Counts the existing rows for the unit to choose between UPDATE and INSERT.
                    // The count and the write are separate statements with no transaction between
                    // them.
                    using (SqlCommand cmdCheck = new SqlCommand(@"SELECT COUNT(1) FROM ConfiguracoesPortalLinksRedesSociais WHERE Unidade = @codUnidade", con))
                    {
                        cmdCheck.Parameters.Add("@codUnidade", SqlDbType.Int).Value = linksRedesSociais.codUnidade;

                        string sql;
                        // COUNT returns an int, so the cast matches the value ExecuteScalar
                        // returns.
                        if ((int)cmdCheck.ExecuteScalar() > 0)
                        {
                            sql = @"UPDATE ConfiguracoesPortalLinksRedesSociais
                            SET
                                ConPorLinkFacebook = @facebook,
                                ConPorLinkWhatsapp = @whatsapp,
                                ConPorLinkInstagram = @instagram,
                                ConPorLinkTelegram = @telegram,
                                ConPorLinkLinkedin = @linkedin,
                                ConPorLinkTiktok = @tiktok,
                                ConPorLinkYoutube = @youtube,
                                ConPorPhone = @phone
                            WHERE Unidade = @codUnidade";
                        }
                        else
                        {
                            sql = @"INSERT INTO ConfiguracoesPortalLinksRedesSociais (
                                ConPorLinkFacebook,
                                ConPorLinkWhatsapp,
                                ConPorLinkInstagram,
                                ConPorLinkTelegram,
                                ConPorLinkLinkedin,
                                ConPorLinkTiktok,
                                ConPorLinkYoutube,
                                ConPorPhone,
                                Unidade
                            ) VALUES (
                                @facebook,
                                @whatsapp,
                                @instagram,
                                @telegram,
                                @linkedin,
                                @tiktok,
                                @youtube,
                                @phone,
                                @codUnidade
                            )";
                        }
                        
                        using (SqlCommand cmd = new SqlCommand(sql, con))
                        {
                            // Null links are stored as empty strings, so a later read returns ""
                            // rather than null.
                            cmd.Parameters.Add("@facebook", SqlDbType.NVarChar).Value = linksRedesSociais.facebook ?? "";
                            cmd.Parameters.Add("@whatsapp", SqlDbType.NVarChar).Value = linksRedesSociais.whatsapp ?? "";
                            cmd.Parameters.Add("@instagram", SqlDbType.NVarChar).Value = linksRedesSociais.instagram ?? "";
                            cmd.Parameters.Add("@telegram", SqlDbType.NVarChar).Value = linksRedesSociais.telegram ?? "";
                            cmd.Parameters.Add("@linkedin", SqlDbType.NVarChar).Value = linksRedesSociais.linkedin ?? "";
                            cmd.Parameters.Add("@tiktok", SqlDbType.NVarChar).Value = linksRedesSociais.tiktok ?? "";
                            cmd.Parameters.Add("@youtube", SqlDbType.NVarChar).Value = linksRedesSociais.youtube ?? "";
                            cmd.Parameters.Add("@phone", SqlDbType.NVarChar).Value = linksRedesSociais.phone ?? "";
                            cmd.Parameters.Add("@codUnidade", SqlDbType.Int).Value = linksRedesSociais.codUnidade;
                            
                            cmd.ExecuteNonQuery();
                        }
                    }

                    return linksRedesSociais;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
