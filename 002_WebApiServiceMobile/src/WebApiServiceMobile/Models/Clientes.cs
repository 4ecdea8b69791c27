/*
 * Serves as the data layer behind the client portal and the mobile API. Each static method opens
 * its own SqlConnection, runs SQL against Clientes and related tables, and maps rows into a
 * Clientes instance or into the nested structs that controllers return. The portal loaders
 * (RetornaClientePortal, BuscarClientePortal) work in stages: they read one joined row, chain
 * helper lookups for services, addresses, feature switches and cards, and then reuse the same
 * command for monitoring data and contacts once the reader has closed. Writes cover registration
 * data, passwords and card data; card number and security code are encrypted on write and masked
 * on read. Several loaders catch errors whose text names a missing column, run a schema script
 * from AtualizaBancoScripts and call themselves again, and the async methods at the end read
 * portal contact accounts through Dapper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WebApiServiceMobile.Models.PortalDoCliente;
using FluorineFx;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using System.Diagnostics;
using System.Text.RegularExpressions;
using WebApiServiceMobile.Handlers;
using GeradorRelatorios;
using WebApiServiceMobile.Models.Util;
using Dapper;
using System.Reflection;
using WebApiServiceMobile.Enums;
using WebApiServiceMobile.Controllers;
using MyApp;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// FluorineFx attribute that registers the class as a remoting service.
    /// </summary>
    [RemotingService()]
    public class Clientes
    {
        /// <summary>
        /// Client code, the key that most queries below filter on; it stays 0 when a loader finds
        /// no row, because the fields are assigned only inside the HasRows branch.
        /// </summary>
        public int codCliente;
        public string nomeCliente;
        public string fantasia;
        /// <summary>
        /// Body text that AtualizarCliente sends in its notification e-mail after the update
        /// commits; the caller fills it in and nothing here reads it from the database.
        /// </summary>
        public string textoEmail;
        /// <summary>
        /// Loaded through ISNULL(primeiroFaturamento, getDate()), so a client without a first
        /// billing date gets the query's current time; its month and year decide
        /// exibeAberturaPortal.
        /// </summary>
        public DateTime primeiroFaturamento;
        public DateTime terminoContrato;
        public bool faturaLote;
        public int empresa;
        public int unidade;
        public string listaChaves;
        public int diaVencimento;
        public string numContrato;
        public decimal valorNF;
        public decimal valorMonitoramento;
        public decimal valorComodato;
        public decimal valorMensal;
        public List<V2.Cliente.ProdutosInstalados> itensInstalados;
        public List<ServicosAdicionais> servicosContratados;
        public List<ServicosAdicionaisPortal> servicosContratadosPortal;
        public List<ContasReceber> contasReceber;
        public List<ContatoCliente> contatos;
        /// <summary>
        /// ConsultarCliente stores the decrypted password here; the SENHAONLINE column holds the
        /// CriptografaSenha form.
        /// </summary>
        public string senhaOnline;
        public string modalidade;
        public string email;
        public string telefone1;
        public string telefone2;
        public string celular;
        /// <summary>
        /// Read from the TÉCNICO column by the portal loaders.
        /// </summary>
        public int codTecnico;
        public string modLiberados;
        public int ossAtrasadas;
        public int ossAbertas;
        public DateTime ultimaNotifica;
        public string ordem;
        public int clienteOS;
        public string nomeClienteOS;
        public string statusOS;
        public string tipoNotifica;
        public DateTime ultimaPosicao;
        public bool chaveResidencia;
        /// <summary>
        /// Starts as an empty list so callers can add branches without a null check; none of the
        /// loaders in this class fill it.
        /// </summary>
        public List<Clientes> listFiliais = new List<Clientes>();
        /// <summary>
        /// Starts as an empty list, but the portal loaders replace it with a new one before adding
        /// the card held in the client row and the cards from CartaoCredito.GetCreditCards.
        /// </summary>
        public List<CartaoCredito> listaCartoes = new List<CartaoCredito>();
        /// <summary>
        /// A struct, so it exists on every instance and the loaders assign its members in place;
        /// its string members are null until set, which is why AtualizarCliente coalesces them.
        /// </summary>
        public Representante representante;
        public string cpfCnpj;
        public string rg;
        public string dataEmissaoRg;
        public string orgaoEmissor;
        public string pai;
        public string mae;
        public string naturalidade;
        public string estadoNaturalidade;
        public DateTime nascimento;
        public string genero;
        public bool serviceNovo;
        public bool exibeAberturaPortal;
        public bool exibeAviso;
        /// <summary>
        /// The three address blocks are structs and are never null, but their string members stay
        /// null until a loader or the caller assigns them.
        /// </summary>
        public Endereco enderecoGeral;
        public EnderecoCobranca enderecoCobranca;
        public EnderecoNota enderecoNota;
        public bool exibeAlteracaoCadastro;
        public bool visualizaDetalhesContrato;
        public int limiteDiasVisualizaCritica;
        public bool osSemTecnico;
        public bool recebeNotificacoes;
        /// <summary>
        /// Only BuscarClientePortal sets this, and only when the configured LimiteDataRetroativa is
        /// not DateTime.MinValue; otherwise it stays null.
        /// </summary>
        public DateTime? limiteDataRetroativa;
        public bool inadimplente;
        /// <summary>
        /// Number of days since the oldest overdue receivable that still has a positive balance,
        /// clamped at 0.
        /// </summary>
        public int qntDiasInadimplente;
        /// <summary>
        /// Stored alternative addresses plus a "Principal" entry that the portal loaders build from
        /// the main address columns.
        /// </summary>
        public List<V2.EnderecoAlternativoCliente> enderecoAlternativo;
        /// <summary>
        /// Set with empresaMonitoramento from the unit's default, active connection row;
        /// RetornaClientePortal branches on the values 3 and 1.
        /// </summary>
        public int tipoConexao;
        public int empresaMonitoramento;
        /// <summary>
        /// Copied from portal.enviaLista after the feature switches are loaded.
        /// </summary>
        public bool enviaListaChave;
        public string endereco;
        public string numCasa;
        public string bairro;
        public string cep;
        public string cidade;
        public string estado;
        public string telefone;
        public int codProspect;
        /// <summary>
        /// Feature switches loaded from ConfiguracoesPortal, then adjusted with unit-level columns
        /// by the portal loaders.
        /// </summary>
        public LiberacoesPortal portal;
        /// <summary>
        /// Set by GetSegundoCodigoMoni, which falls back to 0 on any error.
        /// </summary>
        public int segundoCodigoMoni;
        /// <summary>
        /// Starts as the empty list created in the constructor and is replaced only when
        /// tipoConexao is 3.
        /// </summary>
        public List<V2.Remoty.Equipment> centraisMonitoramento;
        /// <summary>
        /// True when the AlteroSenhaPadrao column is 1 or NULL, because the query wraps it in
        /// ISNULL(..., 1); MudarSenha with senhaPadrao sets the column to 1.
        /// </summary>
        public bool alteroSenhaPadrao;

        /// <summary>
        /// Only centraisMonitoramento is created here; the other reference fields without
        /// initializers stay null until a loader assigns them.
        /// </summary>
        public Clientes()
        {
            this.centraisMonitoramento = new List<V2.Remoty.Equipment>();
        }

        #region Consulta/Atualiza Cliente
        /// <summary>
        /// Saves registration data, the three address blocks, the representative and the whole
        /// contact list for one client in one transaction, then e-mails the unit's configured
        /// address. cliente.contatos must not be null because its Count is read. The result is
        /// whatever EnviarEmailPortal returns, so a saved update can still report false.
        /// </summary>
        public bool AtualizarCliente(Clientes cliente)
        {
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                // ReadUncommitted affects only the reads made inside this transaction; the UPDATE,
                // the deletes and the inserts still commit or roll back together.
                SqlTransaction trans = con.BeginTransaction(IsolationLevel.ReadUncommitted);
                try
                {
                    // One command object runs every statement in the transaction; its parameters
                    // are cleared between statements because each SQL text uses a different set.
                    using(SqlCommand cmd = new SqlCommand("", con, trans))
                    {
                        cmd.CommandText = @"
                        UPDATE Clientes SET RG = @rg, OrgãoEmissorRG = @orgaoEmissor, EstadoNaturalidade = @estadoNaturalidade, DataEmissãoRG = @dataEmissaoRg, Naturalidade = @naturalidade, pai = @pai, mãe = @mae, Nascimento = @nascimento, Gênero = @genero, Email = @email,
                         Representante = @representante, RgRepresentante = @rgRepresentante, CPFRepresentante = @cpfRepresentante,  RepresentanteDataNascimento = @dataNascRepresentante, EndereçoRepresentante = @enderecoRepresentante,
                         NumRepesentante = @numeroEndRepresentante, FoneRepresentante = @foneRepresentante, CelularRepresentante = @celularRepresentante, CidadeRepresentante = @cidadeRepresentante, EstadoRepresentante = @estadoRepresentante,
                         ContatoRepresentante = @contatoRepresentante,  CepRepresentante = @cepRepresentante, EmailRepresentante = @emailRepresentante, FaxRepresentante = @faxRepresentante,
                         Endereço = @endereco, NumCasa = @numCasa, Bairro = @bairro, Cidade = @cidade, Estado = @estado, CEP = @cep, ComplEndereço = @complemento, Celular = @celular, Fone1 = @fone1, Fone2 = @fone2,
                         EndereçoCobrança = @enderecoCobranca, BairroCobrança = @bairroCobranca, CEPCobrança = @cepCobranca, EstadoCobrança = @estadoCobranca, Praça = @cidadeCobranca, NumCasaCobrança = @numCasaCobranca, EmailCobrança = @emailCobranca, ComplementoEndCobrança = @complementoCobranca,
                         EndereçoNF = @enderecoNF, NumCasaNF = @numCasaNF, BairroNF = @bairroNF, CidadeNF = @cidadeNF, EstadoNF = @estadoNF, CEPNF = @cepNf, ComplementoNF = @complementoNF, EmailNotaDigital = @emailNotaDigital
                        WHERE codCliente = @codCliente";

                        // Most values are passed as given. AddWithValue with a null value leaves
                        // the parameter without a value, so ExecuteNonQuery fails and the whole
                        // update rolls back; callers have to send these strings filled.
                        cmd.Parameters.AddWithValue("@rg", cliente.rg);
                            cmd.Parameters.AddWithValue("@orgaoEmissor", cliente.orgaoEmissor);
                            cmd.Parameters.AddWithValue("@estadoNaturalidade", cliente.estadoNaturalidade);
                            // An empty dataEmissaoRg is sent as the text of SqlDateTime.MinValue,
                            // the lowest value a SQL datetime column accepts. Equals is called on
                            // the field, so it must not be null.
                            cmd.Parameters.AddWithValue("@dataEmissaoRg", cliente.dataEmissaoRg.Equals("") ? SqlDateTime.MinValue.ToString() : cliente.dataEmissaoRg);
                            cmd.Parameters.AddWithValue("@naturalidade", cliente.naturalidade);
                            cmd.Parameters.AddWithValue("@pai", cliente.pai);
                            cmd.Parameters.AddWithValue("@mae", cliente.mae);
                            // An unset birth date is sent as SqlDateTime.MinValue because
                            // DateTime.MinValue is below the SQL datetime range. default(DateTime)
                            // and DateTime.MinValue are the same value, so either test catches it.
                            cmd.Parameters.AddWithValue("@nascimento", (cliente.nascimento.Equals(default(DateTime)) || cliente.nascimento.Equals(DateTime.MinValue)) ? SqlDateTime.MinValue : cliente.nascimento);
                            cmd.Parameters.AddWithValue("@genero", cliente.genero);
                            cmd.Parameters.AddWithValue("@email", cliente.email);
                            // Representative strings are coalesced to empty, so a client without
                            // representative data clears those columns and the update does not
                            // fail.
                            cmd.Parameters.AddWithValue("@representante", cliente.representante.representante ?? string.Empty);
                            cmd.Parameters.AddWithValue("@rgRepresentante", cliente.representante.rg ?? string.Empty);
                            cmd.Parameters.AddWithValue("@cpfRepresentante", cliente.representante.cpf ?? string.Empty);
                            // Same SQL-range substitution as the client's birth date, applied to
                            // the representative.
                            cmd.Parameters.AddWithValue("@dataNascRepresentante", (cliente.representante.dataNascimento.Equals(default(DateTime)) || cliente.representante.dataNascimento.Equals(DateTime.MinValue)) ? SqlDateTime.MinValue : cliente.representante.dataNascimento);
                            cmd.Parameters.AddWithValue("@enderecoRepresentante", cliente.representante.endereco ?? string.Empty);
                            cmd.Parameters.AddWithValue("@numeroEndRepresentante", cliente.representante.enderecoNumero ?? string.Empty);
                            cmd.Parameters.AddWithValue("@foneRepresentante", cliente.representante.telefone ?? string.Empty);
                            cmd.Parameters.AddWithValue("@celularRepresentante", cliente.representante.celular ?? string.Empty);
                            cmd.Parameters.AddWithValue("@cidadeRepresentante", cliente.representante.cidade ?? string.Empty);
                            cmd.Parameters.AddWithValue("@estadoRepresentante", cliente.representante.estado ?? string.Empty);
                            // The representative's bairro is written to ContatoRepresentante, and
                            // the portal loaders read bairro back from that same column.
                            cmd.Parameters.AddWithValue("@contatoRepresentante", cliente.representante.bairro ?? string.Empty);
                            cmd.Parameters.AddWithValue("@cepRepresentante", cliente.representante.cep ?? string.Empty);
                            cmd.Parameters.AddWithValue("@emailRepresentante", cliente.representante.email ?? string.Empty);
                            cmd.Parameters.AddWithValue("@faxRepresentante", cliente.representante.fax ?? string.Empty);
                            // These address members are passed without coalescing, so callers must
                            // fill every one of them.
                            cmd.Parameters.AddWithValue("@endereco", cliente.enderecoGeral.endereco);
                            cmd.Parameters.AddWithValue("@numCasa", cliente.enderecoGeral.numero);
                            cmd.Parameters.AddWithValue("@bairro", cliente.enderecoGeral.bairro);
                            cmd.Parameters.AddWithValue("@cidade", cliente.enderecoGeral.cidade);
                            cmd.Parameters.AddWithValue("@estado", cliente.enderecoGeral.estado);
                            cmd.Parameters.AddWithValue("@cep", cliente.enderecoGeral.cep);
                            cmd.Parameters.AddWithValue("@complemento", cliente.enderecoGeral.complemento);
                            cmd.Parameters.AddWithValue("@celular", cliente.celular);
                            cmd.Parameters.AddWithValue("@fone1", cliente.telefone1);
                            cmd.Parameters.AddWithValue("@fone2", cliente.telefone2);
                            cmd.Parameters.AddWithValue("@enderecoCobranca", cliente.enderecoCobranca.endereco);
                            cmd.Parameters.AddWithValue("@bairroCobranca", cliente.enderecoCobranca.bairro);
                            cmd.Parameters.AddWithValue("@cepCobranca", cliente.enderecoCobranca.cep);
                            cmd.Parameters.AddWithValue("@estadoCobranca", cliente.enderecoCobranca.estado);
                            cmd.Parameters.AddWithValue("@cidadeCobranca", cliente.enderecoCobranca.cidade);
                            cmd.Parameters.AddWithValue("@numCasaCobranca", cliente.enderecoCobranca.numero);
                            cmd.Parameters.AddWithValue("@emailCobranca", cliente.enderecoCobranca.email);
                            cmd.Parameters.AddWithValue("@complementoCobranca", cliente.enderecoCobranca.complemento);
                            cmd.Parameters.AddWithValue("@enderecoNF", cliente.enderecoNota.endereco);
                            cmd.Parameters.AddWithValue("@numCasaNF", cliente.enderecoNota.numero);
                            cmd.Parameters.AddWithValue("@bairroNF", cliente.enderecoNota.bairro);
                            cmd.Parameters.AddWithValue("@cidadeNF", cliente.enderecoNota.cidade);
                            cmd.Parameters.AddWithValue("@estadoNF", cliente.enderecoNota.estado);
                            cmd.Parameters.AddWithValue("@cepNf", cliente.enderecoNota.cep);
                            cmd.Parameters.AddWithValue("@complementoNF", cliente.enderecoNota.complemento);
                            cmd.Parameters.AddWithValue("@emailNotaDigital", cliente.enderecoNota.email);
                            cmd.Parameters.AddWithValue("@codCliente", cliente.codCliente);

                            // An UPDATE that matches no row raises no error; the method goes on to
                            // the contact rewrite.
                            cmd.ExecuteNonQuery();

                            cmd.Parameters.Clear();                        

                        // Contacts are replaced, not merged: the client's rows are deleted here
                        // and the loop below inserts the list again. With an empty list nothing is
                        // deleted or inserted, so the stored contacts stay as they are.
                        if (cliente.contatos.Count > 0)
                        {
                            cmd.CommandText = @"DELETE FROM ProspectsContatos WHERE codCliente = @codCliente";
                            cmd.Parameters.AddWithValue("@codCliente", cliente.codCliente);
                            cmd.ExecuteNonQuery();

                            // ContatoCliente is a struct, so Find returns a default value with
                            // codProspect 0 when no contact has a prospect code, and the test is
                            // false. Otherwise the rows linked to the first prospect code found
                            // are also deleted, since RetornaContatosCliente reads prospect-linked
                            // rows too.
                            if (cliente.contatos.Find(x => x.codProspect != 0).codProspect != 0)
                            {
                                cmd.CommandText = @"DELETE FROM ProspectsContatos WHERE CodProspect = @codProspect";
                                cmd.Parameters.AddWithValue("@codProspect", cliente.contatos.Find(x => x.codProspect != 0).codProspect);
                                cmd.ExecuteNonQuery();
                            }

                            cmd.Parameters.Clear();
                        }

                        // Each contact is inserted with the client code and its own prospect code.
                        // Null phones and e-mail become empty strings, but nome must be set.
                        for (int i = 0; i < cliente.contatos.Count; i++)
                        {
                            cmd.CommandText = @"
                        INSERT INTO ProspectsContatos (codCliente, CodProspect, nome, Fone1, Fone2, celular, Email) VALUES(@codCliente, @codProspect, @nome, @fone, @fone2, @celular, @email)";
                            cmd.Parameters.AddWithValue("@CodProspect", cliente.contatos[i].codProspect);
                            cmd.Parameters.AddWithValue("@codCliente", cliente.codCliente);
                            cmd.Parameters.AddWithValue("@nome", cliente.contatos[i].nome);
                            cmd.Parameters.AddWithValue("@fone", cliente.contatos[i].telefone ?? "");
                            cmd.Parameters.AddWithValue("@fone2", cliente.contatos[i].telefone2 ?? "");
                            cmd.Parameters.AddWithValue("@celular", cliente.contatos[i].celular ?? "");
                            cmd.Parameters.AddWithValue("@email", cliente.contatos[i].email ?? "");

                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                        }
                    }

                    // The commit happens before the e-mail lookup. After Commit the transaction's
                    // Connection is null, so if the e-mail step throws, the catch skips Rollback
                    // and the saved data remains.
                    trans.Commit();
                    // The recipient address comes from ConfiguracoesPortal for the client's unit.
                    string emailEnviar = Funcoes.Pesquisa("ConPor_EmailAlteracaoCadastro", "ConfiguracoesPortal", "Uni_Codigo = " + cliente.unidade, false).ToString();
                    // The subject joins the padded client code and the client name; the body is
                    // the caller's textoEmail.
                    return Email.EnviarEmailPortal(cliente.unidade, emailEnviar, "Realizada alteração de cadastro " + Funcoes.PadLeft(cliente.codCliente, 6) + "-" + cliente.nomeCliente + " (PORTAL DO CLIENTE)", cliente.textoEmail, "", AlteraTipoEmailPortal.DEFAULT);
                }
                catch (Exception ex)
                {
                    // Connection is non-null only while the transaction is still open, so Rollback
                    // runs only when there is something left to undo.
                    if (trans.Connection != null)
                        trans.Rollback();
                    // Only the message and source are passed on; the original exception type and
                    // stack trace are lost.
                    throw new Exception(ex.Message + " - " + ex.Source);
                }
            } 
        }

        /// <summary>
        /// Reads a small subset of the client row. When no row matches, it returns a new Clientes
        /// with codCliente 0 and every other field at its default, not null.
        /// </summary>
        public static Clientes ConsultarCliente(int codCliente)
        {
            try
            {
                Clientes cli = new Clientes();
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    // The INNER JOIN with Unidades means a client whose unit row is missing is
                    // treated as not found.
                    using (SqlCommand cmd = new SqlCommand("SELECT c.CODCLIENTE, c.SENHAONLINE, c.MODALIDADE,c.Unidade, c.NOME, c.EMPRESA, c.EMAIl, c.TÉCNICO, c.FATURALOTE, u.ModLib, c.FaturaLote FROM CLIENTES AS c INNER JOIN Unidades AS u ON(c.Unidade=u.CodUnidade) WHERE CODCLIENTE = " + codCliente, con))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();
                                cli.codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CODCLIENTE"));
                                // The password comes back decrypted, unlike the stored
                                // CriptografaSenha form.
                                cli.senhaOnline = Funcoes.DescriptografaSenha(dr["SENHAONLINE"].ToString());
                                cli.modalidade = dr["MODALIDADE"].ToString().Trim();
                                cli.nomeCliente = dr["NOME"].ToString().Trim();
                                cli.unidade = Convert.ToInt32(Funcoes.DbNull(dr, "unidade"));
                                cli.empresa = Convert.ToInt32(Funcoes.DbNull(dr, "EMPRESA"));
                                cli.email = dr["EMAIl"].ToString();
                            }
                        }
                    }
                }
                return cli;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Requires at least six characters, one ASCII uppercase letter, one ASCII lowercase
        /// letter, one digit and one symbol from the listed set. For example, "Abc1!x" passes,
        /// "abc1!x" fails for lack of an uppercase letter, and "Ab1!" fails on length. Accented
        /// letters count as neither case, and a null password throws from Regex.IsMatch.
        /// </summary>
        public static bool IsPasswordSecure(string password)
        {
            int minLength = 6;
            bool hasUpperCase = Regex.IsMatch(password, "[A-Z]");
            bool hasLowerCase = Regex.IsMatch(password, "[a-z]");
            bool hasDigit = Regex.IsMatch(password, "[0-9]");
            // Only the symbols inside the brackets count; characters such as '-', '_' or '+' do
            // not satisfy this rule.
            bool hasSpecialChar = Regex.IsMatch(password, @"[!@#$%^&*(),.?""':{}|<>]");

            bool isSecure = password.Length >= minLength && hasUpperCase && hasLowerCase && hasDigit && hasSpecialChar;

            return isSecure;
        }

        /// <summary>
        /// Stores the new password as CriptografaSenha output. With senhaPadrao set, it also writes
        /// AlteroSenhaPadrao = 1, which the portal loaders expose as alteroSenhaPadrao. Returns
        /// true once the UPDATE runs, even when no row matched codCliente.
        /// </summary>
        public static bool MudarSenha(int codCliente, string novaSenha, bool senhaPadrao = false)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    // string.Format inserts the optional SET clause before WHERE, and the client
                    // code is appended to the text; the password goes in through a parameter.
                    using (SqlCommand cmd = new SqlCommand(@"
                    UPDATE
                        CLIENTES
                    SET SENHAONLINE = @senhaOnline" + string.Format(@" 
                    {0}
                    WHERE CODCLIENTE = ", senhaPadrao ? ", AlteroSenhaPadrao=1" : string.Empty) + codCliente, con))
                    {
                        cmd.Parameters.AddWithValue("@senhaOnline", Funcoes.CriptografaSenha(novaSenha));
                        cmd.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every failure is logged before the method decides whether it can recover.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // An error whose text names AlteroSenhaPadrao is taken to mean the column is
                // missing. The script that adds it runs, and the same call is repeated with the
                // same arguments.
                if (ex.ToString().Contains("AlteroSenhaPadrao"))
                {
                    try
                    {
                        AtualizaBancoScripts.AdicionaAlteraSenhaPadrao();
                        return MudarSenha(codCliente, novaSenha, senhaPadrao);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                else
                {
                    // throw ex resets the exception's stack trace to this point.
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Conultas Slq genérica para o Portal do Cliente
        /// Busca todas as informações de cliente que o Portal do Cliente exibe.
        /// (Aviso de Viagem, Dados Cadastrais, Meu Contrato, Monitoramento)
        /// </summary>
        /// <param name="codigoCliente">Código do Cliente</param>
        /// <returns>Retorna todas as informações da instância Cliente</returns>
        public static Clientes RetornaClientePortal(int codigoCliente)
        {
            try
            {
                // Builds the whole portal view in stages. One joined row fills identity,
                // addresses, representative, contract and card fields; helper lookups add overdue
                // days, services, alternative addresses and feature switches; after the reader
                // closes, the same command loads monitoring data and contacts. With no client row,
                // the later stages still run with codCliente 0 and unidade 0.
                Clientes cliente = new Clientes();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    // ConfiguracoesPortal and ClientesContratos are LEFT JOINed, so missing
                    // configuration or contract rows come back as NULLs, which the Nz and DbNull
                    // defaults below absorb. When a client has several contract rows, only the
                    // first row read is used, because dr.Read runs once.
                    using (SqlCommand cmd = new SqlCommand(@"
                    SELECT 
                        c.CODCLIENTE, c.SENHAONLINE, c.MODALIDADE,c.DiaVencimento, c.NOME, c.FANTASIA, c.EMPRESA, c.EMAIl, c.TÉCNICO, c.FATURALOTE, u.ModLib, c.FaturaLote,
                        c.Endereço, c.NumCasa, c.Bairro, c.Cidade, c.Estado, c.CEP, c.ComplEndereço,
                        c.Celular, c.Fone1, c.Fone2, c.ValorME, cc.NumContrato, cc.TérminoContrato,
                        c.CGCCPF, c.RG, c.DataEmissãoRG, c.OrgãoEmissorRG, c.Pai, c.Mãe, c.Naturalidade, c.EstadoNaturalidade, c.Nascimento, c.Gênero, 
                        c.Representante, c.RgRepresentante, c.CPFRepresentante, c.RepresentanteDataNascimento, c.EndereçoRepresentante, c.NumRepesentante, 
                        c.FoneRepresentante, c.CelularRepresentante, c.CidadeRepresentante, c.EstadoRepresentante, c.ContatoRepresentante, c.CepRepresentante, c.EmailRepresentante, c.FaxRepresentante,
                        c.EndereçoCobrança,c.BairroCobrança, c.CEPCobrança, c.EstadoCobrança, c.Praça, c.NumCasaCobrança, c.EmailCobrança,c.TelefoneCobrança, c.ComplementoEndCobrança, u.ExibeApoliceMoninfo,
                        c.EndereçoNF, c.NumCasaNF, c.BairroNF, c.CidadeNF, c.EstadoNF, c.CEPNF, c.ComplementoNF, c.EmailNotaDigital, u.CodUnidade, ISNULL(c.primeiroFaturamento,getDate()) primeiroFaturamento,
                        ISNULL(c.BrasPagNomeCartão,'') nomeCartao, ISNULL(c.BrasPagNúmeroCartão,'') numeroCartao, ISNULL(c.BrasPagExpiracao,'') validadeCartao, ISNULL(c.InCardToken,'') tokenCartao, ISNULL(BrasPagCCV,'') ccv,
                        c.RG, c.CGCCPF, cP.VisualizaDetalhesContrato, cp.LimiteDiasVisualizaCritica, cp.ConPor_AlteraFormaPgtoAutomatico, u.UsaIndicaçãoCliente IndicarProspect, u.CodUnidade, ISNULL(u.UsaAceite,0) UnidadeUsaAceite, ISNULL(C.AlteroSenhaPadrao, 1) AS AlteroSenhaPadrao,
                        cP.ComPor_OsSemTecnico, cp.ConPor_Codigo
                    FROM CLIENTES AS c
                        INNER JOIN Unidades AS u ON(c.Unidade=u.CodUnidade)
	                    LEFT JOIN ConfiguracoesPortal cP ON cP.Uni_Codigo = u.CodUnidade
                        LEFT JOIN ClientesContratos cc ON cc.CodCliente = c.CODCLIENTE
                    WHERE c.CODCLIENTE = @codCliente", conn))
                    {
                        cmd.Parameters.AddWithValue("@codCliente", codigoCliente);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();
                                cliente.codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CODCLIENTE"));
                                cliente.nomeCliente = dr["NOME"].ToString().Trim();
                                cliente.fantasia = dr["FANTASIA"].ToString().Trim();
                                cliente.cpfCnpj = dr["CGCCPF"].ToString().Trim();
                                cliente.empresa = Convert.ToInt32(Funcoes.DbNull(dr, "EMPRESA"));
                                cliente.unidade = Convert.ToInt32(Funcoes.DbNull(dr, "CodUnidade"));
                                cliente.email = dr["EMAIl"].ToString();
                                cliente.codTecnico = Convert.ToInt32(Funcoes.DbNull(dr, "TÉCNICO"));
                                cliente.faturaLote = Convert.ToBoolean(Funcoes.DbNull(dr, "FaturaLote"));
                                cliente.modalidade = dr["MODALIDADE"].ToString();
                                // Pesquisa runs a separate query for the days between the oldest
                                // past-due receivable with a positive balance and now, 0 when
                                // there is none. Example: if the oldest open due date was 12 days
                                // ago, the result is 12.
                                cliente.qntDiasInadimplente = Convert.ToInt32(Funcoes.Nz(Funcoes.Pesquisa("ISNULL(DATEDIFF(day, MIN(Vencimento), GETDATE()),0)", "ContasReceber", $"Vencimento<GETDATE() AND Saldo>0 AND Cliente={codigoCliente}", false), "0"));
                                // Clamps any negative result to 0.
                                cliente.qntDiasInadimplente = cliente.qntDiasInadimplente > 0 ? cliente.qntDiasInadimplente : 0;

                                cliente.serviceNovo = false;
                                cliente.primeiroFaturamento = Convert.ToDateTime(Funcoes.DbNull(dr, "primeiroFaturamento"));
                                // True only in the anniversary month: the first-billing month
                                // equals the current month and its year is earlier, and then the
                                // value comes from the first ConfiguracoesPortal row with no unit
                                // filter. Example: first billing in month 5 of an earlier year is
                                // read in month 5 and false in month 6. A first billing date
                                // defaulted to getDate() has the current year, so it never
                                // qualifies.
                                cliente.exibeAberturaPortal = Convert.ToDateTime(dr["primeiroFaturamento"]).Month == DateTime.Now.Month &&
                                       Convert.ToDateTime(dr["primeiroFaturamento"]).Year < DateTime.Now.Year ?
                                       Convert.ToBoolean(Funcoes.Pesquisa("Top 1 ConPor_StyleExibeAbertura", "ConfiguracoesPortal", "", false)) :
                                    false;

                                // Read from the first ConfiguracoesPortal row with no unit filter,
                                // unlike the two flags below, which filter by unit and default to
                                // true when NULL.
                                cliente.exibeAviso = Convert.ToBoolean(Funcoes.Pesquisa("Top 1 ConPor_StyleExibeAviso", "ConfiguracoesPortal", "", false));
                                cliente.celular = Funcoes.Nz(Funcoes.DbNull(dr, "Celular"), "").ToString();
                                cliente.telefone1 = Funcoes.Nz(Funcoes.DbNull(dr, "Fone1"), "").ToString();
                                cliente.telefone2 = Funcoes.Nz(Funcoes.DbNull(dr, "Fone2"), "").ToString();
                                cliente.exibeAlteracaoCadastro = Convert.ToBoolean(Funcoes.Pesquisa("ISNULL(ConPor_ExibeAlteracaoCadastro, 1)", "ConfiguracoesPortal", $"Uni_Codigo={cliente.unidade}"));
                                cliente.chaveResidencia = Convert.ToBoolean(Funcoes.Pesquisa("ISNULL(ConPor_ChaveResidenciaViagem, 1)", "ConfiguracoesPortal", $"Uni_Codigo={cliente.unidade}"));

                                // Each address struct is rebuilt and every member is coalesced to
                                // an empty string, so callers can render it without null checks.
                                cliente.enderecoGeral = new Endereco();
                                cliente.enderecoGeral.endereco = Funcoes.Nz(Funcoes.DbNull(dr, "Endereço"), "").ToString();
                                cliente.enderecoGeral.numero = Funcoes.Nz(Funcoes.DbNull(dr, "NumCasa"), "").ToString();
                                cliente.enderecoGeral.bairro = Funcoes.Nz(Funcoes.DbNull(dr, "Bairro"), "").ToString();
                                cliente.enderecoGeral.cidade = Funcoes.Nz(Funcoes.DbNull(dr, "Cidade"), "").ToString();
                                cliente.enderecoGeral.estado = Funcoes.Nz(Funcoes.DbNull(dr, "Estado"), "").ToString();
                                cliente.enderecoGeral.cep = Funcoes.Nz(Funcoes.DbNull(dr, "CEP"), "").ToString();
                                cliente.enderecoGeral.complemento = Funcoes.Nz(Funcoes.DbNull(dr, "ComplEndereço"), "").ToString();

                                cliente.enderecoCobranca = new EnderecoCobranca();
                                cliente.enderecoCobranca.endereco = Funcoes.Nz(Funcoes.DbNull(dr, "EndereçoCobrança"), "").ToString();
                                cliente.enderecoCobranca.numero = Funcoes.Nz(Funcoes.DbNull(dr, "NumCasaCobrança"), "").ToString();
                                cliente.enderecoCobranca.bairro = Funcoes.Nz(Funcoes.DbNull(dr, "BairroCobrança"), "").ToString();
                                // The billing city is kept in the Praça column, the same column
                                // AtualizarCliente writes.
                                cliente.enderecoCobranca.cidade = Funcoes.Nz(Funcoes.DbNull(dr, "Praça"), "").ToString();
                                cliente.enderecoCobranca.estado = Funcoes.Nz(Funcoes.DbNull(dr, "EstadoCobrança"), "").ToString();
                                cliente.enderecoCobranca.cep = Funcoes.Nz(Funcoes.DbNull(dr, "CEPCobrança"), "").ToString();
                                cliente.enderecoCobranca.complemento = Funcoes.Nz(Funcoes.DbNull(dr, "ComplementoEndCobrança"), "").ToString();
                                cliente.enderecoCobranca.telefone = Funcoes.Nz(Funcoes.DbNull(dr, "TelefoneCobrança"), "").ToString();
                                cliente.enderecoCobranca.email = Funcoes.Nz(Funcoes.DbNull(dr, "EmailCobrança"), "").ToString();

                                cliente.enderecoNota = new EnderecoNota();
                                cliente.enderecoNota.endereco = Funcoes.Nz(Funcoes.DbNull(dr, "EndereçoNF"), "").ToString();
                                cliente.enderecoNota.numero = Funcoes.Nz(Funcoes.DbNull(dr, "NumCasaNF"), "").ToString();
                                cliente.enderecoNota.bairro = Funcoes.Nz(Funcoes.DbNull(dr, "BairroNF"), "").ToString();
                                cliente.enderecoNota.cidade = Funcoes.Nz(Funcoes.DbNull(dr, "CidadeNF"), "").ToString();
                                cliente.enderecoNota.estado = Funcoes.Nz(Funcoes.DbNull(dr, "EstadoNF"), "").ToString();
                                cliente.enderecoNota.cep = Funcoes.Nz(Funcoes.DbNull(dr, "CEPNF"), "").ToString();
                                cliente.enderecoNota.complemento = Funcoes.Nz(Funcoes.DbNull(dr, "ComplementoNF"), "").ToString();
                                cliente.enderecoNota.email = Funcoes.Nz(Funcoes.DbNull(dr, "EmailNotaDigital"), "").ToString();

                                cliente.rg = Convert.ToString(Funcoes.DbNull(dr, "RG"));
                                cliente.dataEmissaoRg = Convert.ToString(Funcoes.DbNull(dr, "DataEmissãoRG"));
                                cliente.orgaoEmissor = Convert.ToString(Funcoes.DbNull(dr, "OrgãoEmissorRG"));
                                cliente.pai = Convert.ToString(Funcoes.DbNull(dr, "Pai"));
                                cliente.mae = Convert.ToString(Funcoes.DbNull(dr, "Mãe"));
                                cliente.naturalidade = Convert.ToString(Funcoes.DbNull(dr, "Naturalidade"));
                                cliente.estadoNaturalidade = Convert.ToString(Funcoes.DbNull(dr, "EstadoNaturalidade"));
                                cliente.nascimento = Convert.ToDateTime(Funcoes.DbNull(dr, "Nascimento"));
                                cliente.genero = Convert.ToString(Funcoes.DbNull(dr, "Gênero"));
                                // representante is a struct field of this instance, so its members
                                // are written in place with no allocation.
                                cliente.representante.representante = Convert.ToString(Funcoes.DbNull(dr, "Representante"));
                                cliente.representante.rg = Convert.ToString(Funcoes.DbNull(dr, "RgRepresentante"));
                                cliente.representante.cpf = Convert.ToString(Funcoes.DbNull(dr, "CPFRepresentante"));
                                cliente.representante.dataNascimento = Convert.ToDateTime(Funcoes.DbNull(dr, "RepresentanteDataNascimento"));
                                cliente.representante.endereco = Convert.ToString(Funcoes.DbNull(dr, "EndereçoRepresentante"));
                                cliente.representante.enderecoNumero = Convert.ToString(Funcoes.DbNull(dr, "NumRepesentante"));
                                cliente.representante.cidade = Convert.ToString(Funcoes.DbNull(dr, "CidadeRepresentante"));
                                // ContatoRepresentante feeds bairro, the same mapping
                                // AtualizarCliente uses when saving.
                                cliente.representante.bairro = Convert.ToString(Funcoes.DbNull(dr, "ContatoRepresentante"));
                                cliente.representante.estado = Convert.ToString(Funcoes.DbNull(dr, "EstadoRepresentante"));
                                cliente.representante.cep = Convert.ToString(Funcoes.DbNull(dr, "CepRepresentante"));
                                cliente.representante.email = Convert.ToString(Funcoes.DbNull(dr, "EmailRepresentante"));
                                cliente.representante.telefone = Convert.ToString(Funcoes.DbNull(dr, "FoneRepresentante"));
                                cliente.representante.celular = Convert.ToString(Funcoes.DbNull(dr, "CelularRepresentante"));
                                cliente.representante.fax = Convert.ToString(Funcoes.DbNull(dr, "FaxRepresentante"));
                                // The monthly value comes from ValorME; BuscarContratoCliente puts
                                // the same column into valorMonitoramento.
                                cliente.valorMensal = Convert.ToDecimal(Funcoes.DbNull(dr, "ValorME"));
                                cliente.diaVencimento = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "DiaVencimento"), "0"));
                                // Builds the contract lines (monitoring remainder, comodato, then
                                // the stored services) on a separate connection.
                                cliente.servicosContratadosPortal = ServicosAdicionaisPortal.BuscarServicosAdicionais(cliente.codCliente);
                                cliente.numContrato = Funcoes.Nz(Funcoes.DbNull(dr, "NumContrato"), "").ToString();
                                cliente.terminoContrato = Convert.ToDateTime(Funcoes.DbNull(dr, "TérminoContrato"));
                                // A NULL value, including the case of no configuration row,
                                // defaults to 1, so contract details are shown unless a different
                                // value is stored.
                                cliente.visualizaDetalhesContrato = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "VisualizaDetalhesContrato"), "1")).Equals(1);
                                cliente.osSemTecnico = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_OsSemTecnico"),"false"));

                                // A NULL limit becomes 0 days.
                                cliente.limiteDiasVisualizaCritica = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "LimiteDiasVisualizaCritica"),"0"));
                                cliente.enderecoGeral.numero = Funcoes.Nz(Funcoes.DbNull(dr, "NumCasa"), "").ToString();
                                cliente.enderecoGeral.bairro = Funcoes.Nz(Funcoes.DbNull(dr, "Bairro"), "").ToString();
                                cliente.enderecoGeral.cidade = Funcoes.Nz(Funcoes.DbNull(dr, "Cidade"), "").ToString();
                                cliente.enderecoGeral.estado = Funcoes.Nz(Funcoes.DbNull(dr, "Estado"), "").ToString();
                                cliente.enderecoGeral.cep = Funcoes.Nz(Funcoes.DbNull(dr, "CEP"), "").ToString();
                                cliente.enderecoGeral.complemento = Funcoes.Nz(Funcoes.DbNull(dr, "ComplEndereço"), "").ToString();
                                // Loads the client's stored alternative addresses, then appends
                                // the main address as an entry named "Principal".
                                cliente.enderecoAlternativo = new V2.EnderecoAlternativoCliente().GetEnderecoAlternativoClientes(codigoCliente);
                                // Principal is marked as default only when no stored alternative
                                // has padrao set. Example: two alternatives with neither marked
                                // default make Principal the default; one alternative marked
                                // default leaves Principal non-default.
                                cliente.enderecoAlternativo.Add(new V2.EnderecoAlternativoCliente("Principal", Funcoes.Nz(Funcoes.DbNull(dr, "Endereço"), "").ToString()
                                    , Funcoes.Nz(Funcoes.DbNull(dr, "NumCasa"), "").ToString()
                                    , Funcoes.Nz(Funcoes.DbNull(dr, "Bairro"), "").ToString()
                                    , Funcoes.Nz(Funcoes.DbNull(dr, "Cidade"), "").ToString()
                                    , Funcoes.Nz(Funcoes.DbNull(dr, "Estado"), "").ToString()
                                    , Funcoes.Nz(Funcoes.DbNull(dr, "ComplEndereço"), "").ToString(), Funcoes.Nz(Funcoes.DbNull(dr, "CEP"), "").ToString()
                                    , cliente.enderecoAlternativo.Count(endereco => endereco.padrao) <= 0, 0));

                                // Starts a new card list. The card columns of the client row were
                                // ISNULL'd to '' in the query, and they count as a card when the
                                // name, number or token is non-empty.
                                cliente.listaCartoes = new List<CartaoCredito>();

                                if (!string.IsNullOrEmpty(dr["nomeCartao"].ToString()) ||
                                    !string.IsNullOrEmpty(dr["numeroCartao"].ToString()) ||
                                    !string.IsNullOrEmpty(dr["tokenCartao"].ToString()))
                                {
                                    // numero holds the display form from getNumberToShow, and
                                    // numeroCript keeps the stored value. The phone is the mobile
                                    // number with '(', ')', '-' and spaces removed, so "(11)
                                    // 9999-0000" becomes "1199990000". faturamento is set true for
                                    // this card taken from the client row.
                                    cliente.listaCartoes.Add(new CartaoCredito()
                                    {
                                        numero = CartaoCredito.getNumberToShow(dr["numeroCartao"].ToString(), dr["validadeCartao"].ToString()),
                                        numeroCript = dr["numeroCartao"].ToString(),
                                        expiracao = dr["validadeCartao"].ToString(),
                                        nome = dr["nomeCartao"].ToString(),
                                        token = dr["tokenCartao"].ToString(),
                                        ccv = dr["ccv"].ToString(),
                                        telefone = cliente.celular.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", ""),
                                        email = cliente.email,
                                        faturamento = true
                                    });
                                }

                                // ConPor_Codigo comes from the LEFT JOIN; filtering by the unit
                                // and this code selects the configuration row that was joined to
                                // the client.
                                int codConfiguracaoPortal = Convert.ToInt32(Funcoes.DbNull(dr, "ConPor_Codigo"));
                                cliente.portal = RetornaConfigLiberacoesPortal(cliente.unidade, codConfiguracaoPortal);
                                cliente.portal.indicarProspect = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "IndicarProspect"), "false"));
                                cliente.portal.atualizaAutomaticoCartao = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_AlteraFormaPgtoAutomatico"), "false"));
                                // Digital acceptance needs both the portal switch and the unit's
                                // UsaAceite flag; for example, portal true with unit 0 gives
                                // false.
                                cliente.portal.aceiteDigital = cliente.portal.aceiteDigital && Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "UnidadeUsaAceite"), "false"));
                                // This switch is set from a Unidades column, not by
                                // RetornaConfigLiberacoesPortal.
                                cliente.portal.seguro = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ExibeApoliceMoninfo"), "false"));
                                cliente.alteroSenhaPadrao = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "AlteroSenhaPadrao"), "1")).Equals(1);
                                cliente.enviaListaChave = cliente.portal.enviaLista;
                            }
                        }
                        //Adicionando catões de crédito
                        cliente.listaCartoes.AddRange(CartaoCredito.GetCreditCards(cliente.codCliente));
                        
                        // Runs after the reader's using block has ended, so the command can run
                        // again. The helper clears the parameters and replaces the command text.
                        cliente.RetornaInformacoesMonitoramento(conn, cmd, cliente.unidade);
                        // tipoConexao 3 fetches the central list for the client code; any other
                        // value keeps the empty list from the constructor.
                        if (cliente.tipoConexao.Equals(3))
                        {
                            cliente.centraisMonitoramento = new V2.Remoty().BuscarCentrais(cliente.codCliente);
                        }
                        // tipoConexao 1 resolves a second client code. It needs unidade and the
                        // empresaMonitoramento value set by the call above.
                        if (cliente.tipoConexao.Equals(1))
                        {
                            cliente.GetSegundoCodigoMoni();
                        }
                        // Contacts load last, on the same command object.
                        cliente.RetornaContatosCliente(cmd);
                    }
                }
                // Product validation is skipped for unit 0, which is the no-row case, and for
                // units 9996 and 9997.
                if (!cliente.unidade.Equals(0) && !cliente.unidade.Equals(9996) && !cliente.unidade.Equals(9997))
                {
                    new Util.LiberacaoModuloUtil("", cliente.unidade).ValidaProduto();
                }
                // Removes the per-feature keys from the application settings after each successful
                // load; the switches above come from ConfiguracoesPortal.
                MigrationConfigPortalRemoveAppSettings();
                return cliente;
            }
            catch (Exception ex)
            {
                // Every failure is logged before the recovery checks below.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Missing AlteroSenhaPadrao column: run the script that adds it, then repeat the
                // whole load for the same client.
                if (ex.ToString().Contains("AlteroSenhaPadrao"))
                {
                    try
                    {
                        AtualizaBancoScripts.AdicionaAlteraSenhaPadrao();
                        return RetornaClientePortal(codigoCliente);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                // Errors that name one of the portal configuration columns run the configuration
                // migration and repeat the load.
                if (ex.Message.Contains("VisualizaDetalhesContrato") || ex.Message.Contains("ConfigPortalContrato") || ex.Message.Contains("ConfigPortalRastreamento") || ex.Message.Contains("ConfigPortalAceite") || ex.Message.Contains("LimiteDiasVisualizaCritica"))
                {
                    AtualizaBancoScripts.MigrationConfigPortalBanco();
                    return RetornaClientePortal(codigoCliente);
                }
                else
                {
                    // Any other error is rethrown unchanged, apart from its stack trace.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Checks the format only, not the check digits. It accepts 11 digits or the punctuated CPF
        /// form, and 14 digits or the punctuated CNPJ form. For example, "123.456.789-09" and
        /// "12345678909" pass, but "123.456.78909" fails because punctuation must be either
        /// complete or absent.
        /// </summary>
        public static bool CGCCPFValido(string documento)
        {
            string padraoCpf = @"^(\d{3}\.\d{3}\.\d{3}-\d{2}|\d{11})$";
            string padraoCnpj = @"^(\d{2}\.\d{3}\.\d{3}/\d{4}-\d{2}|\d{14})$";
            // Each alternative keeps its own ^ and $ inside its group, so the combined pattern
            // still matches whole strings only.
            string padraoCpfCnpj = string.Format(@"({0})|({1})", padraoCpf, padraoCnpj);
            return Regex.IsMatch(documento, padraoCpfCnpj);
        }

        /// <summary>
        /// Finds one client whose stored CGCCPF digits equal the document's digits and whose Email
        /// column contains the given address. With no match it returns a default struct with both
        /// codes 0, so callers test codigoCliente.
        /// </summary>
        public static ClienteRecuperacaoSenha BuscarClientePorDocumento(string documento, string email)
        {
            try
            {
                ClienteRecuperacaoSenha cliente = default(ClienteRecuperacaoSenha);

                // Removes dots, hyphens and slashes: "12.345.678/0001-90" becomes
                // "12345678000190".
                string documentoNumerico = Regex.Replace(documento, @"[.\-\/]", string.Empty);

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(@"
                    SELECT TOP 1
                        c.CodCliente,
                        c.Unidade,
                        c.Email
                    FROM CLIENTES AS c
                    WHERE 
                        c.Email LIKE '%' + @email + '%' 
                        AND dbo.fn_extrairnumero(c.CGCCPF) = @documento", conn))
                    {
                        cmd.Parameters.AddWithValue("@email", email);
                        cmd.Parameters.AddWithValue("@documento", documentoNumerico);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();
                                cliente.codigoCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CODCLIENTE"));
                                cliente.codigoUnidade = Convert.ToInt32(Funcoes.DbNull(dr, "UNIDADE"));
                            }
                        }
                    }
                }

                return cliente;


            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Works in the same stages as RetornaClientePortal, driven by controller parameters. It
        /// also reads the retroactive date limit and whether the device token receives
        /// notifications. It does not set limiteDiasVisualizaCritica or the second monitoring code.
        /// </summary>
        public static Clientes BuscarClientePortal(ClientesController.BuscarClientePortalParams @params)
        {
            try
            {
                Clientes cliente = new Clientes();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    // LimiteDataRetroativa is selected from the configuration table; if that
                    // column is missing, the query fails and the catch runs the configuration
                    // migration.
                    using (SqlCommand cmd = new SqlCommand(@"
                    SELECT 
                        c.CODCLIENTE, c.SENHAONLINE, c.MODALIDADE,c.DiaVencimento, c.NOME, c.FANTASIA, c.EMPRESA, c.EMAIl, c.TÉCNICO, c.FATURALOTE, u.ModLib, c.FaturaLote,
                        c.Endereço, c.NumCasa, c.Bairro, c.Cidade, c.Estado, c.CEP, c.ComplEndereço,
                        c.Celular, c.Fone1, c.Fone2, c.ValorME, cc.NumContrato, cc.TérminoContrato,
                        c.CGCCPF, c.RG, c.DataEmissãoRG, c.OrgãoEmissorRG, c.Pai, c.Mãe, c.Naturalidade, c.EstadoNaturalidade, c.Nascimento, c.Gênero, 
                        c.Representante, c.RgRepresentante, c.CPFRepresentante, c.RepresentanteDataNascimento, c.EndereçoRepresentante, c.NumRepesentante, 
                        c.FoneRepresentante, c.CelularRepresentante, c.CidadeRepresentante, c.EstadoRepresentante, c.ContatoRepresentante, c.CepRepresentante, c.EmailRepresentante, c.FaxRepresentante,
                        c.EndereçoCobrança,c.BairroCobrança, c.CEPCobrança, c.EstadoCobrança, c.Praça, c.NumCasaCobrança, c.EmailCobrança,c.TelefoneCobrança, c.ComplementoEndCobrança, u.ExibeApoliceMoninfo,
                        c.EndereçoNF, c.NumCasaNF, c.BairroNF, c.CidadeNF, c.EstadoNF, c.CEPNF, c.ComplementoNF, c.EmailNotaDigital, u.CodUnidade, ISNULL(c.primeiroFaturamento,getDate()) primeiroFaturamento,
                        ISNULL(c.BrasPagNomeCartão,'') nomeCartao, ISNULL(c.BrasPagNúmeroCartão,'') numeroCartao, ISNULL(c.BrasPagExpiracao,'') validadeCartao, ISNULL(c.InCardToken,'') tokenCartao, ISNULL(BrasPagCCV,'') ccv,
                        c.RG, c.CGCCPF, cp.LimiteDataRetroativa,  cP.VisualizaDetalhesContrato, cp.ConPor_AlteraFormaPgtoAutomatico, u.UsaIndicaçãoCliente IndicarProspect, u.CodUnidade, 
                        ISNULL(u.UsaAceite,0) UnidadeUsaAceite, ISNULL(C.AlteroSenhaPadrao, 1) AS AlteroSenhaPadrao,  cP.ComPor_OsSemTecnico, cP.ConPor_Codigo
                    FROM CLIENTES AS c
                        INNER JOIN Unidades AS u ON(c.Unidade=u.CodUnidade)
	                    LEFT JOIN ConfiguracoesPortal cP ON cP.Uni_Codigo = u.CodUnidade
                        LEFT JOIN ClientesContratos cc ON cc.CodCliente = c.CODCLIENTE
                    WHERE c.CODCLIENTE = @codCliente", conn))
                    {
                        cmd.Parameters.AddWithValue("@codCliente", @params.codigoCliente);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();
                                cliente.codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CODCLIENTE"));
                                cliente.nomeCliente = dr["NOME"].ToString().Trim();
                                cliente.fantasia = dr["FANTASIA"].ToString().Trim();
                                cliente.cpfCnpj = dr["CGCCPF"].ToString().Trim();
                                cliente.empresa = Convert.ToInt32(Funcoes.DbNull(dr, "EMPRESA"));
                                cliente.unidade = Convert.ToInt32(Funcoes.DbNull(dr, "CodUnidade"));
                                cliente.email = dr["EMAIl"].ToString();
                                cliente.codTecnico = Convert.ToInt32(Funcoes.DbNull(dr, "TÉCNICO"));
                                cliente.faturaLote = Convert.ToBoolean(Funcoes.DbNull(dr, "FaturaLote"));
                                cliente.modalidade = dr["MODALIDADE"].ToString();
                                // Same overdue-day calculation as RetornaClientePortal, keyed by
                                // the parameter's client code.
                                cliente.qntDiasInadimplente = Convert.ToInt32(Funcoes.Nz(Funcoes.Pesquisa("ISNULL(DATEDIFF(day, MIN(Vencimento), GETDATE()),0)", "ContasReceber", $"Vencimento<GETDATE() AND Saldo>0 AND Cliente={@params.codigoCliente}", false), "0"));
                                cliente.qntDiasInadimplente = cliente.qntDiasInadimplente > 0 ? cliente.qntDiasInadimplente : 0;

                                cliente.serviceNovo = false;
                                cliente.primeiroFaturamento = Convert.ToDateTime(Funcoes.DbNull(dr, "primeiroFaturamento"));
                                // Same anniversary-month rule as in RetornaClientePortal.
                                cliente.exibeAberturaPortal = Convert.ToDateTime(dr["primeiroFaturamento"]).Month == DateTime.Now.Month &&
                                       Convert.ToDateTime(dr["primeiroFaturamento"]).Year < DateTime.Now.Year ?
                                       Convert.ToBoolean(Funcoes.Pesquisa("Top 1 ConPor_StyleExibeAbertura", "ConfiguracoesPortal", "", false)) :
                                    false;

                                cliente.exibeAviso = Convert.ToBoolean(Funcoes.Pesquisa("Top 1 ConPor_StyleExibeAviso", "ConfiguracoesPortal", "", false));
                                cliente.celular = Funcoes.Nz(Funcoes.DbNull(dr, "Celular"), "").ToString();
                                cliente.telefone1 = Funcoes.Nz(Funcoes.DbNull(dr, "Fone1"), "").ToString();
                                cliente.telefone2 = Funcoes.Nz(Funcoes.DbNull(dr, "Fone2"), "").ToString();
                                cliente.exibeAlteracaoCadastro = Convert.ToBoolean(Funcoes.Pesquisa("ISNULL(ConPor_ExibeAlteracaoCadastro, 1)", "ConfiguracoesPortal", $"Uni_Codigo={cliente.unidade}"));
                                cliente.chaveResidencia = Convert.ToBoolean(Funcoes.Pesquisa("ISNULL(ConPor_ChaveResidenciaViagem, 1)", "ConfiguracoesPortal", $"Uni_Codigo={cliente.unidade}"));

                                // A NULL flag, or no configuration row, gives false.
                                cliente.osSemTecnico = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ComPor_OsSemTecnico"), "false"));

                                cliente.enderecoGeral = new Endereco();
                                cliente.enderecoGeral.endereco = Funcoes.Nz(Funcoes.DbNull(dr, "Endereço"), "").ToString();
                                cliente.enderecoGeral.numero = Funcoes.Nz(Funcoes.DbNull(dr, "NumCasa"), "").ToString();
                                cliente.enderecoGeral.bairro = Funcoes.Nz(Funcoes.DbNull(dr, "Bairro"), "").ToString();
                                cliente.enderecoGeral.cidade = Funcoes.Nz(Funcoes.DbNull(dr, "Cidade"), "").ToString();
                                cliente.enderecoGeral.estado = Funcoes.Nz(Funcoes.DbNull(dr, "Estado"), "").ToString();
                                cliente.enderecoGeral.cep = Funcoes.Nz(Funcoes.DbNull(dr, "CEP"), "").ToString();
                                cliente.enderecoGeral.complemento = Funcoes.Nz(Funcoes.DbNull(dr, "ComplEndereço"), "").ToString();

                                cliente.enderecoCobranca = new EnderecoCobranca();
                                cliente.enderecoCobranca.endereco = Funcoes.Nz(Funcoes.DbNull(dr, "EndereçoCobrança"), "").ToString();
                                cliente.enderecoCobranca.numero = Funcoes.Nz(Funcoes.DbNull(dr, "NumCasaCobrança"), "").ToString();
                                cliente.enderecoCobranca.bairro = Funcoes.Nz(Funcoes.DbNull(dr, "BairroCobrança"), "").ToString();
                                cliente.enderecoCobranca.cidade = Funcoes.Nz(Funcoes.DbNull(dr, "Praça"), "").ToString();
                                cliente.enderecoCobranca.estado = Funcoes.Nz(Funcoes.DbNull(dr, "EstadoCobrança"), "").ToString();
                                cliente.enderecoCobranca.cep = Funcoes.Nz(Funcoes.DbNull(dr, "CEPCobrança"), "").ToString();
                                cliente.enderecoCobranca.complemento = Funcoes.Nz(Funcoes.DbNull(dr, "ComplementoEndCobrança"), "").ToString();
                                cliente.enderecoCobranca.telefone = Funcoes.Nz(Funcoes.DbNull(dr, "TelefoneCobrança"), "").ToString();
                                cliente.enderecoCobranca.email = Funcoes.Nz(Funcoes.DbNull(dr, "EmailCobrança"), "").ToString();

                                cliente.enderecoNota = new EnderecoNota();
                                cliente.enderecoNota.endereco = Funcoes.Nz(Funcoes.DbNull(dr, "EndereçoNF"), "").ToString();
                                cliente.enderecoNota.numero = Funcoes.Nz(Funcoes.DbNull(dr, "NumCasaNF"), "").ToString();
                                cliente.enderecoNota.bairro = Funcoes.Nz(Funcoes.DbNull(dr, "BairroNF"), "").ToString();
                                cliente.enderecoNota.cidade = Funcoes.Nz(Funcoes.DbNull(dr, "CidadeNF"), "").ToString();
                                cliente.enderecoNota.estado = Funcoes.Nz(Funcoes.DbNull(dr, "EstadoNF"), "").ToString();
                                cliente.enderecoNota.cep = Funcoes.Nz(Funcoes.DbNull(dr, "CEPNF"), "").ToString();
                                cliente.enderecoNota.complemento = Funcoes.Nz(Funcoes.DbNull(dr, "ComplementoNF"), "").ToString();
                                cliente.enderecoNota.email = Funcoes.Nz(Funcoes.DbNull(dr, "EmailNotaDigital"), "").ToString();

                                cliente.rg = Convert.ToString(Funcoes.DbNull(dr, "RG"));
                                cliente.dataEmissaoRg = Convert.ToString(Funcoes.DbNull(dr, "DataEmissãoRG"));
                                cliente.orgaoEmissor = Convert.ToString(Funcoes.DbNull(dr, "OrgãoEmissorRG"));
                                cliente.pai = Convert.ToString(Funcoes.DbNull(dr, "Pai"));
                                cliente.mae = Convert.ToString(Funcoes.DbNull(dr, "Mãe"));
                                cliente.naturalidade = Convert.ToString(Funcoes.DbNull(dr, "Naturalidade"));
                                cliente.estadoNaturalidade = Convert.ToString(Funcoes.DbNull(dr, "EstadoNaturalidade"));
                                cliente.nascimento = Convert.ToDateTime(Funcoes.DbNull(dr, "Nascimento"));
                                cliente.genero = Convert.ToString(Funcoes.DbNull(dr, "Gênero"));
                                cliente.representante.representante = Convert.ToString(Funcoes.DbNull(dr, "Representante"));
                                cliente.representante.rg = Convert.ToString(Funcoes.DbNull(dr, "RgRepresentante"));
                                cliente.representante.cpf = Convert.ToString(Funcoes.DbNull(dr, "CPFRepresentante"));
                                cliente.representante.dataNascimento = Convert.ToDateTime(Funcoes.DbNull(dr, "RepresentanteDataNascimento"));
                                cliente.representante.endereco = Convert.ToString(Funcoes.DbNull(dr, "EndereçoRepresentante"));
                                cliente.representante.enderecoNumero = Convert.ToString(Funcoes.DbNull(dr, "NumRepesentante"));
                                cliente.representante.cidade = Convert.ToString(Funcoes.DbNull(dr, "CidadeRepresentante"));
                                cliente.representante.bairro = Convert.ToString(Funcoes.DbNull(dr, "ContatoRepresentante"));
                                cliente.representante.estado = Convert.ToString(Funcoes.DbNull(dr, "EstadoRepresentante"));
                                cliente.representante.cep = Convert.ToString(Funcoes.DbNull(dr, "CepRepresentante"));
                                cliente.representante.email = Convert.ToString(Funcoes.DbNull(dr, "EmailRepresentante"));
                                cliente.representante.telefone = Convert.ToString(Funcoes.DbNull(dr, "FoneRepresentante"));
                                cliente.representante.celular = Convert.ToString(Funcoes.DbNull(dr, "CelularRepresentante"));
                                cliente.representante.fax = Convert.ToString(Funcoes.DbNull(dr, "FaxRepresentante"));
                                cliente.valorMensal = Convert.ToDecimal(Funcoes.DbNull(dr, "ValorME"));
                                cliente.diaVencimento = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "DiaVencimento"), "0"));
                                cliente.servicosContratadosPortal = ServicosAdicionaisPortal.BuscarServicosAdicionais(cliente.codCliente);
                                cliente.numContrato = Funcoes.Nz(Funcoes.DbNull(dr, "NumContrato"), "").ToString();
                                cliente.terminoContrato = Convert.ToDateTime(Funcoes.DbNull(dr, "TérminoContrato"));
                                cliente.visualizaDetalhesContrato = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "VisualizaDetalhesContrato"), "1")).Equals(1);
                                // A blank device token gives false without any lookup; otherwise
                                // the stored notification setting for that token decides.
                                cliente.recebeNotificacoes = !String.IsNullOrWhiteSpace(@params.tokenDispositivo) && NotificacoesPortal.BuscarTokenRecebeNotificacao(@params.tokenDispositivo);
                                cliente.enderecoGeral.numero = Funcoes.Nz(Funcoes.DbNull(dr, "NumCasa"), "").ToString();
                                cliente.enderecoGeral.bairro = Funcoes.Nz(Funcoes.DbNull(dr, "Bairro"), "").ToString();
                                cliente.enderecoGeral.cidade = Funcoes.Nz(Funcoes.DbNull(dr, "Cidade"), "").ToString();
                                cliente.enderecoGeral.estado = Funcoes.Nz(Funcoes.DbNull(dr, "Estado"), "").ToString();
                                cliente.enderecoGeral.cep = Funcoes.Nz(Funcoes.DbNull(dr, "CEP"), "").ToString();
                                cliente.enderecoGeral.complemento = Funcoes.Nz(Funcoes.DbNull(dr, "ComplEndereço"), "").ToString();
                                // Same alternative-address assembly as RetornaClientePortal, with
                                // Principal as default only when no stored entry is.
                                cliente.enderecoAlternativo = new V2.EnderecoAlternativoCliente().GetEnderecoAlternativoClientes(@params.codigoCliente);
                                cliente.enderecoAlternativo.Add(new V2.EnderecoAlternativoCliente("Principal", Funcoes.Nz(Funcoes.DbNull(dr, "Endereço"), "").ToString()
                                    , Funcoes.Nz(Funcoes.DbNull(dr, "NumCasa"), "").ToString()
                                    , Funcoes.Nz(Funcoes.DbNull(dr, "Bairro"), "").ToString()
                                    , Funcoes.Nz(Funcoes.DbNull(dr, "Cidade"), "").ToString()
                                    , Funcoes.Nz(Funcoes.DbNull(dr, "Estado"), "").ToString()
                                    , Funcoes.Nz(Funcoes.DbNull(dr, "ComplEndereço"), "").ToString(), Funcoes.Nz(Funcoes.DbNull(dr, "CEP"), "").ToString()
                                    , cliente.enderecoAlternativo.Count(endereco => endereco.padrao) <= 0, 0));

                                cliente.listaCartoes = new List<CartaoCredito>();

                                if (!string.IsNullOrEmpty(dr["nomeCartao"].ToString()) ||
                                    !string.IsNullOrEmpty(dr["numeroCartao"].ToString()) ||
                                    !string.IsNullOrEmpty(dr["tokenCartao"].ToString()))
                                {
                                    cliente.listaCartoes.Add(new CartaoCredito()
                                    {
                                        numero = CartaoCredito.getNumberToShow(dr["numeroCartao"].ToString(), dr["validadeCartao"].ToString()),
                                        numeroCript = dr["numeroCartao"].ToString(),
                                        expiracao = dr["validadeCartao"].ToString(),
                                        nome = dr["nomeCartao"].ToString(),
                                        token = dr["tokenCartao"].ToString(),
                                        ccv = dr["ccv"].ToString(),
                                        telefone = cliente.celular.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", ""),
                                        email = cliente.email,
                                        faturamento = true
                                    });
                                }

                                int codConfiguracaoPortal = Convert.ToInt32(Funcoes.DbNull(dr, "ConPor_Codigo"));
                                // The switches come from the configuration row joined above; the
                                // next lines overlay unit-level and configuration values.
                                cliente.portal = RetornaConfigLiberacoesPortal(cliente.unidade, codConfiguracaoPortal);
                                cliente.portal.indicarProspect = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "IndicarProspect"), "false"));
                                cliente.portal.atualizaAutomaticoCartao = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ConPor_AlteraFormaPgtoAutomatico"), "false"));
                                cliente.portal.aceiteDigital = cliente.portal.aceiteDigital && Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "UnidadeUsaAceite"), "false"));
                                cliente.portal.seguro = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dr, "ExibeApoliceMoninfo"), "false"));
                                cliente.alteroSenhaPadrao = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "AlteroSenhaPadrao"), "1")).Equals(1);
                                cliente.enviaListaChave = cliente.portal.enviaLista;

                                // A result equal to DateTime.MinValue is treated as no limit and
                                // leaves limiteDataRetroativa null.
                                DateTime dataRetroativa = Convert.ToDateTime(Funcoes.DbNull(dr, "LimiteDataRetroativa"));
                                if (dataRetroativa != DateTime.MinValue)
                                {
                                    cliente.limiteDataRetroativa = dataRetroativa;
                                }
                            }
                        }
                        //Adicionando catões de crédito
                        cliente.listaCartoes.AddRange(CartaoCredito.GetCreditCards(cliente.codCliente));

                        // Runs only after the reader has closed, reusing the command for the
                        // monitoring lookup.
                        cliente.RetornaInformacoesMonitoramento(conn, cmd, cliente.unidade);
                        // Only tipoConexao 3 replaces the central list; unlike the other loader,
                        // no branch for value 1 follows.
                        if (cliente.tipoConexao.Equals(3))
                        {
                            cliente.centraisMonitoramento = new V2.Remoty().BuscarCentrais(cliente.codCliente);
                        }
                        cliente.RetornaContatosCliente(cmd);
                    }
                }
                // Same unit exclusions as RetornaClientePortal before product validation.
                if (!cliente.unidade.Equals(0) && !cliente.unidade.Equals(9996) && !cliente.unidade.Equals(9997))
                {
                    new Util.LiberacaoModuloUtil("", cliente.unidade).ValidaProduto();
                }
                MigrationConfigPortalRemoveAppSettings();
                return cliente;
            }
            catch (Exception ex)
            {
                // Every failure is logged first.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Both recovery paths run the schema script and then return RetornaClientePortal's
                // result for the same client code.
                if (ex.ToString().Contains("AlteroSenhaPadrao"))
                {

                    try
                    {
                        AtualizaBancoScripts.AdicionaAlteraSenhaPadrao();
                        return RetornaClientePortal(@params.codigoCliente);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }

                }
                else if (ex.Message.Contains("VisualizaDetalhesContrato") || ex.Message.Contains("ConfigPortalContrato") || ex.Message.Contains("ConfigPortalRastreamento") || ex.Message.Contains("ConfigPortalAceite") || ex.Message.Contains("LimiteDataRetroativa"))
                {
                    // Configuration columns, including LimiteDataRetroativa, are added by this
                    // migration before the load is repeated.
                    AtualizaBancoScripts.MigrationConfigPortalBanco();
                    return RetornaClientePortal(@params.codigoCliente);
                }
                else
                {
                    // Any other error is rethrown.
                    throw ex;
                }

            }
        }

        /// <summary>
        /// Reads contract data only. VisualizaDetalhesContrato and LimiteDiasVisualizaCritica are
        /// selected but not mapped; when those columns are missing, the query fails and the catch
        /// runs a configuration migration and a retry. No match returns a default struct whose
        /// service list is null.
        /// </summary>
        public static ClienteContrato BuscarContratoCliente(int codCliente)
        {
            try
            {
                ClienteContrato clienteContrato = default(ClienteContrato);
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(@"
                    SELECT 
                        c.Modalidade,
                        c.DiaVencimento,
                        c.FaturaLote,
                        c.ValorME,
                        cc.NumContrato,
                        cc.TérminoContrato,
                        ISNULL(c.primeiroFaturamento,getDate()) PrimeiroFaturamento,
                        cP.VisualizaDetalhesContrato,
                        cP.LimiteDiasVisualizaCritica
                    FROM Clientes AS c
                    LEFT JOIN ClientesContratos cc ON cc.CodCliente = c.CODCLIENTE
                    LEFT JOIN ConfiguracoesPortal cP ON cP.Uni_Codigo = c.Unidade
                    WHERE c.CodCliente = @codCliente", conn))
                    {
                        cmd.Parameters.AddWithValue("@codCliente", codCliente);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();
                                clienteContrato.numContrato = Funcoes.Nz(Funcoes.DbNull(dr, "NumContrato"), "").ToString();
                                // FaturaLote is converted directly to a boolean from the client
                                // row.
                                clienteContrato.faturaLote = Convert.ToBoolean(Funcoes.DbNull(dr, "FaturaLote"));
                                clienteContrato.modalidade = dr["Modalidade"].ToString();
                                clienteContrato.primeiroFaturamento = Convert.ToDateTime(Funcoes.DbNull(dr, "PrimeiroFaturamento"));
                                clienteContrato.terminoContrato = Convert.ToDateTime(Funcoes.DbNull(dr, "TérminoContrato"));
                                // ValorME becomes valorMonitoramento here, while the portal
                                // loaders store the same column in valorMensal.
                                clienteContrato.valorMonitoramento = Convert.ToDecimal(Funcoes.DbNull(dr, "ValorME"));
                                clienteContrato.diaVencimento = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "DiaVencimento"), "0"));
                                // Service lines are built on a separate connection with the same
                                // rules as in the portal loaders.
                                clienteContrato.servicosContratados = ServicosAdicionaisPortal.BuscarServicosAdicionais(codCliente);
                            }
                        }
                    }
                }
                return clienteContrato;
            }
            catch (Exception ex)
            {
                // A missing configuration column triggers the migration and a repeat call with the
                // same client code.
                if (ex.Message.Contains("VisualizaDetalhesContrato") || ex.Message.Contains("ConfigPortalContrato") || ex.Message.Contains("ConfigPortalRastreamento") || ex.Message.Contains("ConfigPortalAceite") || ex.Message.Contains("LimiteDiasVisualizaCritica"))
                {
                    AtualizaBancoScripts.MigrationConfigPortalBanco();
                    return BuscarContratoCliente(codCliente);
                }
                else
                {
                    // Any other error is wrapped with only its message and source.
                    throw new Exception(ex.Message + " - " + ex.Source);
                }

            }
        }
        #endregion

        /// <summary>
        /// One contract line shown in the portal: either a stored additional service, or a
        /// MONITORAMENTO or COMODATO line derived from the client's contract values.
        /// </summary>
        public class ServicosAdicionaisPortal
        {
            public int cliSerContCodigo;
            public string cliSerContDescricao;
            public int serCodigo;
            public decimal cliSerContQuantidade;
            public decimal cliSerContValor;
            public string cliContNumeroContrato;
            public System.DateTime dataCadastro;

            /// <summary>
            /// Sets numbers to 0 and texts to empty; dataCadastro stays at default(DateTime) unless
            /// a stored service fills it.
            /// </summary>
            public ServicosAdicionaisPortal()
            {
                cliSerContCodigo = 0;
                cliSerContDescricao = string.Empty;
                serCodigo = 0;
                cliSerContQuantidade = 0;
                cliSerContValor = 0;
                cliContNumeroContrato = string.Empty;
            }

            /// <summary>
            /// Returns the lines in the order MONITORAMENTO, COMODATO, then each stored service.
            /// Example: ValorNF 150, services of 30 and 20, and comodato 40 give MONITORAMENTO 60,
            /// COMODATO 40, then the two services. When ValorNF is 0, ValorME takes its place, and
            /// a remainder of zero or less produces no MONITORAMENTO line.
            /// </summary>
            public static List<ServicosAdicionaisPortal> BuscarServicosAdicionais(int codCliente)
            {
                try
                {
                    List<ServicosAdicionaisPortal> servicosAdicionaisPortal = new List<ServicosAdicionaisPortal>();
                    // The subquery takes each service's description from ServiçosAdicionais by its
                    // internal code.
                    string cmdSQLServicosAdicionais = @"
                    Select *, 
                    (Select Descrição From ServiçosAdicionais Where CodInterno=ClientesServiçosAdicionais.CodServiço) As DescServ 
                    FROM ClientesServiçosAdicionais 
                    WHERE CodCliente = @CodCliente";
                    string cmdSQLServicosContrato = @"Select ValorNF, ValorComodato, ValorME From Clientes WHERE CodCliente = @CodCliente";
                    List<ServicosAdicionaisPortal> servicosAdicionaisItemContrato = new List<ServicosAdicionaisPortal>();
                    using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                    {
                        conn.Open();
                        using (SqlCommand cmd = new SqlCommand(cmdSQLServicosAdicionais, conn))
                        {
                            cmd.Parameters.AddWithValue("@CodCliente", codCliente);
                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    ServicosAdicionaisPortal servicoPortal = new ServicosAdicionaisPortal();
                                    servicoPortal.cliSerContDescricao = dr["DescServ"].ToString();
                                    // Quantidade is parsed from its text as an integer and then
                                    // widened to decimal.
                                    servicoPortal.cliSerContQuantidade = (decimal)Convert.ToInt32(dr["Quantidade"].ToString());
                                    // A NULL service value goes through DbNull before conversion,
                                    // and this value feeds the remainder sum below.
                                    servicoPortal.cliSerContValor = Convert.ToDecimal(Funcoes.DbNull(dr, "ValorServiço"));
                                    servicoPortal.dataCadastro = Convert.ToDateTime(Funcoes.DbNull(dr, "DataCadastro"));
                                    servicosAdicionaisPortal.Add(servicoPortal);
                                }
                            }
                            // The second query reuses the command and its @CodCliente parameter
                            // once the first reader has closed.
                            cmd.CommandText = cmdSQLServicosContrato;
                            // Both stay 0 when the client row is missing, and then no synthetic
                            // line is added.
                            decimal valorNF = 0, valorComodato = 0;
                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                if (dr.Read())
                                {
                                    // A ValorNF of 0 falls back to ValorME as the contract total.
                                    valorNF = (Convert.ToDecimal(Funcoes.DbNull(dr, "ValorNF")) == 0) ? Convert.ToDecimal(Funcoes.DbNull(dr, "ValorME")) : Convert.ToDecimal(Funcoes.DbNull(dr, "ValorNF"));
                                    valorComodato = Convert.ToDecimal(Funcoes.DbNull(dr, "ValorComodato"));
                                }
                            }
                            // The monitoring share is whatever remains of the total after the
                            // stored services and the comodato; it is added only when positive.
                            if ((valorNF - servicosAdicionaisPortal.Sum(v => v.cliSerContValor) - valorComodato) > 0)
                            {
                                ServicosAdicionaisPortal servicoPortal = new ServicosAdicionaisPortal();
                                servicoPortal.cliSerContDescricao = "MONITORAMENTO";
                                servicoPortal.cliSerContValor = valorNF - servicosAdicionaisPortal.Sum(v => v.cliSerContValor) - valorComodato;
                                servicoPortal.cliSerContQuantidade = 1;
                                servicosAdicionaisItemContrato.Add(servicoPortal);
                            }
                            // The comodato gets its own line whenever its value is positive,
                            // whether or not a monitoring remainder exists.
                            if (valorComodato > 0)
                            {
                                ServicosAdicionaisPortal comodato = new ServicosAdicionaisPortal();
                                comodato.cliSerContDescricao = "COMODATO";
                                comodato.cliSerContValor = valorComodato;
                                comodato.cliSerContQuantidade = 1;
                                servicosAdicionaisItemContrato.Add(comodato);
                            }
                            // The stored services follow the synthetic lines, so the portal lists
                            // the derived items first.
                            servicosAdicionaisItemContrato.AddRange(servicosAdicionaisPortal);
                        }
                    }
                    return servicosAdicionaisItemContrato;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message + " - " + ex.Source);
                }
            }
        }

        /// <summary>
        /// Maps each ConfigPortal* column to a switch that is true only when the stored value is 1.
        /// With no matching row every switch stays false (default struct); with several rows the
        /// last one read wins. Any SqlException is logged, the configuration migration runs, and
        /// the method calls itself again with the same arguments.
        /// </summary>
        public static LiberacoesPortal RetornaConfigLiberacoesPortal(int unidade, int codConfig)
        {
            LiberacoesPortal liberacoesPortal = default(LiberacoesPortal);
            try
            {
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new System.Data.SqlClient.SqlCommand(@"SELECT * FROM ConfiguracoesPortal WHERE Uni_Codigo = @Unidade and ConPor_Codigo = @CodConfig", conn))
                    {
                        cmd.Parameters.AddWithValue("@Unidade", unidade);
                        cmd.Parameters.AddWithValue("@CodConfig", codConfig);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // ConfigPortalAceite feeds aceiteDigital, which the portal loaders
                                // then combine with the unit's UsaAceite flag.
                                liberacoesPortal.aceiteDigital = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalAceite")) == 1;
                                liberacoesPortal.boleto = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalBoleto")) == 1;
                                // The monitoring switch is read from the ConfigPortalEventos
                                // column.
                                liberacoesPortal.monitoramento = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalEventos")) == 1;
                                liberacoesPortal.rastreamento = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalRastreamento")) == 1;
                                liberacoesPortal.notaFiscal = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalNFE")) == 1;
                                liberacoesPortal.os = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalOS")) == 1;
                                liberacoesPortal.contrato = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalContrato")) == 1;
                                liberacoesPortal.sac = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalSAC")) == 1;
                                liberacoesPortal.viagem = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalViagem")) == 1;
                                liberacoesPortal.telefonesUteis = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalFoneUtil")) == 1;
                                liberacoesPortal.documentosUteis = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalDocumentoUtil")) == 1;
                                liberacoesPortal.dadosConta = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalDadosConta")) == 1;
                                liberacoesPortal.cartao = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalCartaoCredito")) == 1;
                                // enviaLista comes from ConfigPortalListaChave and is copied into
                                // enviaListaChave by the loaders.
                                liberacoesPortal.enviaLista = Convert.ToInt32(Funcoes.DbNull(dr, "ConfigPortalListaChave")) == 1;
                            }
                        }
                    }
                }
                return liberacoesPortal;
            }
            catch (SqlException ex)
            {
                // SQL errors of any kind take this path: log, migrate, retry.
                LogHandler.WriteErrorLog("RetornaConfigLiberacoesPortal", $"{ex.Message}", "Clientes");
                AtualizaBancoScripts.MigrationConfigPortalBanco();
                return RetornaConfigLiberacoesPortal(unidade, codConfig);
            }
            catch (Exception ex)
            {
                // Non-SQL errors that name a configuration column also trigger the migration; any
                // other error is logged and rethrown.
                if (ex.Message.Contains("ConfigPortalContrato") || ex.Message.Contains("ConfigPortalRastreamento") || ex.Message.Contains("ConfigPortalAceite"))
                {
                    AtualizaBancoScripts.MigrationConfigPortalBanco();
                    return RetornaConfigLiberacoesPortal(unidade, codConfig);
                }

                LogHandler.WriteErrorLog("RetornaConfigLiberacoesPortal", $"{ex.Message}", "Clientes");
                throw ex;
            }
        }

        /// <summary>
        /// Removes the per-feature keys from the application settings through
        /// Funcoes.RemoveTagAppSettings; both portal loaders call it after each successful load.
        /// </summary>
        public static void MigrationConfigPortalRemoveAppSettings()
        {
            Funcoes.RemoveTagAppSettings("OS");
            Funcoes.RemoveTagAppSettings("SAC");
            Funcoes.RemoveTagAppSettings("NFE");
            Funcoes.RemoveTagAppSettings("BOLETO");
            Funcoes.RemoveTagAppSettings("EVENTOS");
            Funcoes.RemoveTagAppSettings("COMUNICACAO");
            Funcoes.RemoveTagAppSettings("RASTREAMENTO");
            Funcoes.RemoveTagAppSettings("DADOS_CONTA");
            Funcoes.RemoveTagAppSettings("CARTAO_CREDITO");
            Funcoes.RemoveTagAppSettings("TELEFONES_UTEIS");
            Funcoes.RemoveTagAppSettings("DOCUMENTOS_UTEIS");
        }

        /// <summary>
        /// Writes a logout entry to the login log unless the name parses as an int. For example,
        /// "12345" is skipped and "abc" is logged. Every error is swallowed, so the method does not
        /// throw.
        /// </summary>
        public static void RealizaLogout(string nomeCliente)
        {
            try
            {
                // Local helper built on int.TryParse; values outside the int range count as
                // non-numeric and are logged.
                bool IsNumeric(string s) => int.TryParse(s, out _);

                if (!IsNumeric(nomeCliente))
                    V2.Login.GravarLog(nomeCliente, "Logout", Funcoes.ObterVersaoPortal(), "Portal Service", 0);
            }
            catch { }

        }

        /// <summary>
        /// Reads the client's Chave from Chaves, builds the URL from unidade and
        /// empresaMonitoramento, and passes both to V2.Moni.RetornaCodigoClienteCentral. It relies
        /// on RetornaInformacoesMonitoramento having set empresaMonitoramento first. On any failure
        /// the code is set to 0 and the exception is only traced.
        /// </summary>
        private void GetSegundoCodigoMoni()
        {
            try
            {
                this.segundoCodigoMoni = V2.Moni.RetornaCodigoClienteCentral(V2.Moni.RetornaURLMoni(this.unidade, this.empresaMonitoramento), Convert.ToString(Funcoes.Pesquisa("Chave", "Chaves", $"CodCliente = {this.codCliente}", false)));
            }
            catch (Exception ex)
            {
                this.segundoCodigoMoni = 0;
                System.Diagnostics.Trace.Write(ex);
            }
        }

        /// <summary>
        /// Reads the unit's default, active connection row and sets empresaMonitoramento and
        /// tipoConexao. With no such row both keep their current values, which are 0 on a new
        /// instance. It runs on the caller's command, so any earlier reader on it must be closed,
        /// and errors are replaced by a generic message without the original exception attached.
        /// </summary>
        private void RetornaInformacoesMonitoramento(SqlConnection con, SqlCommand cmd, int unidade)
        {
            try
            {
                cmd.Parameters.Clear();
                cmd.CommandText = @"SELECT
	                                TipoConexão,
                                    IDSigma
                                FROM ConexãoSigma
                                WHERE ConexãoPadrão = 1 AND ISNULL(Inativo, 0) = 0 AND Unidade = @unidade";
                // The parameter is typed as Int, so the unit is compared as a number.
                cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = unidade;
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        this.empresaMonitoramento = Convert.ToInt32(Funcoes.DbNull(dr, "IDSigma"));
                        this.tipoConexao = Convert.ToInt32(Funcoes.DbNull(dr, "TipoConexão"));

                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível obter as informações de monitoramento.");
            }

        }

        /// <summary>
        /// Rebuilds contatos from ProspectsContatos, collecting rows linked to the client code and
        /// rows linked to the prospect whose codCliente is this client.
        /// </summary>
        private void RetornaContatosCliente(SqlCommand cmd)
        {
            try
            {
                this.contatos = new List<ContatoCliente>();
                cmd.Parameters.Clear();
                // AND binds before OR, so the Inativo filter applies only to rows matched through
                // the prospect; rows matched by codCliente are returned whatever their Inativo
                // value.
                cmd.CommandText = @"SELECT pc.codContato, pc.CodProspect, pc.Nome, pc.Fone1, pc.Fone2, pc.Celular, pc.email
                                FROM ProspectsContatos pc
                                LEFT JOIN Prospects p ON (p.codCliente = @codcliente)
                                WHERE pc.codCliente = @codcliente OR pc.CodProspect = p.CodProspect AND ISNULL(pc.Inativo, 0) = 0";
                cmd.Parameters.AddWithValue("@codcliente", codCliente);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Each row fills a new struct, including codProspect, which
                        // AtualizarCliente later uses to delete prospect-linked rows.
                        ContatoCliente contato = default(ContatoCliente);
                        contato.codProspect = Convert.ToInt32(Funcoes.DbNull(dr, "CodProspect"));
                        contato.codContato = Convert.ToInt32(Funcoes.DbNull(dr, "codContato"));
                        contato.nome = Convert.ToString(Funcoes.DbNull(dr, "Nome"));
                        contato.telefone = Convert.ToString(Funcoes.DbNull(dr, "Fone1"));
                        contato.telefone2 = Convert.ToString(Funcoes.DbNull(dr, "Fone2"));
                        contato.celular = Convert.ToString(Funcoes.DbNull(dr, "Celular"));
                        contato.email = Convert.ToString(Funcoes.DbNull(dr, "email"));
                        this.contatos.Add(contato);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível obter as informações de monitoramento.");
            }
        }


        /// <summary>
        /// Credentials for BuscarDadosCliente. usuario is an e-mail, a client code or a CPF/CNPJ;
        /// senha is plain text compared with the decrypted stored password.
        /// </summary>
        public struct ClienteCommand
        {
            public string usuario;
            public string senha;
        }

        /// <summary>
        /// Returns a masked view of the card stored in the client row, or null when the row is
        /// missing or the holder name is empty.
        /// </summary>
        public static CartaoCredito BuscarDadosCartao(int codCliente)
        {
            try
            {
                // dynamic defers member binding to run time, so the names assigned below must
                // match CartaoCredito's members or the call fails at run time.
                dynamic clientHasCreditCard = new CartaoCredito();

                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(@"SELECT BrasPagCCV as ccv, 
                            BrasPagExpiracao as expiracao, 
                            BrasPagNomeCartão as nome, 
                            BrasPagNúmeroCartão as numero
                          FROM CLIENTES WHERE CodCliente = @codigo", con))
                    {
                        cmd.Parameters.Add("@codigo", SqlDbType.Int).Value = codCliente;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                object creditCardHolderName = Funcoes.DbNull(dr, "nome");
                                if (creditCardHolderName != null && creditCardHolderName.ToString() != "")
                                {
                                    clientHasCreditCard.nome = creditCardHolderName.ToString();
                                    clientHasCreditCard.expiracao = Funcoes.DbNull(dr, "expiracao").ToString();

                                    string creditCardNumber = Funcoes.DbNull(dr, "numero").ToString();
                                    // Blank or all-numeric stored values are shown as "XXXX". Any
                                    // other value is decrypted in the reverse order of
                                    // GravarCartaoCreditoPortal: DescryptTextP keyed by the expiry
                                    // first, then DescriptografaSenha.
                                    string numeroCartao = String.IsNullOrWhiteSpace(creditCardNumber) || Funcoes.isNumeric(creditCardNumber)
                                            ? "XXXX"
                                            : Funcoes.DescriptografaSenha(Funcoes.DescryptTextP(creditCardNumber, clientHasCreditCard.expiracao));

                                    // Keeps the last four characters: a decrypted
                                    // "4111111111111111" is shown as "**** **** **** 1111", and
                                    // the XXXX case as "**** **** **** XXXX".
                                    clientHasCreditCard.numero = "**** **** **** " + numeroCartao.Substring(numeroCartao.Length - 4);
                                    // The security code is not returned, only a fixed mask.
                                    clientHasCreditCard.ccv = "***";
                                    return clientHasCreditCard;
                                }

                            }
                        }
                    }
                }

                return null;

            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// True only when the unit's ConPor_AlteraFormaPgtoAutomatico flag is set and a card
        /// payment code was found (non-zero).
        /// </summary>
        private static bool AtualizaFormaPagamento(int unidade, int codFormaPgtoCartaoInside)
        {
            return Convert.ToBoolean(Funcoes.Pesquisa("ConPor_AlteraFormaPgtoAutomatico", "ConfiguracoesPortal", "Uni_Codigo = " + unidade, false))
                               && !codFormaPgtoCartaoInside.Equals(0);
        }

        /// <summary>
        /// Grava no banco de dados as informações passadas como parametro para realizarmos a inclusão de cartão de crédito.
        /// </summary>
        /// <param name="codCliente">Código do cliente que solicitou a alteração.</param>
        /// <param name="ccv">Código de segurança contido no cartão.</param>
        /// <param name="numero">Código do cartão de crédito que o cliente deseja cadastrar no sistema.</param>
        /// <param name="validade">Data de validade que consta no cartão de crédito do cliente.</param>
        /// <param name="nome">Nome contido no cartão de crédito do cliente.</param>
        /// <param name="unidade">Unidade na qual o cliente foi cadastrado no sistema.</param>
        /// <returns>true</returns>
        public static bool GravarCartaoCreditoPortal(int codCliente, string ccv, string numero, string validade, string nome, int unidade, string token)
        {
            try
            {
                // Reads the payment method code for Bloqueto 901; Convert.ToInt16 requires the
                // code to fit in a short.
                var codFormaPgtoCartao = Convert.ToInt16(Funcoes.Pesquisa("CodFormaPagto", "FormasPagto", "Bloqueto = 901", false));
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    // When AtualizaFormaPagamento allows it, the same UPDATE also switches
                    // FormaPagamento to that code, written into the text as a number. InCardToken
                    // is cleared and the new token goes into IncardTokenInside.
                    using (SqlCommand cmd = new SqlCommand(String.Format(@"UPDATE CLIENTES SET
                            {0}
                            BrasPagCCV = @ccv, 
                            BrasPagExpiracao = @expiracao, 
                            BrasPagNomeCartão = @nome, 
                            BrasPagNúmeroCartão = @numero,
                            InCardToken = NULL,
                            IncardTokenInside = @token
                            WHERE CodCliente = @codigo", AtualizaFormaPagamento(unidade, codFormaPgtoCartao) ? $"FormaPagamento = {codFormaPgtoCartao}," : string.Empty), con))
                    {

                        cmd.Parameters.Add("@codigo", SqlDbType.Int).Value = codCliente;
                        cmd.Parameters.Add("@expiracao", SqlDbType.NVarChar).Value = validade;
                        // Number and security code are encrypted twice, first with
                        // CriptografaSenha and then with EncryptTextP keyed by the expiry string,
                        // so the same expiry is needed to read them back.
                        cmd.Parameters.Add("@numero", SqlDbType.NVarChar).Value = Funcoes.EncryptTextP(Funcoes.CriptografaSenha(numero), validade);
                        cmd.Parameters.Add("@ccv", SqlDbType.NVarChar).Value = Funcoes.EncryptTextP(Funcoes.CriptografaSenha(ccv), validade);
                        cmd.Parameters.Add("@nome", SqlDbType.NVarChar).Value = nome;
                        cmd.Parameters.Add("@token", SqlDbType.NVarChar).Value = token;
                        cmd.ExecuteNonQuery();
                    }
                }

                // Notification is optional per unit: the log row and the e-mail are written only
                // when ConPor_ExibeAlteracaoCartao is true.
                if (Convert.ToBoolean(Funcoes.Pesquisa("ConPor_ExibeAlteracaoCartao", "ConfiguracoesPortal", "Uni_Codigo = " + unidade, false)))
                {
                    try
                    {
                        // The message names the padded client code and the client's name from a
                        // separate lookup.
                        string mensagem = String.Format(@"Cliente {0}-{1} 
                                        alterou os dados do cartão de crédito vinculado ao seu cadastro.", Funcoes.PadLeft(codCliente, 6), Funcoes.Pesquisa("Nome", "Clientes", $"CodCliente ={codCliente}", false));

                        // The audit row is written before the e-mail, so it exists even if sending
                        // fails.
                        GravarLogCartao(mensagem, codCliente);

                        // The recipient comes from ConPor_EmailAlteracaoCartao for the unit, and
                        // the body adds a line asking staff to check the data.
                        Email.EnviarEmailPortal(Convert.ToInt32(unidade),
                                                    Funcoes.Pesquisa("ConPor_EmailAlteracaoCartao", "ConfiguracoesPortal", "Uni_Codigo = " + unidade, false).ToString(),
                                                    $"Alteração de cartão de crédito via Portal do Cliente",
                                                    mensagem + "<br/>" + "Por favor, verifique os dados no sistema Service.", "", AlteraTipoEmailPortal.CARTAO_CREDITO);
                    }
                    catch
                    {
                        // Log and mail failures are swallowed, so a saved card still returns true.
                        System.Console.WriteLine("E-mail do cartão de crédito não enviado!");
                    }
                }

                return true;

            }
            catch (Exception ex)
            {
                // Database or encryption failures before this point are logged and rethrown.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }

        }

        /// <summary>
        /// Adds one row to LogCartaoCreditoPortal stamped with the database server's time. Errors
        /// are ignored, so a logging failure does not reach the caller.
        /// </summary>
        private static void GravarLogCartao(string mensagem, int codCliente)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(@"INSERT INTO LogCartaoCreditoPortal (CodCliente, Log, DataHora) VALUES (@codCliente, @log, GETDATE())", con))
                    {
                        cmd.Parameters.Add("@codCliente", SqlDbType.Int).Value = codCliente;
                        cmd.Parameters.Add("@log", SqlDbType.NVarChar).Value = mensagem;
                        cmd.ExecuteNonQuery();
                    }

                }
            }
            catch { }
        }

        /// <summary>
        /// Recupera a senha de um cliente no Portal.
        /// </summary>
        /// <param name="email">Cada cliente pode ter mais de um e-mail cadastrado no sistema, passe aqui o e-mail que é utilizado para logar no Portal no qual você deseja recuperar a senha.</param>
        /// <param name="codigo">O código do cliente no qual a senha será recuperada.</param>
        public static bool RecuperarSenha(string email, int codigo, string link)
        {
            try
            {
                if (ObterEmails(codigo).Where(x => x.Trim() == email).Count() > 0)
                {
                    // The recovery id is CriptografaSenha of the local time text plus the padded
                    // client code, lowercased, appended after "#/login?idRecuperacao=" on the
                    // caller's base link.
                    link = link + "#/login?idRecuperacao=" + Funcoes.CriptografaSenha(DateTime.Now.ToString() + Funcoes.PadLeft(codigo, 10)).ToLower();
                    // The client's unit selects the mail settings used by EnviarEmailPortal.
                    int unidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Clientes", "CodCliente = " + codigo, false));
                    string mensagem = email + ",<br>" +
                                "Para redefinir sua senha do Portal do Cliente, acesse o " + String.Format("<a href=\"{0}\">link temporário</a>", link) + " abaixo e informe sua nova senha: " + "<br><br>" +
                                String.Format("<a href=\"{0}\">{0}</a>", link) + "<br><br>" +
                                "Qualquer dúvida acesse o Portal do Cliente ou entre em contato com a empresa." +
                                "<br><br><hr> <b>Caso não tenha solicitado uma nova senha, por favor, ignore este e-mail.</b>" +
                                "<br>E-mail automático, por favor, não responda este e-mail.";
                    // The HTML body carries the link twice, once as link text and once as the
                    // visible address.
                    Email.EnviarEmailPortal(unidade, email, $"Recuperação de Senha - Portal do Cliente", mensagem, "", AlteraTipoEmailPortal.DEFAULT);
                    return true;
                }
                else
                {
                    // With no matching address, no e-mail is sent and the caller gets false.
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Recupera a senha de um cliente no Portal.
        /// </summary>
        /// <param name="email">Cada cliente pode ter mais de um e-mail cadastrado no sistema, passe aqui o e-mail que é utilizado para logar no Portal no qual você deseja recuperar a senha.</param>
        /// <param name="codigo">O código do cliente no qual a senha será recuperada.</param>
        public static void RecuperarSenhaPortal(string email, int codigo, string link)
        {
            try
            {
                // Unlike RecuperarSenha, this does not check the e-mail against the client and
                // appends the id directly to the given link, so the caller supplies any route or
                // query prefix.
                link = link + Funcoes.CriptografaSenha(DateTime.Now.ToString() + Funcoes.PadLeft(codigo, 10)).ToLower();
                int unidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Clientes", "CodCliente = " + codigo, false));
                string mensagem = email + ",<br>" +
                            "Para redefinir sua senha do Portal do Cliente, acesse o " + String.Format("<a href=\"{0}\">link temporário</a>", link) + " abaixo e informe sua nova senha: " + "<br><br>" +
                            String.Format("<a href=\"{0}\">{0}</a>", link) + "<br><br>" +
                            "Qualquer dúvida acesse o Portal do Cliente ou entre em contato com a empresa." +
                            "<br><br><hr> <b>Caso não tenha solicitado uma nova senha, por favor, ignore este e-mail.</b>" +
                            "<br>E-mail automático, por favor, não responda este e-mail.";
                Email.EnviarEmailPortal(unidade, email, $"Recuperação de Senha - Portal do Cliente", mensagem, string.Empty, AlteraTipoEmailPortal.DEFAULT);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Obtém os endereços de e-mails de um cliente no sistema. (Pode ter mais de um separado por ponto e vírgula.)
        /// </summary>
        /// <param name="codigo">Código do cliente no sistema.</param>
        /// <returns>Todos os Emails cadastrados para o cliente.</returns>
        public static string[] ObterEmails(int codigo)
        {
            try
            {
                // Pesquisa's result is split on ';' without trimming, so entries can keep
                // surrounding spaces. An absent row surfaces as a NullReferenceException and is
                // reported as invalid data.
                return Funcoes.Pesquisa("Email", "Clientes", "CodCliente = " + codigo, false).ToString().Split(Convert.ToChar(";"));
            }
            catch (NullReferenceException ex)
            {
                throw new Exception("Dados inválidos, não é possível realizar a solicitação.");
            }
        }

        /// <summary>
        /// Generates the yearly debt-clearance PDF for one client and year and returns its file
        /// name, or "" when the year has no qualifying paid items. Each company, grouped by the
        /// Conciliadora value of each item's company, gets its own section.
        /// </summary>
        public static string ImprimirDeclaracaoQuitacaoAnualDebito(int codCliente, int ano)
        {
            string retorno = "";
            try
            {
                // Combines three branches with UNION ALL. The first takes paid billing or
                // standalone receivables of the year when the client's balance for those
                // operations in that year is 0. The second takes paid grouped receivables under
                // the same rule for both group and originals. The third takes invoiced,
                // non-cancelled, fully bonified bonuses of that year, using Data for both dates.
                // UNION ALL names columns after the first SELECT, so the bonus branch's Pagamento
                // alias is still read as DataPagamento.
                string strSQL = @"SELECT
	                            ContasReceber.Empresa,
	                            ContasReceber.Cliente,
                                ContasReceber.VencimentoOriginal,
                                ContasReceber.Número,
                                ContasReceber.DataPagamento
                            FROM ContasReceber
                            WHERE Saldo=0
                                AND ContasReceber.Cliente = @cliente
                                AND YEAR(ContasReceber.VencimentoOriginal) = @ano
                                AND (LEFT(ContasReceber.Operação, 3) = 'Fat'
                                    OR ContasReceber.Operação = 'AvulsoCR')
                                AND ISNULL(
                                            (SELECT SUM(Saldo)
                                            FROM ContasReceber AS Cli1
                                            WHERE Cli1.Cliente=ContasReceber.Cliente
                                                AND YEAR(Cli1.VencimentoOriginal)=@ano
                                                AND (LEFT(Cli1.Operação, 3)='Fat'
                                                    OR Cli1.Operação='AvulsoCR')),0) = 0

                            UNION ALL

                            SELECT 
	                            ContasReceberAgrupadas.Empresa,
	                            ContasReceberAgrupadas.Cliente,
                                ContasReceberAgrupadas.VencimentoOriginal,
                                ContasReceberAgrupadas.Número,
                                ContasReceber.DataPagamento
                            FROM ContasReceberAgrupadas
                            INNER JOIN ContasReceber ON ContasReceberAgrupadas.DuplAgrupada=ContasReceber.Planílha
                            WHERE ContasReceber.Saldo = 0
	                            AND ContasReceberAgrupadas.Cliente = @cliente
	                            AND YEAR(ContasReceberAgrupadas.VencimentoOriginal) = @ano
	                            AND ContasReceber.Operação = 'Grupo'
	                            AND ISNULL(
                                            (SELECT SUM(Saldo)
                                            FROM ContasReceber AS Cli1
                                            WHERE Cli1.Cliente=ContasReceber.Cliente
                                                AND YEAR(VencimentoOriginal) = @ano
                                                AND (Operação = 'Grupo')), 0
			                            ) = 0
	                            AND (ContasReceberAgrupadas.Operação='AvulsoCR'
                                    OR Left(ContasReceberAgrupadas.Operação, 3)='Fat')
  
	                            AND ISNULL(
                                            (SELECT SUM(Saldo)
                                            FROM ContasReceber AS Cli2
                                            WHERE Cli2.Cliente=ContasReceberAgrupadas.Cliente
                                                AND YEAR(Cli2.VencimentoOriginal) = @ano
                                                AND (LEFT(Cli2.Operação, 3)='Fat'
                                                    OR Cli2.Operação='AvulsoCR')),0
			                                ) = 0
					   
                            UNION ALL

                            SELECT
	                            0 AS Empresa,
	                            ClientesBonificações.CodCliente AS Cliente,
                                DATA AS VencimentoOriginal,
	                            'Bonificação' AS Número,
                                DATA AS Pagamento
                            FROM ClientesBonificações
                            WHERE ISNULL(Cancelado, 0) = 0
                                AND ISNULL(Faturada, 0) <> 0
                                AND ISNULL(BonificaIntegral, 0) <> 0
                                AND ClientesBonificações.CodCliente = @cliente
                                AND YEAR(ClientesBonificações.Data) = @ano

                            ORDER BY Empresa, VencimentoOriginal";
                List<QuitacaoDeb> debitos = new List<QuitacaoDeb>();
                // Distinct company codes in first-seen order, which sets the order of the
                // sections.
                List<int> empresas = new List<int>();

                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                    {

                        cmd.Parameters.Add("@ano", SqlDbType.Int).Value = ano;
                        cmd.Parameters.Add("@cliente", SqlDbType.Int).Value = codCliente;

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                QuitacaoDeb c = default(QuitacaoDeb);
                                c.cliente = Convert.ToInt32(Funcoes.DbNull(dr, "Cliente"));
                                c.vencimento = Convert.ToDateTime(Funcoes.DbNull(dr, "VencimentoOriginal"));
                                c.pagamento = Convert.ToDateTime(Funcoes.DbNull(dr, "DataPagamento"));
                                c.numero = dr["Número"].ToString();
                                // Each row's company becomes that company's Conciliadora through a
                                // separate lookup, so rows from companies sharing a Conciliadora
                                // fall into one section.
                                c.empresa = Convert.ToInt32(Funcoes.Pesquisa("Conciliadora", "Empresas", "CodEmpresa = " + dr["Empresa"], false));
                                debitos.Add(c);

                                // Adds the code only the first time it appears.
                                if (empresas.Where(e => e == c.empresa).Count() == 0)
                                {
                                    empresas.Add(c.empresa);
                                }
                            }
                        }

                        // Nothing qualifying means no file is created and the caller gets an empty
                        // name.
                        if (empresas.Count == 0)
                        {
                            return "";
                        }
                        else
                        {
                            // The name carries a yyyyMMddhhmmss timestamp, where hh is the 12-hour
                            // clock.
                            retorno = "quitacaoDebitos" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".pdf";

                            // A4 page with 10-point margins on every side.
                            Document document = new Document(iTextSharp.text.PageSize.A4, 10f, 10f, 10f, 10f);
                            // Slashes in the PDF folder path are doubled before the name is
                            // appended; PdfWriter writes to this FileStream as the document is
                            // built.
                            PdfWriter.GetInstance(document, new FileStream(Funcoes.RetornaPastaPDF().Replace("/", "//") + retorno, FileMode.Create));

                            Font fonteTitulo = FontFactory.GetFont("Tahoma", 12, Font.BOLD, BaseColor.BLACK);
                            document.Open();
                            string pagina = "";
                            string cidade = "", razao = "";
                            string[] dadosTabela;
                            float[] widthsTab;
                            Font[] fonts;
                            // pagina is empty only before the first section, so every later
                            // section starts on a new page.
                            foreach (int codEmpresa in empresas)
                            {
                                if (pagina != "")
                                    document.NewPage();

                                // Company header: name with tax id, address lines, and a
                                // city/state string used in the closing line.
                                strSQL = "SELECT (RazãoSocial + ' - ' + ISNULL(CGC, '')) AS RazãoSocial,\r\n                                    ISNULL(Endereço,'') + ' - ' + ISNULL(BAIRRO,'') as end1,\r\n                                    'FONE: ' + ISNULL(TELEFONE,'') as end2,\r\n                                    'CEP: ' + ISNULL(CEP,'') + ' ' + ISNULL(Município,'') +'/'+ ISNULL(UF,'') as end3,\r\n                                    ISNULL(Município,'') + ' - ' + ISNULL(UF,'') as city\r\n                                    FROM Empresas WHERE CodEmpresa = " + codEmpresa;
                                using (SqlCommand cmd2 = new SqlCommand(strSQL, conn))
                                {
                                    using (SqlDataReader dr2 = cmd2.ExecuteReader())
                                    {
                                        dr2.Read();
                                        cidade = dr2["city"].ToString();
                                        razao = dr2["RazãoSocial"].ToString();
                                        dadosTabela = new string[4];
                                        dadosTabela[0] = dr2["RazãoSocial"].ToString();
                                        dadosTabela[1] = dr2["end1"].ToString();
                                        dadosTabela[2] = dr2["end2"].ToString();
                                        dadosTabela[3] = dr2["end3"].ToString();
                                    }
                                }

                                // Two-column header with widths 1 to 1.2: the logo image, or an
                                // empty cell when the file is missing, next to the company data.
                                PdfPTable tbl = new PdfPTable(2);
                                tbl.SetWidths(new float[] { 1, 1.2f });
                                tbl.WidthPercentage = 100;
                                tbl.SpacingBefore = 5f;
                                tbl.DefaultCell.Border = 0;

                                String image = AppDomain.CurrentDomain.BaseDirectory + "PortalService/img/imagemQuitacaoPortal.jpg";
                                if (File.Exists(image))
                                {
                                    iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(image);
                                    img.SpacingBefore = (15f);

                                    img.Border = 0;
                                    tbl.AddCell(img);
                                }
                                else
                                {
                                    tbl.AddCell(new Phrase(""));
                                }

                                fonts = new Font[4];
                                fonts[0] = fonteTitulo;
                                fonts[1] = Relatorio.fontePadrao;
                                fonts[2] = Relatorio.fontePadrao;
                                fonts[3] = Relatorio.fontePadrao;
                                widthsTab = new float[1] { 1 };
                                // Company data goes into the second header cell, with the bold
                                // title font for the first line.
                                tbl.AddCell(Relatorio.GerarTabelaColunas(dadosTabela, 1, widthsTab, 2, 1, 4, 3, new int[4], fonts));
                                document.Add(tbl);

                                document.Add(Relatorio.GerarTabela(new string[] { "DECLARAÇÃO DE QUITAÇÃO ANUAL DE DÉBITOS" }, new float[] { 1 }, 1, 1, 20, 20, 0, fonteTitulo));
                                Paragraph linha = new Paragraph(new Chunk(new LineSeparator(0f, 100, BaseColor.BLACK, Element.ALIGN_LEFT, 1)));
                                document.Add(linha);

                                // Recipient block: an empty first line, the padded code and name,
                                // the street line, then CEP and city/state.
                                strSQL = "SELECT Nome, Endereço,NumCasa, Bairro, CEP, Cidade, Estado FROM CLientes WHERE CodCliente = " + codCliente;
                                using (SqlCommand cmd1 = new SqlCommand(strSQL, conn))
                                {
                                    using (SqlDataReader dr1 = cmd1.ExecuteReader())
                                    {
                                        dr1.Read();
                                        dadosTabela = new string[4]{"", String.Format("PARA : {0} - {1}", Funcoes.PadLeft(codCliente, 6), dr1["NOME"].ToString()), dr1["endereço"].ToString() + "," + dr1["NumCasa"].ToString() + " - " + dr1["Bairro"].ToString(),
                                            dr1["Cep"].ToString() + " " + dr1["Cidade"].ToString() + "/" + dr1["Estado"].ToString()};
                                        document.Add(Relatorio.GerarTabelaColunas(dadosTabela, 1, widthsTab, 1, 1, 4, 3, new int[4], fonts));
                                    }
                                }

                                // Setting pagina here also marks that a section has been written,
                                // which triggers NewPage on the next one.
                                pagina = "Em cumprimento ao disposto na Lei 12.007 de 29 de julho de 2009, estamos relacionando abaixo as faturas quitadas por sua empresa como mostra o quadro abaixo:";
                                document.Add(Relatorio.GerarTabela(new string[] { pagina }, new float[] { 1 }, 0, 1, 6, 10, 0, Relatorio.fontePadrao));

                                widthsTab = new float[4] { 1, 1, 1, 1 };
                                dadosTabela = new string[4] { "MÊS", "FATURA", "DATA VENCIMENTO", "DATA PAGAMENTO" };
                                // Column headers for the month, invoice number and the two dates.
                                document.Add(Relatorio.GerarTabela(dadosTabela, widthsTab, 1, 1, 3, 4, 0, Relatorio.fonteNegrito));

                                // Lists only this section's rows, in the query's order by company
                                // and original due date.
                                foreach (var deb in debitos.Where(c => c.empresa == codEmpresa))
                                {
                                    widthsTab = new float[4] { 1, 1, 1, 1 };
                                    // The month name comes from the due date, and both dates are
                                    // shown as dd/MM/yyyy.
                                    dadosTabela = new string[] { Funcoes.nomeMes(deb.vencimento.Month).ToUpper(), deb.numero, deb.vencimento.ToString("dd/MM/yyyy"),
                                        deb.pagamento.ToString("dd/MM/yyyy")};

                                    document.Add(Relatorio.GerarTabela(dadosTabela, widthsTab, 1, 1, 3, 4, 0, Relatorio.fontePadrao));
                                }

                                pagina = "A presente declaração de quitação anual substitui, para comprovação o cumprimento das obrigações do consumidor, referente a quitações dos faturamentos mensais dos débitos do ano de " + ano + " conforme relacionado acima.";

                                // If any receivable due in a year before the declared one still
                                // has a positive balance, a note about pending older invoices is
                                // appended to the closing paragraph.
                                if (Convert.ToDecimal(Funcoes.Pesquisa("Saldo", "ContasReceber", "Saldo >0 AND Year(VencimentoOriginal)<" + ano + " AND Cliente = " + codCliente, false)) > 0)
                                {
                                    pagina += "Porém relacionamos abaixo faturas de períodos anteriores que se encontram pendentes de quitação em nossos registros: ";
                                }
                                document.Add(Relatorio.GerarTabela(new string[] { pagina }, new float[] { 1 }, 0, 1, 6, 10, 0, Relatorio.fontePadrao));

                                pagina = "Esta Declaração não é válida para faturas que foram emitidas através de outro código de Cliente, mesmo que o CPF/CNPJ do cliente seja o mesmo. Para esses casos o cliente irá receber uma declaração respectiva a cada código de cliente cadastrado pela nossa empresa.";
                                document.Add(Relatorio.GerarTabela(new string[] { pagina }, new float[] { 1 }, 0, 1, 6, 15, 0, Relatorio.fontePadrao));

                                // The place-and-date line uses the company's city and today's
                                // date, with the month name from Funcoes.nomeMes.
                                document.Add(Relatorio.GerarTabela(new string[] { cidade.ToUpper() + " " + System.DateTime.Now.Day + " de " + Funcoes.nomeMes(System.DateTime.Now.Month) + " de " + System.DateTime.Now.Year }, new float[] { 1 }, 2, 1, 6, 20, 0, Relatorio.fontePadrao));
                                document.Add(Relatorio.GerarTabela(new string[] { razao.ToUpper() }, new float[] { 1 }, 2, 1, 6, 20, 0, Relatorio.fontePadrao));
                            }
                            // Closing the document finishes the PDF on disk before the name is
                            // returned.
                            document.Close();

                            return retorno;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are rethrown with only the message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the client's name, document and billing address; when no row matches, it returns
        /// a default struct with null strings.
        /// </summary>
        public static ClienteCobranca retornaDadosCobranca(int cliCodigo)
        {
            try
            {
                var cliente = default(ClienteCobranca);

                // Per column, the billing value is taken when any billing field is non-empty;
                // otherwise the main address value is used. NULL != '' is not true, so NULLs count
                // as empty. Example: only CEPCobrança filled gives that CEP plus the empty billing
                // street, not the main street.
                string strSql = @"SELECT CodCliente, Nome, CGCCPF,
	                    (CASE WHEN CEPCobrança != '' OR EndereçoCobrança != '' OR NumCasaCobrança != '' OR BairroCobrança != ''
                            OR Praça != '' OR EstadoCobrança != '' OR ComplementoEndCobrança != '' Then CEPCobrança ELSE CEP END) AS CliCob_Cep,
	                    (CASE WHEN CEPCobrança != '' OR EndereçoCobrança != '' OR NumCasaCobrança != '' OR BairroCobrança != ''
                            OR Praça != '' OR EstadoCobrança != '' OR ComplementoEndCobrança != '' Then EndereçoCobrança ELSE Endereço END) AS CliCob_Endereco,
	                    (CASE WHEN CEPCobrança != '' OR EndereçoCobrança != '' OR NumCasaCobrança != '' OR BairroCobrança != ''
                            OR Praça != '' OR EstadoCobrança != '' OR ComplementoEndCobrança != '' Then NumCasaCobrança ELSE NumCasa END) AS CliCob_Numero,
	                    (CASE WHEN CEPCobrança != '' OR EndereçoCobrança != '' OR NumCasaCobrança != '' OR BairroCobrança != ''
                            OR Praça != '' OR EstadoCobrança != '' OR ComplementoEndCobrança != '' Then BairroCobrança ELSE Bairro END) AS CliCob_Bairro,
	                    (CASE WHEN CEPCobrança != '' OR EndereçoCobrança != '' OR NumCasaCobrança != '' OR BairroCobrança != ''
                            OR Praça != '' OR EstadoCobrança != '' OR ComplementoEndCobrança != '' Then Praça ELSE Cidade END) AS CliCob_Cidade,
	                    (CASE WHEN CEPCobrança != '' OR EndereçoCobrança != '' OR NumCasaCobrança != '' OR BairroCobrança != ''
                            OR Praça != '' OR EstadoCobrança != '' OR ComplementoEndCobrança != '' Then EstadoCobrança ELSE Estado END) AS CliCobEstado,
	                    (CASE WHEN CEPCobrança != '' OR EndereçoCobrança != '' OR NumCasaCobrança != '' OR BairroCobrança != ''
                            OR Praça != '' OR EstadoCobrança != '' OR ComplementoEndCobrança != '' Then ComplementoEndCobrança ELSE ComplEndereço END) AS CliCob_Complemento
                    FROM Clientes WHERE CodCliente = @cliCodigo;";

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(strSql, conn))
                    {
                        cmd.Parameters.Add("@cliCodigo", SqlDbType.Int).Value = cliCodigo;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Each value goes through Nz and then DefaultString, so missing
                                // values become empty strings.
                                cliente.nomeCliente = Funcoes.Nz(Funcoes.DbNull(dr, "Nome"), "").ToString().DefaultString("");
                                cliente.cliCobCep = Funcoes.Nz(Funcoes.DbNull(dr, "CliCob_Cep"), "").ToString().DefaultString("");
                                cliente.cliCobEndereco = Funcoes.Nz(Funcoes.DbNull(dr, "CliCob_Endereco"), "").ToString().DefaultString("");
                                cliente.cliCobNumero = Funcoes.Nz(Funcoes.DbNull(dr, "CliCob_Numero"), "").ToString().DefaultString("");
                                cliente.cliCobComplemento = Funcoes.Nz(Funcoes.DbNull(dr, "CliCob_Complemento"), "").ToString().DefaultString("");
                                cliente.cliCobBairro = Funcoes.Nz(Funcoes.DbNull(dr, "CliCob_Bairro"), "").ToString().DefaultString("");
                                cliente.cliCobCidade = Funcoes.Nz(Funcoes.DbNull(dr, "CliCob_Cidade"), "").ToString().DefaultString("");
                                cliente.cliCobEstado = Funcoes.Nz(Funcoes.DbNull(dr, "CliCobEstado"), "").ToString().DefaultString("");
                                cliente.cliCnpjCpf = Funcoes.Nz(Funcoes.DbNull(dr, "CGCCPF"), "").ToString().DefaultString("");
                            }
                        }
                    }
                }

                return cliente;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// One line of the clearance declaration; empresa holds the Conciliadora code, not the
        /// original company code.
        /// </summary>
        public struct QuitacaoDeb
        {
            public int cliente;
            public DateTime vencimento;
            public string numero;
            public DateTime pagamento;
            public int empresa;
        }

        [WebApiServiceMobile.Areas.HelpPage.ModelDescriptions.ModelName("ClientesClienteCobranca")]
        public struct ClienteCobranca
        {
            public int cliCodigo;
            public string nomeCliente;
            public string cliCnpjCpf;
            public string cliCobNumero;
            public string cliCobEndereco;
            public string cliCobComplemento;
            public string cliCobBairro;
            public string cliCobCidade;
            public string cliCobEstado;
            public string cliCobCep;
        }

        /// <summary>
        /// Portal login lookup. It checks the user against e-mail, client code or document,
        /// optionally restricted to the unit found from the caller's URL, and returns every
        /// matching client whose decrypted password equals the given one.
        /// </summary>
        public static List<ClienteResponse> BuscarDadosCliente(ClienteCommand clienteCommand, string urlCliente)
        {
            // Lógica para obter o codUnidade da tabela Unidades com base na urlCliente
            long codUnidade = ObterCodUnidadePorUrlExterna(urlCliente);

            // Se o usuário não foi informado, retorna a lista vazia
            if (string.IsNullOrWhiteSpace(clienteCommand.usuario) || clienteCommand.usuario == "@")
            {
                // A blank user, or a bare "@", returns an empty list before any database access.
                return new List<ClienteResponse>();
            }

            // Any value containing '@' is treated as an e-mail; otherwise RemoveCaracteresCPFCNPJ
            // strips the punctuation so the value can be compared with code or document digits.
            bool isEmail = clienteCommand.usuario.Contains("@");
            string valorBuscado = isEmail ? clienteCommand.usuario
                                          : Funcoes.RemoveCaracteresCPFCNPJ(clienteCommand.usuario);

            List<ClienteResponse> clientes = new List<ClienteResponse>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();

                // Inserimos INNER JOIN com Empresas e Unidades para filtrar, se codUnidade for informado.
                string sql = @"SELECT DISTINCT
                            C.CodCliente, C.SenhaOnline, C.Nome, U.CodUnidade,
                            C.Fantasia, C.Endereço, C.NumCasa, C.Bairro, C.Cidade, C.Empresa, C.Email
                         FROM Clientes C
                         INNER JOIN Empresas E ON E.CodEmpresa = C.Empresa
                         INNER JOIN Unidades U ON U.CodUnidade = E.Unidade
                         WHERE 1=1";

                // Filtro principal: email OU código/doc
                if (isEmail)
                {
                    sql += @" AND CHARINDEX(';' + @usuario + ';', ';' + REPLACE(C.Email, ' ', '') + ';') > 0";
                }
                else
                {
                    // A non-e-mail value matches the client code as text or CGCCPF without dots,
                    // hyphens and slashes. For example, "42" matches client 42, and "12345678909"
                    // matches a stored "123.456.789-09".
                    sql += @" AND (CAST(C.CodCliente AS VARCHAR(MAX)) = @usuario 
                                OR REPLACE(REPLACE(REPLACE(C.CGCCPF, '.', ''), '-', ''), '/', '') = @usuario)";
                }

                // Se for informado urlCliente, adiciona o filtro
                if (codUnidade > 0)
                {
                    // The unit filter is added only when the URL resolved to a unit.
                    sql += @" AND U.CodUnidade = @codUnidade";
                }

                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    // This one parameter serves whichever match clause was appended above.
                    cmd.Parameters.Add("@usuario", SqlDbType.NVarChar, 255).Value = valorBuscado;

                    if (codUnidade > 0)
                    {
                        cmd.Parameters.Add("@codUnidade", SqlDbType.Int).Value = codUnidade;
                    }

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Descriptografa a senha do banco
                            string senhaCriptografada = dr["SenhaOnline"].DefaultString("");

                            // The password is checked in memory after decryption, exactly and
                            // case-sensitively. Rows with another password are skipped, so the
                            // result can hold several clients that share the login and password.
                            if (Funcoes.DescriptografaSenha(senhaCriptografada).Equals(clienteCommand.senha))
                            {
                                // Values go through the DefaultLong and DefaultString helpers, so
                                // NULL columns become 0 or strings.
                                clientes.Add(new ClienteResponse
                                {
                                    codCliente = dr["CodCliente"].DefaultLong(0),
                                    nomeCliente = dr["Nome"].DefaultString(),   
                                    unidade = dr["CodUnidade"].DefaultLong(0),
                                    nomeFantasia = dr["Fantasia"].DefaultString(),
                                    endereco = dr["Endereço"].DefaultString(),
                                    numCasa = dr["NumCasa"].DefaultString(),
                                    bairro = dr["Bairro"].DefaultString(),
                                    cidade = dr["Cidade"].DefaultString(),
                                    empresa = dr["Empresa"].DefaultLong(0),
                                    email = dr["Email"].DefaultString()
                                });
                            }
                        }
                    }
                }
            }

            // An empty list means no login matched, the same result as for a blank user.
            return clientes;
        }

        /// <summary>
        /// Procura a coluna 'EndereçoExternoIntegra' na tabela Unidades
        /// e retorna o CodUnidade correspondente (ou 0 se não encontrar).
        /// </summary>
        private static long ObterCodUnidadePorUrlExterna(string urlExternaCliente)
        {
            // A blank URL returns 0, which turns off the unit filter in BuscarDadosCliente.
            if (string.IsNullOrWhiteSpace(urlExternaCliente))
                return 0;

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();

                // Contains-match on the external address; TOP 1 without ORDER BY picks one of
                // several matching units with no set order.
                string sql = @"SELECT TOP 1 CodUnidade 
                            FROM Unidades 
                            WHERE EndereçoExternoIntegra LIKE '%' + @urlExterna + '%'";
                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    cmd.Parameters.Add("@urlExterna", SqlDbType.NVarChar, 500).Value = urlExternaCliente;
                    object result = cmd.ExecuteScalar();
                    // No row or a NULL code gives 0.
                    return (result != null && result != DBNull.Value) ? Convert.ToInt64(result) : 0;
                }
            }
        }

        /// <summary>
        /// Returns the codes of every client whose Email column contains the given text anywhere,
        /// which can include partial matches such as a longer address.
        /// </summary>
        public static List<int> BuscarEmails(string email)
        {
            try
            {
                List<int> codClientes = new List<int>();
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(@"SELECT CodCliente, Email FROM Clientes Where Email Like '%' + @email + '%'", con))
                    {
                        cmd.Parameters.AddWithValue("@email", email);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // A NULL code goes through DefaultInt and becomes 0.
                                codClientes.Add(Funcoes.DbNull(dr, "CodCliente").DefaultInt(0));
                            }
                        }
                    }
                }

                return codClientes;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        [WebApiServiceMobile.Areas.HelpPage.ModelDescriptions.ModelName("ClientesServicosAdicionais")]
        public struct ServicosAdicionais
        {
            public int codServico;
            public string descreveServico;
            public decimal valorServico;
        }

        [WebApiServiceMobile.Areas.HelpPage.ModelDescriptions.ModelName("ClientesEmpresa")]
        public struct Empresa
        {
            public string razaoSocial;
            public string endereco;
            public string bairro;
            public string municipio;
            public string telefone;
            public string cep;
            public string uf;
        }

        [WebApiServiceMobile.Areas.HelpPage.ModelDescriptions.ModelName("ClientesContasReceber")]
        public struct ContasReceber
        {
            public int codConta;
            public int numeroDuplicata;
            public string letra;
            public DateTime emissao;
            public DateTime vencimento;
            public DateTime dataPagamento;
            public int diasAtraso;
            public decimal valorDuplicata;
            public string situacao;
        }

        /// <summary>
        /// A struct, so List.Find on a list of these returns a default value with codProspect 0
        /// when nothing matches, which AtualizarCliente relies on.
        /// </summary>
        public struct ContatoCliente
        {
            public int codContato;
            public int codProspect;
            public string nome;
            public string telefone;
            public string telefone2;
            public string celular;
            public string email;
        }

        public struct Representante
        {
            public string representante;
            public string rg;
            public string cpf;
            public DateTime dataNascimento;
            public string endereco;
            public string enderecoNumero;
            public string cidade;
            public string bairro;
            public string estado;
            public string cep;
            public string email;
            public string telefone;
            public string celular;
            public string fax;
        }

        public struct Endereco
        {
            public string cep;
            public string endereco;
            public string numero;
            public string complemento;
            public string cidade;
            public string estado;
            public string bairro;
        }

        public struct EnderecoCobranca
        {
            public string cep;
            public string endereco;
            public string numero;
            public string complemento;
            public string cidade;
            public string estado;
            public string bairro;
            public string email;
            public string telefone;
        }
        public struct EnderecoNota
        {
            public string cep;
            public string endereco;
            public string numero;
            public string complemento;
            public string cidade;
            public string estado;
            public string bairro;
            public string email;
        }

        public struct ClienteContrato
        {
            public DateTime primeiroFaturamento;
            public DateTime terminoContrato;
            public bool faturaLote;
            public decimal valorMonitoramento;
            public string modalidade;
            public int diaVencimento;
            public string numContrato;
            public List<ServicosAdicionaisPortal> servicosContratados;
        }

        /// <summary>
        /// Portal feature switches. RetornaConfigLiberacoesPortal sets most of them from
        /// ConfigPortal* columns; the portal loaders then set indicarProspect,
        /// atualizaAutomaticoCartao and seguro and combine aceiteDigital with the unit flag.
        /// </summary>
        public struct LiberacoesPortal
        {
            public bool boleto;
            public bool os;
            public bool sac;
            public bool notaFiscal;
            public bool contrato;
            /// <summary>
            /// Read from ConfigPortalEventos.
            /// </summary>
            public bool monitoramento;
            public bool viagem;
            public bool cartao;
            public bool telefonesUteis;
            public bool documentosUteis;
            /// <summary>
            /// Set from the unit's UsaIndicaçãoCliente column by the portal loaders.
            /// </summary>
            public bool indicarProspect;
            /// <summary>
            /// Set from ConPor_AlteraFormaPgtoAutomatico by the portal loaders; the same flag lets
            /// GravarCartaoCreditoPortal change the payment method.
            /// </summary>
            public bool atualizaAutomaticoCartao;
            public bool aceiteDigital;
            public bool dadosConta;
            public bool seguro;
            /// <summary>
            /// Read from ConfigPortalListaChave.
            /// </summary>
            public bool enviaLista;
            public bool rastreamento;
        }

        /// <summary>
        /// Login result for BuscarDadosCliente; numContrato is not filled by that method.
        /// </summary>
        public struct ClienteResponse
        {
            public string nomeCliente;
            public long codCliente;
            public long unidade;
            public string nomeFantasia;
            public string endereco;
            public string numCasa;
            public string bairro;
            public string cidade;
            public string numContrato;
            public long empresa;
            public string email;
        }

        /// <summary>
        /// Result of BuscarClientePorDocumento; both codes are 0 when no client matched.
        /// </summary>
        public struct ClienteRecuperacaoSenha
        {
            public int codigoCliente;
            public int codigoUnidade;
        }

        /// <summary>
        /// Finds active portal contacts (StatusContato = 1) by e-mail and password and wraps them
        /// with a flag saying whether any were found.
        /// </summary>
        public static async Task<ClientesContatosDto> GetDadosContatosClienteAsync(string email, string senha)
        {
            // The incoming password is encrypted and compared in SQL with the stored value, so a
            // match requires CriptografaSenha to give the stored text for the same password.
            var passwordEnct = Funcoes.CriptografaSenha(senha);
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();

                var query = @"
        SELECT 
            CodInterno AS CodContato,
            NomeContato,
            ContatoCPF,
            Celular,
            Funcao,
            Observacoes,
            StatusContato,
            Unidade
        FROM PortalContatos
        WHERE Email = @Email
          AND SenhaPortal = @SenhaPortal
          AND StatusContato = 1";

                var parameters = new
                {
                    Email = email,
                    SenhaPortal = passwordEnct
                };

                // Dapper maps the columns to DadosContatoDto by name, so the aliases in the query
                // must match its members.
                var contatos = (await connection.QueryAsync<DadosContatoDto>(query, parameters)).ToList();

                // Contato is true when at least one contact matched; an empty list gives false
                // rather than null.
                return new ClientesContatosDto
                {
                    ClientesContato = contatos,
                    Contato = contatos.Any()
                };
            }
        }

        /// <summary>
        /// Lists the clients a portal contact is linked to, with each client's name from Clientes;
        /// the list is empty when there is no link.
        /// </summary>
        public static async Task<List<DadosClientesContatoDto>> GetDadosClientesContatoAsync(long codContato)
        {
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();

                var query = @"
            SELECT 
                pc.CodCliente,
                c.Nome AS NomeCliente
            FROM PortalContatosLiberacao pc
            INNER JOIN Clientes c ON c.CodCliente = pc.CodCliente
            WHERE pc.CodContato = @CodContato";

                var parameters = new
                {
                    CodContato = codContato
                };

                // The INNER JOIN drops links whose client row no longer exists.
                var dados = (await connection.QueryAsync<DadosClientesContatoDto>(query, parameters)).ToList();
                return dados;
            }
        }

        /// <summary>
        /// Reads one contact's permissions for one client; NULL flags become 0 through ISNULL.
        /// </summary>
        public static async Task<PermissoesContatoClienteDto> GetPermissoesContatoClienteAsync(long codContato, long codCliente)
        {
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();

                var query = @"
        SELECT 
            ISNULL(LiberaAceiteDigital, 0) AS LiberaAceiteDigital,
            ISNULL(LiberaAvisoViagem, 0) AS LiberaAvisoViagem,
            ISNULL(LiberaCartao, 0) AS LiberaCartao,
            ISNULL(LiberaFinanceiro, 0) AS LiberaFinanceiro,
            ISNULL(LiberaMeuContrato, 0) AS LiberaMeuContrato,
            ISNULL(LiberaMonitoramento, 0) AS LiberaMonitoramento,
            ISNULL(LiberaOrdensServico, 0) AS LiberaOrdensServico,
            ISNULL(LiberaNotasFiscais, 0) AS LiberaNotasFiscais,
            ISNULL(LiberaRastreamento, 0) AS LiberaRastreamento,
            ISNULL(LiberaSAC, 0) AS LiberaSAC
        FROM PortalContatosLiberacao
        WHERE CodContato = @CodContato
          AND CodCliente = @CodCliente";

                var parameters = new
                {
                    CodContato = codContato,
                    CodCliente = codCliente
                };

                // QueryFirstOrDefaultAsync returns null when the contact has no link to this
                // client.
                var permissoes = await connection.QueryFirstOrDefaultAsync<PermissoesContatoClienteDto>(query, parameters);
                // No link row gives a newly created DTO with its members at their default values.
                return permissoes ?? new PermissoesContatoClienteDto();
            }
        }

        /// <summary>
        /// Combines the client's name and the contact's permissions for one contact and client
        /// pair.
        /// </summary>
        public static async Task<DadosCompletosContatoDto> GetDadosCompletosAsync(long codContato, long codCliente)
        {
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();

                var query = @"
        SELECT 
            c.CodCliente,
            c.Nome AS NomeCliente,
            ISNULL(pcl.LiberaAceiteDigital, 0) AS LiberaAceiteDigital,
            ISNULL(pcl.LiberaAvisoViagem, 0) AS LiberaAvisoViagem,
            ISNULL(pcl.LiberaCartao, 0) AS LiberaCartao,
            ISNULL(pcl.LiberaFinanceiro, 0) AS LiberaFinanceiro,
            ISNULL(pcl.LiberaMeuContrato, 0) AS LiberaMeuContrato,
            ISNULL(pcl.LiberaMonitoramento, 0) AS LiberaMonitoramento,
            ISNULL(pcl.LiberaOrdensServico, 0) AS LiberaOrdensServico,
            ISNULL(pcl.LiberaNotasFiscais, 0) AS LiberaNotasFiscais,
            ISNULL(pcl.LiberaRastreamento, 0) AS LiberaRastreamento,
            ISNULL(pcl.LiberaSAC, 0) AS LiberaSAC
        FROM PortalContatosLiberacao pcl
        INNER JOIN Clientes c ON c.CodCliente = pcl.CodCliente
        WHERE pcl.CodContato = @CodContato
          AND pcl.CodCliente = @CodCliente";

                var parameters = new
                {
                    CodContato = codContato,
                    CodCliente = codCliente
                };

                var dados = await connection.QueryFirstOrDefaultAsync<DadosCompletosContatoDto>(query, parameters);
                // A missing pair gives an empty DTO instead of null, so callers need no null
                // check.
                return dados ?? new DadosCompletosContatoDto();
            }
        }
    }
}
