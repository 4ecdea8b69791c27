/*
 * Manages the witnesses and secondary signer of a digital acceptance: it registers each one with
 * an access link, loads a witness's view of the acceptance from that link, and records the
 * witness's acceptance or refusal. Registration calls gerarLink first, which fills the e-mail,
 * name, phone and link fields. The insert into AceiteDigitalEnvioTestemunha and the invitation
 * e-mail then use those fields, all on the caller's connection and transaction. obterAceite turns
 * the link back into the acceptance and witness codes. GravarRespostaAceiteAsync saves the answer
 * in its own transaction, then either sends the certificate on refusal or tries to finalize the
 * whole acceptance.
 */
using Dapper;
using ICSharpCode.SharpZipLib.Zip;
using Inside.Cryptography;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using WebApiServiceMobile.Enums;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Instances are filled in two ways: by the three-argument constructor before registration, and
    /// by obterAceite when a witness opens the link.
    /// </summary>
    public class AceiteDigitalTestemunha : AceiteDigitalBase
    {
        public string AssinaturaAceite { get; set; }
        public bool Recusado { get; set; }

        public int Unidade { get; set; }

        public DateTime Validade { get; set; }

        /// <summary>
        /// Acceptance code used by registration and link building; GravarRespostaAceiteAsync reads
        /// the inherited codigo instead.
        /// </summary>
        public long codigoAceiteDigital;
        /// <summary>
        /// Internal code of the witness (CodInternoTestemunha), which is padded to ten digits
        /// inside the link.
        /// </summary>
        public long testemunha;
        /// <summary>
        /// After gerarLink this holds the URL-encoded encrypted witness link; after obterAceite it
        /// holds the acceptance's Ace_Link column instead.
        /// </summary>
        public string link;
        public bool assinado;
        public DateTime dataHoraAceite;
        public TipoAssinanteAceiteDigital tipoTestemunha;
        public string email;
        /// <summary>
        /// Loaded from the same Assinado column as assinado.
        /// </summary>
        public bool assinaturaTestemunha;
        public string statusAceiteDigital;
        public string pdfBackup;
        string nome;
        public bool aceiteAceito;
        public List<AceiteDigital.AceiteAnexos> anexos;
        public string telefone;
        public bool aceiteDigitalComFoto;
        public bool aceiteFotoOpcional;

        public AceiteDigitalTestemunha() { }

        /// <summary>
        /// Only stores the codes and the type; e-mail, name, phone and link stay empty until
        /// gerarLink runs during registration.
        /// </summary>
        public AceiteDigitalTestemunha(long codigoAceiteDigital, long testemunha, TipoAssinanteAceiteDigital tipotestemunha)
        {
            this.codigoAceiteDigital = codigoAceiteDigital;
            this.testemunha = testemunha;
            this.tipoTestemunha = tipotestemunha;
        }

        /// <summary>
        /// Order matters: gerarLink fills email and link before the parameters read them and before
        /// the e-mail is built. The e-mail call is awaited before ExecuteNonQuery, so the insert
        /// runs only after it completes, and an exception from it skips the insert. Returns true
        /// when the insert affected at least one row; errors are logged and rethrown.
        /// </summary>
        public async Task<bool> AdicionarTestemunhas(int codUnidade, string tipo, SqlConnection con, SqlTransaction trans, string assuntoEmail, List<string> anexos, string textoCabecalho = null, int codigoAceite = 0, bool textoAceiteNegrito = false)
        {
            try
            {
                gerarLink(con, trans);

                using (var cmd = new SqlCommand(@"INSERT 
                                                            INTO 
                                                        AceiteDigitalEnvioTestemunha(AceiteCodigo, CodInternoTestemunha, Tipotestemunha, Link) 
                                                            VALUES (@aceiteCodigo, @codInternoTestemunha, @tipotestemunha, @link)", con, trans))
                {
                    cmd.Parameters.Add("@aceiteCodigo", SqlDbType.Int).Value = codigoAceiteDigital;
                    cmd.Parameters.Add("@codInternoTestemunha", SqlDbType.Int).Value = testemunha;
                    cmd.Parameters.Add("@tipotestemunha", SqlDbType.Int).Value = tipoTestemunha;
                    cmd.Parameters.Add("@link", SqlDbType.NVarChar).Value = link;

                    await AceiteDigitalEmail.EnviarEmailTestemunha(this, codUnidade, con, trans, assuntoEmail, anexos, textoCabecalho : textoCabecalho, codigoAceite: codigoAceite, textoAceiteNegrito : textoAceiteNegrito);

                    return cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }

        }

        /// <summary>
        /// Performs the same registration as AdicionarTestemunhas but sends no e-mail, and
        /// parameter types are inferred by AddWithValue. Errors are logged and rethrown as a new
        /// Exception that carries only the original message.
        /// </summary>
        public bool AdicionarTestemunha(SqlConnection con, SqlTransaction trans)
        {
            try
            {
                gerarLink(con, trans);

                using (var cmd = new SqlCommand(@"INSERT INTO AceiteDigitalEnvioTestemunha(AceiteCodigo, CodInternoTestemunha, Tipotestemunha, Link) 
                                                            VALUES (@aceiteCodigo, @codInternoTestemunha, @tipotestemunha, @link)", con, trans))
                {
                    cmd.Parameters.AddWithValue("@aceiteCodigo", codigoAceiteDigital);
                    cmd.Parameters.AddWithValue("@codInternoTestemunha", testemunha);
                    cmd.Parameters.AddWithValue("@tipotestemunha", tipoTestemunha);
                    cmd.Parameters.AddWithValue("@link", link);
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Reads the witness's name, e-mail and phone by internal code and builds the link from
        /// them. When no row matches, the four fields keep whatever values they had.
        /// </summary>
        private void gerarLink(SqlConnection con, SqlTransaction trans)
        {
            try
            {
                using (var cmd = new SqlCommand("SELECT Nome, Email, Cpf, Telefone FROM AceiteDigitalTestemunha WHERE CodInterno = @codInterno", con, trans))
                {
                    cmd.Parameters.AddWithValue("@codInterno", testemunha);

                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            email = Convert.ToString(dr.DbNull("Email"));
                            nome = Convert.ToString(dr.DbNull("Nome"));
                            // The plain text is the acceptance code and the witness code, each
                            // left-padded with zeros to 10 digits, followed by the e-mail. For
                            // example, code 123 and witness 45 give "0000000123" + "0000000045" +
                            // e-mail. The result is encrypted with HashBase64 and URL-encoded so
                            // it can travel in a query string. The e-mail must be read before this
                            // line because it is part of the text.
                            link = HttpUtility.UrlEncode(HashBase64.Encrypt(this.codigoAceiteDigital.ToString().PadLeft(10, '0') + this.testemunha.ToString().PadLeft(10, '0') + this.email));
                            telefone = Convert.ToString(dr.DbNull("Telefone"));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }

        }

        /// <summary>
        /// Opens its own connection and uses no transaction. Even when no row matches it returns a
        /// new instance with default fields, and it still loads attachments for the resulting code.
        /// </summary>
        public static AceiteDigitalTestemunha obterAceite(string link)
        {

            // The decrypted text is read by position, matching gerarLink: characters 0–9 give the
            // acceptance code and characters 10–19 the witness code. So "00000001230000000045"
            // followed by the e-mail yields 123 and 45; the e-mail part after position 20 is not
            // read here.
            string hash = HashBase64.Decrypt(link);

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand(@"SELECT
	                                                        AD.Ace_PDFBackup,
	                                                        AD.Adt_Codigo,
	                                                        AD.Ace_Status AS AceiteStatus,
	                                                        AD.Ace_Visualizado,
	                                                        AD.Ace_DataHoraAceite,
	                                                        AD.Ace_Hash256,
	                                                        AD.Ace_Hash512,
	                                                        AD.Ace_Hash256Texto,
	                                                        AD.Ace_Hash512Texto,
	                                                        AD.Distrato_Codigo,
                                                            AD.Ace_Link,
                                                            AD.Ace_Tipo,
                                                            AD.Ace_Codigo,
                                                            AD.Ace_EmpresaIntegracao,
	                                                        C.Nome,
	                                                        ADET.Tipotestemunha,
                                                            ADET.CodInternoTestemunha,
                                                            ADET.Assinado,
                                                            ADT.Email,
                                                            O.Validade,
                                                            E.AceiteDigitalComFoto,
                                                            E.AceiteFotoOpcional
                                                        FROM AceiteDigitalEnvioTestemunha ADET
	                                                        INNER JOIN AceiteDigital AD ON AD.Ace_Codigo = ADET.AceiteCodigo
                                                            INNER JOIN AceiteDigitalTestemunha ADT ON ADT.CodInterno = ADET.CodInternoTestemunha
	                                                        LEFT JOIN Clientes C ON C.CodCliente = AD.Cli_Codigo
                                                            LEFT JOIN Orçamentos AS O ON O.CodInterno = AD.Orc_Codigo
                                                            LEFT JOIN (SELECT AceiteDigitalComFoto, AceiteFotoOpcional, CodEmpresa FROM Empresas) E ON E.CodEmpresa = AD.Ace_EmpresaIntegracao
                                                        WHERE ADET.AceiteCodigo = @aceiteCodigo AND ADET.CodInternoTestemunha = @testemunhaCodigo"))
                {
                    cmd.Parameters.Add("@aceiteCodigo", SqlDbType.Int).Value = Convert.ToInt64(hash.Substring(0, 10));
                    cmd.Parameters.Add("@testemunhaCodigo", SqlDbType.Int).Value = Convert.ToInt64(hash.Substring(10, 10));
                    cmd.Connection = con;

                    AceiteDigitalTestemunha aceiteTestemunha = new AceiteDigitalTestemunha();

                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            aceiteTestemunha.codigoAceiteDigital = Convert.ToInt64(dr.DbNull("Ace_Codigo"));
                            aceiteTestemunha.testemunha = Convert.ToInt64(dr.DbNull("CodInternoTestemunha"));
                            aceiteTestemunha.assinado = Convert.ToBoolean(dr.DbNull("Assinado"));
                            // The stored type number is mapped back to the enum through
                            // obterTipoTestemunha.
                            aceiteTestemunha.tipoTestemunha = obterTipoTestemunha(Convert.ToUInt16(dr.DbNull("Tipotestemunha")));
                            aceiteTestemunha.assinaturaTestemunha = Convert.ToBoolean(dr.DbNull("Assinado"));
                            aceiteTestemunha.statusAceiteDigital = Convert.ToString(dr.DbNull("AceiteStatus"));
                            aceiteTestemunha.pdfBackup = AceiteDigital.ObterPdfOrcamento(Convert.ToString(dr.DbNull("Ace_PDFBackup")));
                            aceiteTestemunha.tipo = Convert.ToString(dr.DbNull("Ace_Tipo"));
                            aceiteTestemunha.email = Convert.ToString(dr.DbNull("Email"));
                            aceiteTestemunha.Validade = Convert.ToDateTime(dr.DbNull("Validade"));
                            aceiteTestemunha.link = Convert.ToString(dr.DbNull("Ace_Link"));
                            aceiteTestemunha.aceiteDigitalComFoto = Convert.ToBoolean(dr.DbNull("AceiteDigitalComFoto"));
                            aceiteTestemunha.aceiteFotoOpcional = Convert.ToBoolean(dr.DbNull("AceiteFotoOpcional"));
                            
                        }
                    }

                    // Attachments are loaded after the reader has been closed, using the
                    // acceptance code read above; with no matching row that code is 0.
                    aceiteTestemunha.anexos = AceiteDigital.GetAnexos(con, aceiteTestemunha.codigoAceiteDigital, null);
                    return aceiteTestemunha;
                }
            }

        }

        /// <summary>
        /// Maps the stored number: 1 gives ASSINANTE_SECUNDARIO, 2 gives TESTEMUNHA_PRIMARIA, and
        /// any other value, such as 3 or 0, gives TESTEMUNHA_SECUNDARIA.
        /// </summary>
        private static TipoAssinanteAceiteDigital obterTipoTestemunha(int tipo)
        {
            switch (tipo)
            {
                case 1:
                    return TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO;
                case 2:
                    return TipoAssinanteAceiteDigital.TESTEMUNHA_PRIMARIA;
                default:
                    return TipoAssinanteAceiteDigital.TESTEMUNHA_SECUNDARIA;
            }
        }

        /// <summary>
        /// Steps run in a fixed order. First the schema check adds the columns the update writes.
        /// The signature is validated only for an acceptance, so a refusal may carry none. The
        /// update and the event log then commit together in one transaction. Only after the commit
        /// does it send the certificate on refusal or try to finalize on acceptance, so a failure
        /// there is reported while the saved answer stays. Returns true on success; any error is
        /// logged and rethrown, wrapped with the method name.
        /// </summary>
        public static async Task<bool> GravarRespostaAceiteAsync(AceiteDigitalTestemunha aceite, bool aceiteAceito)
        {
            ValidaCamposTabelaAceiteDigitalTestemunha();

            if (aceiteAceito && !AceiteDigital.ValidaAssinatura(aceite.AssinaturaAceite))
            {
                throw new AceiteDigitalException("A Assinatura é inválida. Verifique.");
            }

            aceite.aceiteAceito = aceiteAceito;
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    await con.OpenAsync();
                    using (var trans = con.BeginTransaction(IsolationLevel.ReadUncommitted))
                    {
                        // Both answers mark the row Assinado = 1; a refusal also appends
                        // MotivoRecusa and Recusado = 1 to the SET list.
                        using (var cmd = new SqlCommand($@"UPDATE
                                AceiteDigitalEnvioTestemunha
                            SET
                                PrecisaoLatitude = @precisaoLatitude,
                                PrecisaoLongitude = @precisaoLongitude,
                                Ip = @ip,
                                DataHoraAceite = @dataHoraAceite,
                                CpfInformado = @cpfInformado,
                                NomeInformado = @nomeInformado,
                                Ace_AssinaturaAceite = @Ace_AssinaturaAceite,
                                Assinado = 1   
                                {(!aceiteAceito ? ", MotivoRecusa = @motivoRecusa, Recusado = 1" : string.Empty)}
                            WHERE AceiteCodigo = @codigoAceite AND CodInternoTestemunha = @testemunha", con, trans))
                        {
                            // Coordinates are cut to their first 10 characters, and null becomes
                            // an empty string: "-12.3456789" (11 characters) is stored as
                            // "-12.345678".
                            cmd.Parameters.Add("@precisaoLatitude", SqlDbType.NVarChar).Value = (aceite.precisao_latitude?.Length > 10) ? aceite.precisao_latitude.Remove(10) : aceite.precisao_latitude ?? "";
                            cmd.Parameters.Add("@precisaoLongitude", SqlDbType.NVarChar).Value = (aceite.precisao_longitude?.Length > 10) ? aceite.precisao_longitude.Remove(10) : aceite.precisao_longitude ?? "";
                            cmd.Parameters.Add("@ip", SqlDbType.NVarChar).Value = aceite.aceIp ?? "";
                            // The acceptance time is the server's local clock at save time, not a
                            // value sent by the client.
                            cmd.Parameters.Add("@dataHoraAceite", SqlDbType.DateTime).Value = DateTime.Now;
                            cmd.Parameters.Add("@cpfInformado", SqlDbType.NVarChar).Value = aceite.aceDocumentoInformado ?? "";
                            cmd.Parameters.Add("@nomeInformado", SqlDbType.NVarChar).Value = aceite.aceNomeInformado ?? "";
                            // @motivoRecusa is added only in the case where the SQL text above
                            // references it.
                            if (!aceiteAceito)
                            {
                                cmd.Parameters.Add("@motivoRecusa", SqlDbType.NVarChar).Value = aceite.motivoRecusa ?? "";
                            }
                            cmd.Parameters.Add("@codigoAceite", SqlDbType.Int).Value = aceite.codigo;
                            cmd.Parameters.Add("@testemunha", SqlDbType.Int).Value = aceite.testemunha;
                            // A null signature is stored as SQL NULL rather than as an empty
                            // string, unlike the other text fields.
                            cmd.Parameters.Add("@Ace_AssinaturaAceite", SqlDbType.NVarChar).Value = (object)aceite.AssinaturaAceite ?? DBNull.Value;
                            await cmd.ExecuteNonQueryAsync();
                            // The event is written on the same connection and transaction, so it
                            // commits or rolls back together with the update. Its text names a
                            // secondary signer or a witness according to tipoTestemunha and says
                            // whether the acceptance was confirmed or refused.
                            AceiteDigital.GravarEvento(aceite.codigo, $@"{(aceite.tipoTestemunha == TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO ? "Assinante Secundário" : "Testemunha")} {aceite.aceNomeInformado} {(!aceiteAceito ? "recusou" : "confirmou")} o aceite informando o Documento {aceite.aceDocumentoInformado}
                        IP: {aceite.aceIp}
                        Geolocalização: {aceite.precisao_latitude} {aceite.precisao_longitude}
                        E-mail: {aceite.email}", con, trans);
                            trans.Commit();
                        }
                    }
                }

                if (!aceiteAceito)
                {
                    await AceiteDigital.EnviarCertificadoAceite(aceite);
                    return true;
                }

                // Reached only for an acceptance, since a refusal returns above.
                await FinalizarAceiteAsync(aceite.codigo);

                return true;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("Verifique: GravarRespostaAceiteAsync() => \n " + e.Message, e);
            }
        }

        /// <summary>
        /// Finalizes the main acceptance only when three conditions hold, and otherwise returns
        /// early with an alert log. The main signer must have signed already (AssinaturaAceite not
        /// empty), the status must not be F, N or C, and no witness may still be neither signed nor
        /// refused. For example, with three witnesses where two signed and one refused, nothing is
        /// pending, and the main acceptance is recorded as accepted.
        /// </summary>
        private static async Task FinalizarAceiteAsync(int codigoAceite)
        {
            AceiteDigital aceiteDigital = await AceiteDigital.RetornaDadosAceite("", false, codigoAceite, true);
            if (string.IsNullOrEmpty(aceiteDigital.AssinaturaAceite))
            {
                LogHandler.WriteAlertLog($"Aceite {codigoAceite}: Testemunha assinou, aguardando assinante principal.", nameof(FinalizarAceiteAsync));
                return;
            }

            if (aceiteDigital.status == "F" || aceiteDigital.status == "N" || aceiteDigital.status == "C")
            {
                LogHandler.WriteAlertLog($"Aceite {codigoAceite}: Aceite já finalizado/negado/cancelado.", nameof(FinalizarAceiteAsync));
                return;
            }

            var listaTestemunhas = await AceiteDigital.ObterTestemunhasAceiteAsync(codigoAceite);

            if (listaTestemunhas.Any(x => !x.assinado && !x.Recusado))
            {
                LogHandler.WriteAlertLog($"Aceite {codigoAceite}: Ainda existem testemunhas pendentes.", nameof(FinalizarAceiteAsync));
                return;
            }

            await AceiteDigital.GravarRespostaAceiteAsync(aceiteDigital, true, true);
        }
        /// <summary>
        /// Adds the Ace_AssinaturaAceite and ACE_FotoAssinaturaAceite columns to
        /// AceiteDigitalEnvioTestemunha when they are missing. Each IF NOT EXISTS check means
        /// repeat calls change nothing. It runs on its own connection and transaction, and errors
        /// are rethrown with message and source but are not logged.
        /// </summary>
        public static void ValidaCamposTabelaAceiteDigitalTestemunha()
        {
            try
            {
                using (var con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    var trans = con.BeginTransaction();
                    using (var cmd = new SqlCommand(@"IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigitalEnvioTestemunha' AND COLUMN_NAME = 'Ace_AssinaturaAceite'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigitalEnvioTestemunha
                               ADD
                                 Ace_AssinaturaAceite NVARCHAR(MAX) NULL
                           END

                            IF NOT EXISTS (
                                SELECT 1 
                                FROM INFORMATION_SCHEMA.COLUMNS 
                                WHERE TABLE_NAME = 'AceiteDigitalEnvioTestemunha' 
                                AND COLUMN_NAME = 'ACE_FotoAssinaturaAceite'
                            )
                            BEGIN
                                ALTER TABLE AceiteDigitalEnvioTestemunha 
                                ADD ACE_FotoAssinaturaAceite VARCHAR(500) NULL
                            END"
                        , con, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    trans.Commit();

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }

        }
    }
}
