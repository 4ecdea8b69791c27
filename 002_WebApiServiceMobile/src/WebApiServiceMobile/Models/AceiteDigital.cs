/*
 * Creates, loads, answers, cancels and lists digital acceptance records. SalvarNovoAceiteDigital
 * stores the PDF and attachments, inserts the AceiteDigital row, builds the encrypted link, hashes
 * and stamps the document, and sends it by e-mail or by one of three WhatsApp routes.
 * RetornaDadosAceite loads a record from a link or a code, GravarRespostaAceiteAsync records the
 * client's answer, and EnviarCertificadoAceite mails the certificate once everyone has signed.
 * Most steps share one SqlConnection and ReadUncommitted transaction passed down from the entry
 * point. The static fields empresa, configAceite and mensagens carry state between the WhatsApp
 * helpers, so WhatsApp must run before WhatsAppTestemuha and ProcessarWhatsAppTestemunha.
 */
using MyApp;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using iTextSharp.text.pdf.parser;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Pdf;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Enums;
using System.Security.Cryptography;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Models.V2;
using WebApiServiceMobile.Results;
using System.Text.RegularExpressions;
using WebApiServiceMobile.Utils;
using Inside.Service.RalteZo.Commands.Inputs;
using Inside.Cryptography;
using Mensagem = Inside.Service.RalteZo.Commands.Inputs.Mensagem;
using System.Security.Policy;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Holds the data of one acceptance record as public fields, next to the static operations that
    /// create, load, answer, cancel and list such records. An instance is filled from an
    /// AceiteDigitalCommand, from a decrypted link, or from database rows.
    /// </summary>
    public class AceiteDigital : AceiteDigitalBase
    {
        /// <summary>
        /// Ace_Tipo code for a contract. ValidarCriacao, RetornaEmailVendedor and the certificate
        /// text compare tipo against it with string.Equals, which is ordinal and case-sensitive, so
        /// a lowercase 'c' matches none of these checks.
        /// </summary>
        private static readonly string TIPO_CONTRATO = "C";
        /// <summary>
        /// Code for the 'Outros' type. WhatsApp compares it with the upper-cased tipo and then
        /// reads the record's own text from Ace_WhatsappOutros instead of the company template.
        /// </summary>
        private static readonly string TipoOutros = "U";

        /// <summary>
        /// Aditivo code. AtualizarLink writes the ten-digit adtCodigo block into the link, and
        /// Decrypt reads it back, only when the type equals this value.
        /// </summary>
        private static readonly string TIPO_ADITIVO = "A";

        /// <summary>
        /// Orçamento code. With this type the link carries the ten-digit orcCodigo,
        /// RetornaDadosAceite loads the budget data and ReplaceVariaveisTexto fills the budget
        /// placeholders.
        /// </summary>
        private static readonly string TIPO_ORCAMENTO = "O";

        /// <summary>
        /// Distrato code. Its duplicate check in ValidarCriacao blocks on any existing row whose
        /// status is not 'C', not only on rows in 'A' or 'F'.
        /// </summary>
        private static readonly string TIPO_DISTRATO = "D";
        
        /// <summary>
        /// Code for the posto de serviço type. The client listing queries turn 'P' into the label
        /// 'Posto de Serviço'.
        /// </summary>
        private static readonly string TIPO_POSTOSERV = "P";

        /// <summary>
        /// Send format for e-mail. SalvarNovoAceiteDigital also puts this value in when the command
        /// leaves formatoEnvio blank.
        /// </summary>
        private static readonly string TIPO_ENVIO_EMAIL = "E";

        /// <summary>
        /// Send format for WhatsApp. Choosing it makes ValidarAceiteDigitalCommand require a phone
        /// of at most 13 characters and a positive empresaIntegracao.
        /// </summary>
        private static readonly string TIPO_ENVIO_WHATSAPP = "W";

        /// <summary>
        /// Text of the AceiteDigitalException that ValidarCriacao throws when a contract acceptance
        /// in status 'A' or 'F' already exists for the client. When a posto de serviço is given,
        /// only that posto is checked.
        /// </summary>
        public static readonly string MSG_CONTRATO_EXISTENTE = "Aceite digital de contrato pendente já existente para este cliente. Não é possível gerar um novo.";

        /// <summary>
        /// Thrown by ValidarCriacao when the same aditivo, or the same posto de serviço when one is
        /// given, already has an acceptance in status 'A' or 'F'.
        /// </summary>
        public static readonly string MSG_ADITIVO_EXISTENTE = "Aceite digital pendente já existente para este aditivo. Não é possível gerar um novo.";

        /// <summary>
        /// Message text for a duplicate budget acceptance. The budget branch of ValidarCriacao
        /// throws AceiteDigitalContratoExistenteException instead of building an exception from
        /// this text.
        /// </summary>
        public static readonly string MSG_ORCAMENTO_EXISTENTE = "Aceite digital pendente já existente para este orçamento. Não é possível gerar um novo.";

        /// <summary>
        /// Thrown by ValidarCriacao when a distrato acceptance that is not cancelled already exists
        /// for the client.
        /// </summary>
        public static readonly string MSG_DISTRATO_EXISTENTE = "Aceite digital pendente já existente para esse distrato. Não é possível gerar um novo.";
        /// <summary>
        /// Message text for a duplicate acceptance on the same posto de serviço.
        /// </summary>
        public static readonly string MSG_POSTOSERV_EXISTENTE = "Aceite digital pendente já existente para esse posto de serviço. Não é possível gerar um novo.";

        /// <summary>
        /// First part of the exception raised when saving the PDF backup fails, whether to S3 or to
        /// local storage. The transaction is rolled back first, then the caught error's message is
        /// added on a new line after this text.
        /// </summary>
        public static readonly string MSG_ERRO_SALVAR_NOVO_ACEITE = "Não foi possível salvar o backup do arquivo no servidor devido à falta de permissão de acesso às pastas necessárias." +
            " O processo não foi concluído. Por favor, verifique as permissões de acesso às pastas e tente novamente. Caso o problema persista," +
            " entre em contato com a equipe de TI da sua empresa para suporte na configuração dessas permissões!";

        /// <summary>
        /// URL-encoded encrypted token that identifies the record. AtualizarLink builds it and
        /// stores it in Ace_Link. Placed after 'AceiteDigital/#/aceite/', it forms the public
        /// address, and SalvarNovoAceiteDigital returns it.
        /// </summary>
        public string link;

        /// <summary>
        /// Path stored in Ace_Pdf: the unit's contracts directory joined with the uploaded file
        /// name. It is an empty string when no PDF was sent.
        /// </summary>
        public string pdf;

        /// <summary>
        /// Path of the working copy of the PDF. On creation it is the location returned by the save
        /// step. On load it is a temporary copy made by RetornaDadosAceite. The answer and cancel
        /// paths delete this copy when they finish.
        /// </summary>
        public string pdfBackup;

        public int cliCodigo;

        public string email;

        public int orcCodigo;

        public int adtCodigo;
        
        public int postoServCodigo;

        public DateTime aceDataHoraEnvio;

        public DateTime aceDataHoraAceite;

        public string aceRede;

        public string latitude;

        public string longitude;

        /// <summary>
        /// Single-letter Ace_Status code. The values handled in this class are 'A' pending, 'F'
        /// finished, 'P' waiting for the photo, 'N' refused and 'C' cancelled.
        /// </summary>
        public string status;

        public string organizacao;

        public string estado;

        public string pais;

        public string cidade;

        /// <summary>
        /// SHA-256 of the PDF file bytes as uppercase hex, read from Ace_Hash256. AtualizarHashsPdf
        /// computes and stores it when the record is created.
        /// </summary>
        public string hash256;

        public string hash512;

        /// <summary>
        /// Hashes of the text extracted from the PDF pages, not of the file bytes. Two files with
        /// different bytes but the same extracted text therefore share these values.
        /// </summary>
        public string hash256Texto;

        public string hash512Texto;
        
        /// <summary>
        /// Value that GerarHashProcesso gets from Conversao.ParaHashMD5 over the record number
        /// followed by its type. It is stored in Ace_HashProcesso and returned by the client
        /// listings.
        /// </summary>
        public string hashProcesso;

        /// <summary>
        /// Read from Ace_Visualizado. While it is false, every load through RetornaDadosAceite with
        /// gravaEventoVisualiza true records the first-view event, sets the column to 1 and
        /// notifies the seller.
        /// </summary>
        public bool visualizado;

        /// <summary>
        /// Copied from the unit's NãoSolicitarRepresentanteContratos flag; false when the unit row
        /// is missing.
        /// </summary>
        public bool naoSolicitarRepresentante;

        /// <summary>
        /// Budget snapshot, loaded only when orcCodigo &gt; 0. It is a struct held in a field, so
        /// code such as ac.orcamento.condicoes = ... changes the stored value in place. Turning
        /// this field into a property would break those assignments. GravarRespostaAceiteAsync
        /// writes its edited values back to Orçamentos on approval.
        /// </summary>
        public AceiteDigital.DadosOrcamento orcamento;

        public string cep;

        public string ddd;

        public string asn;

        public string asn_name;

        public string asn_domain;

        public string asn_route;

        public string asn_type;

        public string timezone_name;

        public string timezone_abbr;

        public string timezone_offset;

        public string timezone_current_time;

        public string navegador_estado;

        public string navegador_cidade;

        public string navegador_pais;

        public string navegador_latitude;

        public string navegador_longitude;

        public string precisao_cidade;

        public string precisao_estado;

        public string precisao_pais;

        /// <summary>
        /// Attachments. On creation this is the list returned by
        /// ArquivoPortal.SalvarAnexosAceiteDigital, which GravarAnexos then inserts. On load it
        /// holds the temporary copies made by GetAnexos.
        /// </summary>
        public List<AceiteDigital.AceiteAnexos> anexos;

        public int codigoDistrato;

        public string nomeCliente;

        public string cgccpfCliente;

        /// <summary>
        /// Ids of the optional co-signers (this field and the two witness fields below); zero means
        /// the role is absent. On creation they come from the command. On load they come from
        /// AceiteDigitalEnvioTestemunha by TipoTestemunha 1, 2 and 3.
        /// </summary>
        public long assinanteSecundario;

        public long testemunhaPrimaria;

        public long testemunhaSecundario;

        /// <summary>
        /// Budget validity from O.Validade. It is DateTime.MinValue when the record has no budget.
        /// </summary>
        public DateTime validade;

        public int numOcamento;

        /// <summary>
        /// Comma-separated names of co-signers who have not signed yet, filled by
        /// GerarMensagemTestemunhas. EnviarCertificadoAceite sends nothing while this text is not
        /// empty.
        /// </summary>
        public string mensagemFaltaTestemunhas;

        /// <summary>
        /// Unit of the record's client, filled on load. EnviarCertificadoParaDemaisAssinantesAsync
        /// passes it to the e-mail sender.
        /// </summary>
        public int unidade;

        public string formatoEnvio;

        /// <summary>
        /// Destination phone. SalvarNovoAceiteDigital always puts '55' in front of the command's
        /// value, so a blank value in an e-mail request still becomes '55'.
        /// </summary>
        public string telefoneDestinatario;

        /// <summary>
        /// Row in Empresas that supplies the WhatsApp credentials, the photo settings and the
        /// certificate-to-all flag.
        /// </summary>
        public int empresaIntegracao;

        /// <summary>
        /// Copied from Empresas on load. GravarRespostaAceiteAsync reads the same flags again
        /// through GetConfiguracoesFotoAceiteAsync and does not use these fields.
        /// </summary>
        public bool aceiteDigitalComFoto;
        public bool aceiteFotoOpcional;

        /// <summary>
        /// Content of ACE_FotoAssinaturaAceite; an empty string when the column is NULL.
        /// </summary>
        public string fotoAssinatura;

        /// <summary>
        /// Signature image as base64 text. ValidaAssinatura accepts it with or without the
        /// data:image/png;base64, prefix. CriaCertificadoAceite places the stored text after that
        /// same prefix inside an img tag.
        /// </summary>
        public string AssinaturaAceite { get; set; } = string.Empty;
        /// <summary>
        /// Mirrors codigo after the insert or a lookup. CancelarAceite uses it to target one single
        /// 'U' record.
        /// </summary>
        public int AceCodigo { get; set; }

        /// <summary>
        /// Subject, body and WhatsApp text of type 'U' records, stored per row. On creation the
        /// command's null values are replaced by empty strings, so these never reach the INSERT as
        /// null.
        /// </summary>
        public string AssuntoOutros { get; set; } = string.Empty;

        public string TextoOutros {get;set;} = string.Empty;

        public string WhatsappOutros { get; set; } = string.Empty;

        /// <summary>
        /// Leaves every field at its default. An instance with codigo 0 is what RetornaDadosAceite
        /// returns when nothing matches.
        /// </summary>
        public AceiteDigital()
        {
        }

        /// <summary>
        /// Company last loaded by a WhatsApp overload. ProcessarWhatsAppTestemunha and
        /// BuscarUrlExternaIntegraService read it afterwards, and BuscarUrlExternaIntegraService
        /// uses its Unidade in place of the code passed in.
        /// </summary>
        private static RalteZo.Empresa empresa = null;

        /// <summary>
        /// Company WhatsApp texts last loaded by a WhatsApp overload. ProcessarTextoWhatsApp reads
        /// them, so one of those overloads must run before it.
        /// </summary>
        private static AceiteDigital.TextoComunicaoAceiteDigital configAceite = null;

        /// <summary>
        /// Message list. The void WhatsApp overload starts it, the two-argument
        /// ProcessarWhatsAppTestemunha appends to it, and the void WhatsAppTestemuha sends its
        /// whole content in one call.
        /// </summary>
        private static List<Mensagem> mensagens = null;

        /// <summary>
        /// Creates one acceptance and returns its link token. The order of steps matters. The row
        /// must be inserted before AtualizarLink, GravarAnexos, AtualizarHashsPdf and
        /// GerarHashProcesso, because they all key on the new identity. The footer stamp runs after
        /// the process hash is set on the object it receives. Every database change shares one
        /// transaction, committed only at the end, so an exception in any later step leaves nothing
        /// committed.
        /// </summary>
        public static async Task<string> SalvarNovoAceiteDigital(List<string> anexos, string textoCabecalho, string usuario, AceiteDigitalCommand adCommand)
        {
            LogHandler.WriteAlertLog("Gravando um novo Aceite Digital", "SalvarNovoAceiteDigital");

            // A blank format becomes e-mail before validation. Callers that omit it still pass
            // ValidarAceiteDigitalCommand, which would throw on a null value.
            if (string.IsNullOrWhiteSpace(adCommand.formatoEnvio))
            {
                adCommand.formatoEnvio = "E";
            }

            // Validation and the two schema checks run before any file is written. The schema
            // checks add missing columns, so the INSERT below finds every column it names.
            ValidarAceiteDigitalCommand(adCommand);
            ValidaCamposTabelaAceiteDigital();
            AceiteDigitalTestemunha.ValidaCamposTabelaAceiteDigitalTestemunha();
            // One ArquivoPortal instance handles both the PDF backup and the attachments of this
            // request.
            ArquivoPortal arquivo = new ArquivoPortal();

            // The client's unit decides the contracts directory, whether files go to S3, and which
            // unit-level WhatsApp and e-mail settings are read later.
            Unidade.UnidadeModel unidade = Unidade.BuscarUnidadePorCliente(adCommand.cliCodigo);

            // Only the file name of the uploaded PDF is kept and joined to the unit's contracts
            // directory. With no PDF the name part is empty, and pdf is cleared again further
            // down.
            var diretorioArquivoS3 = Path.Combine(Unidade.BuscarDiretorioContratos(unidade.CodUnidade), Path.GetFileName(adCommand.pdf ?? string.Empty));


            // Codes from the command are copied as given. pdf receives the directory-based path
            // built above, not the upload location, and the phone gets its '55' prefix here.
            AceiteDigital aceiteDigital = new AceiteDigital
            {
                cliCodigo = adCommand.cliCodigo,
                tipo = adCommand.tipo,
                email = adCommand.email,
                pdf = diretorioArquivoS3,
                assinanteSecundario = adCommand.assinanteSecundario,
                testemunhaPrimaria = adCommand.testemunhaPrimaria,
                testemunhaSecundario = adCommand.testemunhaSecundario,
                adtCodigo = adCommand.adtCodigo,
                orcCodigo = adCommand.orcCodigo,
                codigoDistrato = adCommand.distCodigo,
                postoServCodigo = adCommand.postoServCodigo,
                formatoEnvio = adCommand.formatoEnvio,
                telefoneDestinatario = "55" + adCommand.telefoneDestinatario,
                empresaIntegracao = adCommand.empresaIntegracao,
                AssuntoOutros = adCommand.AssuntoOutros ?? string.Empty,
                TextoOutros = adCommand.TextoOutros ?? string.Empty,
                WhatsappOutros = adCommand.WhatsappOutros ?? string.Empty,
            };
            LogHandler.WriteAlertLog($"Processando Aceite Digital do tipo {aceiteDigital.tipo}", "SalvarNovoAceiteDigital");

            // With no e-mail in the command, the client's registered e-mail is used. This e-mail
            // is also passed to the file-saving calls below.
            if (string.IsNullOrWhiteSpace(aceiteDigital.email))
            {
                aceiteDigital.email = Convert.ToString(Funcoes.Pesquisa("Email", "Clientes", "CodCliente = " + aceiteDigital.cliCodigo, false));
            }

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                // ReadUncommitted lets the reads here see other sessions' uncommitted rows. Every
                // insert and update below joins this transaction.
                SqlTransaction trans = con.BeginTransaction(IsolationLevel.ReadUncommitted);
                // Declared outside the command block because it is created after that command has
                // been disposed.
                HashRodapePdf hashPdf;

                using (SqlCommand cmd = new SqlCommand(string.Empty, con, trans))
                {
                    // @cliente is added once and stays on the command. Both ValidarCriacao's
                    // queries and the INSERT below use it, so it must not be removed or cleared.
                    cmd.Parameters.Add("@cliente", SqlDbType.Int).Value = aceiteDigital.cliCodigo;
                    // Throws before anything is written when an equivalent pending or finished
                    // acceptance exists. A non-zero postoServCodigo narrows the contract, aditivo
                    // and distrato checks to that posto.
                    ValidarCriacao(aceiteDigital, cmd, aceiteDigital.postoServCodigo != 0);

                    LogHandler.WriteAlertLog($"Criando o arquivo do Aceite Digital", "SalvarNovoAceiteDigital");

                    // The backup copy is saved only when a PDF was sent. The returned path becomes
                    // both Ace_PdfBackup and Ace_CaminhoPdfService.
                    if (adCommand.pdf != null)
                    {
                        try
                        {
                            // Units with S3 enabled store the copy through the async S3 call;
                            // other units use local storage.
                            if(unidade.S3Ativo)
                            {
                                var caminhoArquivo = await arquivo.SalvarAceiteDigitalS3(
                                    unidade.CodUnidade,
                                    aceiteDigital.email,
                                    adCommand.pdf);

                                aceiteDigital.pdfBackup = caminhoArquivo;
                            }
                            else
                            {
                                aceiteDigital.pdfBackup = arquivo.SalvarAceiteDigital(unidade.CodUnidade, aceiteDigital.email, adCommand.pdf);
                            }
                        }
                        catch (Exception e)
                        {
                            // Rolls back here because the exception below replaces the caught one
                            // with the permissions message plus the caught message.
                            trans.Rollback();
                            throw new Exception(
                                MSG_ERRO_SALVAR_NOVO_ACEITE + System.Environment.NewLine +
                                "Erro: " + e.Message);
                        }
                    }
                    else
                    {
                        // Without a PDF both paths are stored as empty strings. Hashing and footer
                        // stamping are skipped further down for the same case.
                        aceiteDigital.pdfBackup = String.Empty;
                        aceiteDigital.pdf = String.Empty;
                    }

                    // Attachments are saved on every request. The returned entries carry the
                    // values that GravarAnexos inserts once the row id exists.
                    aceiteDigital.anexos = arquivo.SalvarAnexosAceiteDigital(unidade, aceiteDigital.email, anexos);

                    // Ace_Status starts as 'A' and Ace_Visualizado as 0. SCOPE_IDENTITY returns
                    // the identity created by this INSERT in this scope, and it becomes codigo.
                    cmd.CommandText = @"INSERT INTO AceiteDigital 
                        (Ace_Tipo, Ace_Email, Ace_Status, Ace_Pdf, Ace_PdfBackup, Cli_Codigo, Orc_Codigo, Adt_Codigo, Ace_Visualizado, Ace_CaminhoPdfService, Ace_User, Distrato_Codigo, Posto_Servico_Codigo, Ace_FormatoEnvio, Ace_AssuntoOutros, Ace_TextoOutros, Ace_WhatsappOutros, Ace_EmpresaIntegracao) 
                        VALUES (@tipo, @email, 'A', @pdf, @pdfBackup, @cliente, @orcamento, @aditivo, 0, @pdfService, @usuario, @codDistrato, @codPostoServico, @formatoEnvio, @AssuntoOutros, @TextoOutros, @WhatsappOutros, @EmpresaIntegracao);

                        SELECT CAST(SCOPE_IDENTITY() AS INT) AS Codigo;";

                    cmd.Parameters.Add("@tipo", SqlDbType.NVarChar).Value = aceiteDigital.tipo;
                    cmd.Parameters.Add("@email", SqlDbType.NVarChar).Value = aceiteDigital.email;
                    // pdf holds the directory-based path and pdfBackup the location returned by
                    // the save. Ace_CaminhoPdfService receives the same value as Ace_PdfBackup.
                    cmd.Parameters.Add("@pdf", SqlDbType.NVarChar).Value = aceiteDigital.pdf;
                    cmd.Parameters.Add("@pdfBackup", SqlDbType.NVarChar).Value = aceiteDigital.pdfBackup;
                    cmd.Parameters.Add("@pdfService", SqlDbType.NVarChar).Value = aceiteDigital.pdfBackup;
                    // ValidaValor stores zero codes as NULL. An acceptance without a budget
                    // therefore has Orc_Codigo NULL rather than 0, and the same holds for aditivo,
                    // distrato and posto.
                    cmd.Parameters.Add("@orcamento", SqlDbType.Int).Value = ValidaValor(aceiteDigital.orcCodigo);
                    cmd.Parameters.Add("@aditivo", SqlDbType.Int).Value = ValidaValor(aceiteDigital.adtCodigo);
                    cmd.Parameters.Add("@codDistrato", SqlDbType.NVarChar).Value = ValidaValor(aceiteDigital.codigoDistrato);
                    cmd.Parameters.Add("@codPostoServico", SqlDbType.NVarChar).Value = ValidaValor(aceiteDigital.postoServCodigo);
                    cmd.Parameters.Add("@usuario", SqlDbType.NVarChar).Value = usuario;
                    cmd.Parameters.Add("@formatoEnvio", SqlDbType.NVarChar).Value = aceiteDigital.formatoEnvio;
                    cmd.Parameters.AddWithValue("@AssuntoOutros",aceiteDigital.AssuntoOutros);
                    cmd.Parameters.AddWithValue("@TextoOutros",aceiteDigital.TextoOutros);
                    cmd.Parameters.AddWithValue("@WhatsappOutros",aceiteDigital.WhatsappOutros);
                    cmd.Parameters.AddWithValue("@EmpresaIntegracao", aceiteDigital.empresaIntegracao);
                    // ExecuteScalar returns the selected CAST(... AS INT) value, so the direct
                    // cast to int holds whenever the INSERT succeeds.
                    aceiteDigital.codigo = (int)cmd.ExecuteScalar();
                    aceiteDigital.AceCodigo = aceiteDigital.codigo;
                }

                // Runs after the insert because the token embeds the new codigo. The link then
                // exists for the e-mail and WhatsApp senders below.
                AtualizarLink(aceiteDigital, con, trans);
                // An empty attachment list inserts nothing.
                GravarAnexos(aceiteDigital.codigo, aceiteDigital.anexos, con, trans);

                if (adCommand.pdf != null)
                {
                    // Hashes are computed from the uploaded file path (adCommand.pdf), not from
                    // the stored copy, and only when a PDF was sent.
                    AtualizarHashsPdf(adCommand.pdf, aceiteDigital.codigo, con, trans);
                    LogHandler.WriteAlertLog("O Aceite Digital possui anexos, realizando a atualização dos Hashs", "AtualizarHashsPdf");
                }

                // The process hash is stored and set on aceiteDigital before HashRodapePdf
                // receives the record.
                aceiteDigital.hashProcesso = GerarHashProcesso(aceiteDigital.codigo, aceiteDigital.tipo, con, trans);

                // The footer stamp object is always created, but Add is called only when a PDF was
                // sent.
                hashPdf = new HashRodapePdf(aceiteDigital);
                if (adCommand.pdf != null)
                {
                    // With unificarDocs, attachments whose name ends in .pdf (compared
                    // case-insensitively) are passed along with the main file. Other attachment
                    // types are left out of that list.
                    if (adCommand.unificarDocs)
                    {
                        LogHandler.WriteAlertLog("Os documentos do Aceite Digital serão unificados", "SalvarNovoAceiteDigital");
                        await hashPdf.Add(
                            unidade, 
                            adCommand.pdf, 
                            diretorioArquivoS3,
                            anexos.Where(x => x.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase)).ToList());
                    }
                    else
                    {
                        await hashPdf.Add(unidade, adCommand.pdf, diretorioArquivoS3);
                    }
                }

                // The format is upper-cased before comparison, so 'e' and 'E' both take the e-mail
                // route.
                if (aceiteDigital.formatoEnvio.ToUpper().Equals(TIPO_ENVIO_EMAIL))
                {
                    LogHandler.WriteAlertLog("Aceite Digital será enviado por email", "SalvarNovoAceiteDigital");

                    AceiteDigitalEmail emailAceite = new AceiteDigitalEmail();

                    // Unit setting read from RemetenteAceiteBravezaico. It is passed to both the
                    // main e-mail and the co-signer e-mails.
                    bool textoAceiteNegrito = Convert.ToBoolean(Funcoes.Pesquisa("TextoAceiteNegrito", "RemetenteAceiteBravezaico", string.Format("CodUnidade = {0}", unidade.CodUnidade), false));

                    try
                    {
                        // A send failure is logged and rethrown with a Portuguese prefix. That
                        // ends the method before Commit, so nothing created here becomes visible.
                        await emailAceite.EnviarEmailAceiteLink(aceiteDigital, con, trans, textoCabecalho, usuario, adCommand.pdf, textoAceiteNegrito);
                    }
                    catch (Exception e)
                    {
                        LogHandler.WriteErrorLog("EnviarEmailAceiteLink", e.Message, "SalvarNovoAceiteDigital");
                        throw new Exception(string.Format("Erro ao enviar o Aceite Digital pelo e-mail. {0}", e.Message));
                    }

                    // Co-signer e-mails go out after the main one and reuse its subject. This call
                    // also appends the PDF path to the caller's anexos list.
                    await aceiteDigital.AdicionarTestemunhas(unidade.CodUnidade, con, trans, emailAceite.emailAssunto, anexos, adCommand.pdf, textoCabecalho, aceiteDigital.codigo, textoAceiteNegrito);
                }

                // A separate if, not an else-if. Only one branch applies because validation admits
                // just 'E' and 'W'.
                if (aceiteDigital.formatoEnvio.ToUpper().Equals(TIPO_ENVIO_WHATSAPP))
                {
                    LogHandler.WriteAlertLog("Aceite Digital será enviado por Whatsapp", "SalvarNovoAceiteDigital");
                    
                    // Three WhatsApp routes. When TipoEnvioWhats equals Desatualizado, a template
                    // is sent through ProcessarWhatsAppSyvania. When UsaServidorWhats is false,
                    // messages are sent at once through RalteZo.ProcessarAceiteDigital. Otherwise
                    // they are queued as SMSControle rows.
                    bool usaServidorWhats = Convert.ToBoolean(Funcoes.Pesquisa("UsaServidorWhats", "Unidades", $"CodUnidade = {unidade.CodUnidade}", false));
                    var tipoEnvioWhats = Convert.ToInt64(Funcoes.Pesquisa("TipoEnvioWhats", "Unidades", $"CodUnidade = {unidade.CodUnidade}", false));
                    if(tipoEnvioWhats == (int)TipoEnvioWhats.Desatualizado){

                        // On the template route the unit's SyvaniaEnviaTemplate flag must be on;
                        // otherwise an exception stops the request before anything is committed.
                        if(!Convert.ToBoolean(Funcoes.Pesquisa("SyvaniaEnviaTemplate", "Unidades", $"CodUnidade = {unidade.CodUnidade}", false))){
                            throw new Exception("Aceite não enviado, recurso disponível somente na versão oficial da API da Syvania.");
                        }

                        // Only the main recipient gets a message on this route. No co-signer
                        // WhatsApp message is built here.
                        await ProcessarWhatsAppSyvania(aceiteDigital, unidade.CodUnidade);
                    }
                    else if (!usaServidorWhats)
                    {
                        LogHandler.WriteAlertLog("O Aceite Digital será enviado diretamente pela Jalralix", "SalvarNovoAceiteDigital");
                        // The void overloads must run in this order. WhatsApp fills the static
                        // empresa, configAceite and mensagens, and WhatsAppTestemuha appends the
                        // co-signers' messages to that list before sending everything in one call.
                        WhatsApp(aceiteDigital, con, trans, usaServidorWhats);
                        WhatsAppTestemuha(aceiteDigital, con, trans, usaServidorWhats);
                    }
                    else
                    {
                        LogHandler.WriteAlertLog("Gravando as mensagens do Aceite Digital para ser enviado pelo MessageHub", "SalvarNovoAceiteDigital");
                        // This local list hides the static mensagens field. Only the lists
                        // returned by the list overloads are collected here.
                        List<Mensagem> mensagens = new List<Mensagem>();
                        long prioridadeEnvio = 0;

                        // The list overload passes the main phone through
                        // RemoverPrefixoCelular.RemoverPrefixo, unlike the direct-send overload.
                        var msgs = WhatsApp(aceiteDigital, con, trans);
                        mensagens.AddRange(msgs);

                        // Besides returning messages, this registers the co-signer records inside
                        // the current transaction.
                        var msgsTestemunhas = WhatsAppTestemuha(aceiteDigital, con, trans);
                        mensagens.AddRange(msgsTestemunhas);

                        // Definindo a prioridade de envio de acordo com o tipo
                        switch (aceiteDigital.tipo)
                        {
                            // 'O' gets the budget priority. 'D', 'A', 'C' and 'U' share the
                            // contract-group priority, and any other type, such as 'P', falls to
                            // Atendimentos.
                            case "O": prioridadeEnvio = (int)PrioridadeEnvioWhatsApp.AceiteOrcamento; break;  //Aceite orçamento
                            case "D":
                            case "A":
                            case "C":
                            case "U": prioridadeEnvio = (int)PrioridadeEnvioWhatsApp.AceiteContratoAditivoDistratoPosto; break;  //Aceite contrato, aditivo, distrato ou posto
                            default: prioridadeEnvio = (int)PrioridadeEnvioWhatsApp.Atendimentos; break;
                        }

                        // Every queued row, for the main recipient and the co-signers, is written
                        // in the same transaction and appears in SMSControle only on commit.
                        InserirAceiteWhatsApp(aceiteDigital, mensagens, con, trans, prioridadeEnvio);
                    }

                    // One event per WhatsApp send, written on every route and naming the number
                    // with its '55' prefix.
                    GravarEvento(aceiteDigital.codigo, string.Format("Efetuado envio do link de aceite digital para o whatsApp {0}", aceiteDigital.telefoneDestinatario), con, trans);
                }

                // The single commit point. The row, link, attachments, hashes, co-signer records,
                // queued messages and events all become visible together.
                trans.Commit();
            }

            // Returns only the URL-encoded token, not a full address.
            return aceiteDigital.link;
        }

        /// <summary>
        /// Queues one SMSControle row per message, with status 'A', Whats = 1, the server's
        /// GETDATE() as generation date and the integration company. The priority is written into
        /// the SQL text as a number, while client, phone, body and company go in as parameters. One
        /// command is reused for all rows, and an empty list inserts nothing.
        /// </summary>
        private static void InserirAceiteWhatsApp(AceiteDigital aceiteDigital, List<Mensagem> mensagens, SqlConnection con, SqlTransaction trans, Int64 prioridadeEnvio)
        {
            LogHandler.WriteAlertLog("Inserindo as mensagens do Aceite Digital para ser enviado pelo MessageHub", "InserirAceiteWhatsApp");
            using (SqlCommand cmd = new SqlCommand(string.Empty, con, trans))
            {
                cmd.CommandText = $@"INSERT INTO SMSControle (
                         CodCliente, 
                         Celular, 
                         Mensagem, 
                         DataGeração, 
                         DataEnvio, 
                         TentativaEnvio, 
                         TextoErro, 
                         Status,
                         CodPerfil, 
                         CodDuplicata, 
                         Whats, 
                         ExcluídoPor, 
                         ExcluídoData, 
                         CodLembrete, 
                         Empresa, 
                         CanalEnvioWhatsMH, 
                         PrioridadeEnvio) 
                        VALUES(
                               @CodCliente,
                               @Celular, 
                               @Mensagem,
                               GETDATE(),
                               NULL,
                               NULL,
                               NULL,
                               'A',
                               0,
                               0,
                               1,
                               NULL,
                               NULL,
                               NULL,
                               @EmpresaAceite,
                               0,
                               {prioridadeEnvio})";

                // Each pass binds the client, this message's phone and body, and the company, then
                // runs the insert.
                foreach(var msg in mensagens)
                {
                    cmd.Parameters.AddWithValue("@CodCliente", aceiteDigital.cliCodigo);
                    cmd.Parameters.AddWithValue("@Celular", msg.Telefone);
                    cmd.Parameters.AddWithValue("@Mensagem", msg.Corpo);
                    cmd.Parameters.AddWithValue("@EmpresaAceite", aceiteDigital.empresaIntegracao);

                    cmd.ExecuteNonQuery();
                    // Clearing after each row keeps the next pass from adding a second set of
                    // parameters with the same names.
                    cmd.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Rejects a new acceptance when an equivalent one exists. Contract: any 'A' or 'F'
        /// contract for the client, limited to the posto when one is given. Aditivo: same aditivo,
        /// or same posto. Orçamento: same budget. Distrato: any distrato of the client that is not
        /// cancelled. Any other type, such as 'U' or 'P', passes unchecked. Parameters added here
        /// stay on the shared command and travel with the later INSERT.
        /// </summary>
        private static void ValidarCriacao(AceiteDigital ad, SqlCommand cmd, bool postoServico)
        {

            if (ad.tipo.Equals(TIPO_CONTRATO))
            {
                // With postoServico false nothing is appended after the status test. With true, '
                // AND Posto_Servico_Codigo = @postoServico' is appended and bound just below.
                cmd.CommandText = $"SELECT COUNT(1) FROM AceiteDigital WHERE Cli_Codigo = @cliente AND Ace_Tipo = 'C' AND Ace_Status in ( 'A', 'F' ) {(postoServico ? " AND Posto_Servico_Codigo = @postoServico" : string.Empty)}";
                if (postoServico)
                {
                    cmd.Parameters.Add("@postoServico", SqlDbType.Int).Value = ad.postoServCodigo;
                }
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                {
                    throw new AceiteDigitalException(MSG_CONTRATO_EXISTENTE);
                }
            }
            else if (ad.tipo.Equals(TIPO_ADITIVO))
            {
                // With a posto the aditivo code is not used; the match is on the posto instead.
                cmd.CommandText = $"SELECT COUNT(1) FROM AceiteDigital WHERE Cli_Codigo = @cliente AND Ace_Tipo = 'A' AND {(postoServico ? " Posto_Servico_Codigo = @postoServico" : " Adt_Codigo = @adt ")} AND Ace_Status in ( 'A', 'F' )";
                if (postoServico)
                {
                    cmd.Parameters.Add("@postoServico", SqlDbType.Int).Value = ad.postoServCodigo;
                }
                else
                {
                    cmd.Parameters.Add("@adt", SqlDbType.Int).Value = ad.adtCodigo;
                }
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                {
                    throw new AceiteDigitalException(MSG_ADITIVO_EXISTENTE);
                }
            }
            else if (ad.tipo.Equals(TIPO_ORCAMENTO))
            {
                // The budget branch throws AceiteDigitalContratoExistenteException, a different
                // exception type from the other branches.
                cmd.CommandText = "SELECT COUNT(1) FROM AceiteDigital WHERE Cli_Codigo = @cliente AND Ace_Tipo = 'O' AND ORc_Codigo = @orc AND Ace_Status in ( 'A', 'F' )";
                cmd.Parameters.Add("@orc", SqlDbType.Int).Value = ad.orcCodigo;
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                {
                    throw new AceiteDigitalContratoExistenteException();
                }
            }
            else if (ad.tipo.Equals(TIPO_DISTRATO))
            {
                // The client is bound again as @codCliente. ExecuteScalar yields the first column
                // of the first matching row. With no row it yields null, which Convert.ToInt32
                // turns into 0, so creation goes on.
                cmd.CommandText = $"SELECT * FROM AceiteDigital WHERE Cli_Codigo = @codCliente AND Ace_Status <> 'C' AND Ace_Tipo = 'D' {(postoServico ? $" AND Posto_Servico_Codigo = @postoServico" : "")}";
                if (postoServico)
                {
                    cmd.Parameters.Add("@postoServico", SqlDbType.Int).Value = ad.postoServCodigo;
                }
                cmd.Parameters.Add("@codCliente", SqlDbType.Int).Value = ad.cliCodigo;
 
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                {
                    throw new AceiteDigitalException(MSG_DISTRATO_EXISTENTE);
                }
            }
        }

        /// <summary>
        /// Maps non-positive codes to DBNull: 7 stays 7, while 0 or -1 becomes NULL in the column.
        /// </summary>
        private static object ValidaValor(int valor)
        {
            return valor > 0 ? valor : (object)DBNull.Value;
        }

        /// <summary>
        /// Runs on the acceptance just inserted. For each non-zero co-signer id it builds an
        /// AceiteDigitalTestemunha with its role and calls that object's AdicionarTestemunhas with
        /// the unit, type, transaction, subject, attachments and header. The PDF path is appended
        /// to anexos first, so every co-signer e-mail gets the same file list. The list belongs to
        /// the caller, so the caller sees the added entry.
        /// </summary>
        private async Task AdicionarTestemunhas(int codUnidade, SqlConnection con, SqlTransaction trans, string assuntoEmail, List<string> anexos, string pdfBackup, string textoCabecalho, int codigoAceite, bool textoAceiteNegrito)
        {
            LogHandler.WriteAlertLog("Adicionando testemunhas ao Aceite Digital", "AdicionarTestemunhas");

            anexos.Add(pdfBackup);
            // The three roles are checked independently, always in the same order: secondary
            // signer, first witness, second witness.
            if (!assinanteSecundario.Equals(0))
            {
                await new AceiteDigitalTestemunha(codigo, assinanteSecundario, TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO).AdicionarTestemunhas(codUnidade, tipo, con, trans, assuntoEmail, anexos, textoCabecalho, codigoAceite, textoAceiteNegrito);
            }
            if (!testemunhaPrimaria.Equals(0))
            {
                await new AceiteDigitalTestemunha(codigo, testemunhaPrimaria, TipoAssinanteAceiteDigital.TESTEMUNHA_PRIMARIA).AdicionarTestemunhas(codUnidade, tipo, con, trans, assuntoEmail, anexos, textoCabecalho, codigoAceite, textoAceiteNegrito);
            }
            if (!testemunhaSecundario.Equals(0))
            {
                await new AceiteDigitalTestemunha(codigo, testemunhaSecundario, TipoAssinanteAceiteDigital.TESTEMUNHA_SECUNDARIA).AdicionarTestemunhas(codUnidade, tipo, con, trans, assuntoEmail, anexos, textoCabecalho, codigoAceite, textoAceiteNegrito);
            }
        }

        /// <summary>
        /// Inserts one AceiteAnexos row per attachment for the given acceptance id. It must run
        /// after the acceptance INSERT so that Ace_Codigo exists. One command is reused and its
        /// parameters are cleared at the start of each pass. An empty list inserts nothing, and a
        /// null list throws at ForEach.
        /// </summary>
        private static void GravarAnexos(int codigo, List<AceiteDigital.AceiteAnexos> anexos, SqlConnection con, SqlTransaction trans)
        {
            var query =
                @"INSERT INTO AceiteAnexos 
                           (Ace_Codigo,
                            Anexo_Arquivo,
                            Anexo_ArquivoBackup,
                            Anexo_ArquivoBackupService,
                            Anexo_Base64,
                            Anexo_Hash256,
                            Anexo_Hash512,
                            Anexo_Base64Hash256,
                            Anexo_Base64Hash512) 
                         VALUES 
                            (
                            @Ace_Codigo,
                            @Anexo_Arquivo,
                            @Anexo_ArquivoBackup,
                            @Anexo_ArquivoBackupService,
                            @Anexo_Base64,
                            @Anexo_Hash256,
                            @Anexo_Hash512,
                            @Anexo_Base64Hash256,
                            @Anexo_Base64Hash512) ";
            using (SqlCommand cmd = new SqlCommand(query, con, trans))
            {
                anexos.ForEach(a =>
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@Ace_Codigo", codigo);
                    cmd.Parameters.AddWithValue("@Anexo_Arquivo", a.anexo);
                    cmd.Parameters.AddWithValue("@Anexo_ArquivoBackup", a.anexoBackup);
                    cmd.Parameters.AddWithValue("@Anexo_ArquivoBackupService", a.anexoBackupService);
                    cmd.Parameters.AddWithValue("@Anexo_Base64", a.base64);
                    cmd.Parameters.AddWithValue("@Anexo_Hash256", a.hash256);
                    cmd.Parameters.AddWithValue("@Anexo_Hash512", a.hash512);
                    cmd.Parameters.AddWithValue("@Anexo_Base64Hash256", a.hash256Base64);
                    cmd.Parameters.AddWithValue("@Anexo_Base64Hash512", a.hash512Base64);
                    cmd.ExecuteNonQuery();
                });
            }
            LogHandler.WriteAlertLog("Anexos do Aceite Digital gravados", "GravarAnexos");
        }

        /// <summary>
        /// Records the main signer's answer. With finalizacaoPorTestemunha it only recomputes and
        /// stores the status after a co-signer finishes. On the main path an approval needs a valid
        /// signature, a stored photo when the company demands one, and a row still in 'A' with the
        /// same link. Failing that last check returns false instead of throwing. The new status is
        /// 'N' on refusal, 'F' or 'P' when no co-signer is pending, and otherwise stays as it came
        /// in. Events and notifications follow from that status.
        /// </summary>
        public static async Task<bool> GravarRespostaAceiteAsync(AceiteDigital aceite, bool aprovado, bool finalizacaoPorTestemunha = false)
        {
            ValidaCamposTabelaAceiteDigital();
            AceiteDigitalTestemunha.ValidaCamposTabelaAceiteDigitalTestemunha();

            if (!finalizacaoPorTestemunha)
            {
                // A refusal needs no signature; only approvals go through ValidaAssinatura.
                if (aprovado && !ValidaAssinatura(aceite.AssinaturaAceite))
                {
                    throw new AceiteDigitalException("A Assinatura é inválida. Verifique.");
                }
                
                var configuracoesFotoAceite = await GetConfiguracoesFotoAceiteAsync(aceite.empresaIntegracao);
                // Item1 is AceiteDigitalComFoto and Item2 is AceiteFotoOpcional. (true, false)
                // makes the photo mandatory, so the stored ACE_FotoAssinaturaAceite must be
                // non-empty. (true, true) and (false, any) skip this check.
                if (configuracoesFotoAceite.Item1 && !configuracoesFotoAceite.Item2)
                {
                    if (string.IsNullOrEmpty(Convert.ToString(Funcoes.Pesquisa("ACE_FotoAssinaturaAceite", "AceiteDigital", $"Ace_Codigo = {aceite.codigo}", false))))
                    {
                        throw new AceiteDigitalException("É obrigatório informar a foto para assinatura do Aceite Digital.");
                    }
                    
                }

                // Only a row that still matches code, link and status 'A' may be answered. Quotes
                // in the link are doubled because the link is written into the filter text. A
                // finished, refused or cancelled record returns false here.
                if (object.Equals(0, MyApp.AppExtensions.DefaultInt(Funcoes.Pesquisa("COUNT(1)", "AceiteDigital", $"Ace_Codigo = {aceite.codigo} AND Ace_Link = '{aceite.link?.Replace("'", "''")}' AND Ace_Status = 'A' ", false), 0)))
                {
                    return false;
                }
            }

            try
            {
                // define novo status conforme resposta do cliente
                if (!aprovado)
                {
                    aceite.status = "N"; // recusado

                }
                else
                {
                    // Co-signer states are read on their own connection, before and outside the
                    // transaction opened below.
                    var testemunhas = await ObterTestemunhasAceiteAsync(aceite.codigo);

                    // A co-signer is pending when it has neither signed nor refused. While any
                    // co-signer is pending, status keeps the value it arrived with.
                    var naoAssinanteEncontrado = testemunhas.Any(x => x.Recusado == false && x.assinado == false);

                    if (!naoAssinanteEncontrado)
                    {
                        // With every co-signer done, settings (true, false) give 'P', and settings
                        // (true, true) or (false, false) give 'F'.
                        var configuracoesFotoAceite = await GetConfiguracoesFotoAceiteAsync(aceite.empresaIntegracao);
                        if (configuracoesFotoAceite.Item1 && !configuracoesFotoAceite.Item2)
                        {
                            aceite.status = "P"; // Aguardando inclusão da foto
                        }
                        else
                        {
                            aceite.status = "F"; // tudo assinado e foto informada ou opcional
                        }
                    }
                }

                // The answer update, events, budget changes and certificate e-mail share this
                // connection and transaction, and they commit together.
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    await con.OpenAsync();
                    // Everything from here to Commit succeeds or stays uncommitted as one unit.
                    SqlTransaction trans = con.BeginTransaction(IsolationLevel.ReadUncommitted);

                    if (!finalizacaoPorTestemunha)
                    {
                        // Stores what the signer supplied: typed name and document, IP-based
                        // location data, precision coordinates, status, refusal reason and
                        // signature. The acceptance time is set as well.
                        using (SqlCommand cmd = new SqlCommand("UPDATE AceiteDigital SET " +
                        "Ace_CPFInformado = @cpf, Ace_NomeInformado = @nome, Ace_IP = @ip, " +
                        "Ace_Organisation = @org, Ace_Region = @region, Ace_Country = @country, " +
                        "Ace_City = @city, Ace_Status = @status, Ace_MotivoRecusa = @motivo, Ace_DataHoraAceite = @data" +

                            @"
                            ,Ace_Cep = @cep,
                            Ace_Ddd = @ddd,
                            Ace_Asn = @asn,
                            Ace_AsnName = @asn_name,
                            Ace_AsnDomain = @asn_domain,
                            Ace_AsnRoute = @asn_route,
                            Ace_AsnType = @asn_type,
                            Ace_TimezoneName = @timezone_name,
                            Ace_TimezoneAbbr = @timezone_abbr,
                            Ace_TimezoneOffset = @timezone_offset,
                            Ace_TimezoneCurrentTime = @timezone_current_time,
                            Ace_PrecisaoCidade = @precisao_cidade,
                            Ace_PrecisaoEstado = @precisao_estado,
                            Ace_PrecisaoPais = @precisao_pais,
                            Ace_PrecisaoLatitude = @precisao_latitude,
                            Ace_PrecisaoLongitude = @precisao_longitude,
                            Distrato_Codigo = @codigoDistrato,
                            Ace_AssinaturaAceite = @Ace_AssinaturaAceite
                      WHERE Ace_Codigo = @codigo", con, trans))
                        {
                            // Null texts are stored as empty strings, not as NULL.
                            cmd.Parameters.Add("@cpf", SqlDbType.NVarChar).Value = aceite.aceDocumentoInformado ?? "";
                            cmd.Parameters.Add("@nome", SqlDbType.NVarChar).Value = aceite.aceNomeInformado ?? "";
                            cmd.Parameters.Add("@ip", SqlDbType.NVarChar).Value = aceite.aceIp ?? "";
                            cmd.Parameters.Add("@org", SqlDbType.NVarChar).Value = aceite.organizacao ?? "";
                            cmd.Parameters.Add("@region", SqlDbType.NVarChar).Value = aceite.estado ?? "";
                            cmd.Parameters.Add("@country", SqlDbType.NVarChar).Value = aceite.pais ?? "";
                            cmd.Parameters.Add("@city", SqlDbType.NVarChar).Value = aceite.cidade ?? "";
                            cmd.Parameters.Add("@status", SqlDbType.NChar).Value = aceite.status ?? "";
                            cmd.Parameters.Add("@codigo", SqlDbType.Int).Value = aceite.codigo;
                            // Uses the application server's local clock, unlike GravarEvento,
                            // which uses the database's getDate().
                            cmd.Parameters.Add("@data", SqlDbType.DateTime).Value = DateTime.Now;
                            cmd.Parameters.Add("@cep", SqlDbType.NVarChar).Value = aceite.cep ?? "";
                            cmd.Parameters.Add("@ddd", SqlDbType.NVarChar).Value = aceite.ddd ?? "";
                            cmd.Parameters.Add("@asn", SqlDbType.NVarChar).Value = aceite.asn ?? "";
                            cmd.Parameters.Add("@asn_name", SqlDbType.NVarChar).Value = aceite.asn_name ?? "";
                            cmd.Parameters.Add("@asn_domain", SqlDbType.NVarChar).Value = aceite.asn_domain ?? "";
                            cmd.Parameters.Add("@asn_route", SqlDbType.NVarChar).Value = aceite.asn_route ?? "";
                            cmd.Parameters.Add("@asn_type", SqlDbType.NVarChar).Value = aceite.asn_type ?? "";
                            cmd.Parameters.Add("@timezone_name", SqlDbType.NVarChar).Value = aceite.timezone_name ?? "";
                            cmd.Parameters.Add("@timezone_abbr", SqlDbType.NVarChar).Value = aceite.timezone_abbr ?? "";
                            cmd.Parameters.Add("@timezone_offset", SqlDbType.NVarChar).Value = aceite.timezone_offset ?? "";
                            cmd.Parameters.Add("@timezone_current_time", SqlDbType.NVarChar).Value = aceite.timezone_current_time ?? "";
                            cmd.Parameters.Add("@precisao_cidade", SqlDbType.NVarChar).Value = aceite.precisao_cidade ?? "";
                            cmd.Parameters.Add("@precisao_estado", SqlDbType.NVarChar).Value = aceite.precisao_estado ?? "";
                            cmd.Parameters.Add("@precisao_pais", SqlDbType.NVarChar).Value = aceite.precisao_pais ?? "";
                            // Coordinates longer than ten characters are cut to their first ten.
                            // For example, '-12.3456789' (11 characters) is stored as
                            // '-12.345678'.
                            cmd.Parameters.Add("@precisao_latitude", SqlDbType.NVarChar).Value = (aceite.precisao_latitude ?? "").Length <= 10 ? aceite.precisao_latitude ?? "" : aceite.precisao_latitude.Remove(10);
                            cmd.Parameters.Add("@precisao_longitude", SqlDbType.NVarChar).Value = (aceite.precisao_longitude ?? "").Length <= 10 ? aceite.precisao_longitude ?? "" : aceite.precisao_longitude.Remove(10);
                            cmd.Parameters.Add("@codigoDistrato", SqlDbType.Int).Value = aceite.codigoDistrato;
                            cmd.Parameters.Add("@Ace_AssinaturaAceite", SqlDbType.NVarChar).Value = (object)aceite.AssinaturaAceite ?? DBNull.Value;

                            // The refusal reason is written only for status 'N'. Any other status
                            // sets Ace_MotivoRecusa to NULL.
                            if (aceite.status == "N")
                                cmd.Parameters.Add("@motivo", SqlDbType.NText).Value = aceite.motivoRecusa;
                            else
                                cmd.Parameters.Add("@motivo", SqlDbType.NText).Value = DBNull.Value;

                            await cmd.ExecuteNonQueryAsync();
                            cmd.Parameters.Clear();
                        }

                    }
                    else 
                    {
                        // Co-signer completion changes only the status and leaves the main
                        // signer's captured data untouched.
                        using (SqlCommand cmd = new SqlCommand("UPDATE AceiteDigital SET Ace_Status = @status WHERE Ace_Codigo = @codigo", con, trans))
                        {
                            cmd.Parameters.Add("@status", SqlDbType.NChar).Value = aceite.status;
                            cmd.Parameters.Add("@codigo", SqlDbType.Int).Value = aceite.codigo;

                            await cmd.ExecuteNonQueryAsync();
                        }
                    }

                    // On refusal: write an event, add a line to the budget's event log when there
                    // is a budget, and e-mail the seller when one is found.
                    if (aceite.status == "N")
                    {
                        AceiteDigital.GravarEvento(aceite.codigo, "Aceite recusado por: " + aceite.aceNomeInformado + "(" + aceite.aceDocumentoInformado + ")" +
                            "\nMotivo informado:" + aceite.motivoRecusa, con, trans);

                        if (aceite.orcCodigo > 0)
                        {
                            // The new entry is added after the existing budget log. A non-empty
                            // log first gets a newline, then '<ACEITEDIGITAL date time> ...' is
                            // added.
                            var eventoOrc = Convert.ToString(Funcoes.Pesquisa("EventosOrçamento", "Orçamentos", "CodInterno=" + aceite.orcCodigo, con, trans));
                            eventoOrc = (eventoOrc != "") ? eventoOrc + "\n" : eventoOrc;
                            eventoOrc = eventoOrc + "<ACEITEDIGITAL " + $"{DateTime.Now:dd/MM/yyyy hh:mm:ss}" + "> Aceite Digital Recusado " + " por: " + aceite.aceNomeInformado + "(" + aceite.aceDocumentoInformado + ")";

                            using (SqlCommand cmd = new SqlCommand("UPDATE Orçamentos SET " +
                            "EventosOrçamento = @eventoOrc\r\n" +
                          "WHERE CodInterno = @orcCodigo", con, trans))
                            {
                                cmd.Parameters.Add("@orcCodigo", SqlDbType.Int).Value = aceite.orcCodigo;
                                cmd.Parameters.Add("@eventoOrc", SqlDbType.NText).Value = eventoOrc;

                                await cmd.ExecuteNonQueryAsync();
                            }
                        }

                        // An empty result, meaning no seller or a seller without e-mail, skips the
                        // notification.
                        string emailVendedor = RetornaEmailVendedor(aceite, con, trans);
                        if (emailVendedor != "")
                        {
                            // The name comes from Clientes for non-budget types and from the
                            // budget's ClienteNome for budgets. The label is ORÇAMENTO for 'O',
                            // CONTRATO for 'C', and ADITIVO for every other type.
                            string texto = "O cliente " + (!aceite.tipo.Equals(TIPO_ORCAMENTO) ? aceite.cliCodigo + "-" + Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + aceite.cliCodigo, con, trans) : Funcoes.Pesquisa("ClienteNome", "Orçamentos", "CodInterno = " + aceite.orcCodigo, con, trans)) +
                                $" acaba de RECUSAR o aceite digital referente a seu {(aceite.tipo.Equals(TIPO_ORCAMENTO) ? "ORÇAMENTO" : aceite.tipo.Equals(TIPO_CONTRATO) ? "CONTRATO" : "ADITIVO")}";

                            await AceiteDigitalEmail.EnviarEmailAceite("", texto, emailVendedor, Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Clientes", string.Format("CodCliente = {0}", aceite.cliCodigo), false)), aceite.tipo, con, trans, aceite, false);
                        }

                    }
                    else if (aceite.status == "F")
                    {
                        // An approval with a budget writes back the address and payment choices
                        // shown to the client, plus a log line.
                        if (aceite.orcCodigo > 0)
                        {
                            var eventoOrc = Convert.ToString(Funcoes.Pesquisa("EventosOrçamento", "Orçamentos", "CodInterno=" + aceite.orcCodigo, con, trans));
                            eventoOrc = (eventoOrc != "") ? eventoOrc + "\n" : eventoOrc;
                            eventoOrc = eventoOrc + "<ACEITEDIGITAL " + $"{DateTime.Now:dd/MM/yyyy hh:mm:ss}" + "> Possível alteração de endereço e representante durante aprovação do aceite digital.";

                            // The SET list depends on the length of CGCCPF. More than 14
                            // characters adds the representative columns; 14 or fewer adds RG,
                            // birth date and the due-date fields. The parameter blocks below
                            // follow the same split.
                            using (SqlCommand cmd = new SqlCommand("UPDATE Orçamentos SET " +
                                $@"
                                Fantasia = @fantasia,
                                Inscrição = @inscricao, InscriçãoMunicipal = @im, Endereço = @end, 
                                Número = @num,ComplEndereço = @compl, Bairro = @bairro, Cidade = @cidade, 
                                CEP = @cep, Fone = @tel, Celular = @cel, UF = @uf, EventosOrçamento = @eventoOrc, CondiçãoPagto = @condicao " +
                                (aceite.orcamento.CGCCPF.Length > 14 ?
                                @",Representante = @rep, RGRepresentante = @reprg, CPFRepresentante = @repcpf, 
                                EndereçoRepresentante = @repend, NumRepresentante = @repnum, CidadeRepresentante = @repcidade, 
                                EstadoRepresentante = @repestado,BairroRepresentante = @repbairro,CEPRepresentante = @repcep,emailRepresentante = @repemail " :
                                ", RGCliente = @rg, Nascimento = @dtNascimento, VencimentoPor = @vencimentoPor, NParcelas = @numeroParcelas, VencInt = @vencimentoInt, VencDias = @vencimentoDias ") +
                                "WHERE CodInterno = @orcCodigo", con, trans))
                            {
                                cmd.Parameters.Add("@fantasia", SqlDbType.NVarChar).Value = aceite.orcamento.fantasia;
                                cmd.Parameters.Add("@inscricao", SqlDbType.NVarChar).Value = aceite.orcamento.inscricao;
                                cmd.Parameters.Add("@im", SqlDbType.NVarChar).Value = aceite.orcamento.inscricaoMunicipal;
                                cmd.Parameters.Add("@end", SqlDbType.NVarChar).Value = aceite.orcamento.endereco;
                                cmd.Parameters.Add("@compl", SqlDbType.NVarChar).Value = aceite.orcamento.complEndereco;
                                cmd.Parameters.Add("@num", SqlDbType.NVarChar).Value = aceite.orcamento.numCasa;
                                cmd.Parameters.Add("@bairro", SqlDbType.NVarChar).Value = aceite.orcamento.bairro;
                                cmd.Parameters.Add("@cidade", SqlDbType.NVarChar).Value = aceite.orcamento.cidade;
                                cmd.Parameters.Add("@uf", SqlDbType.NVarChar).Value = aceite.orcamento.estado;
                                cmd.Parameters.Add("@cep", SqlDbType.NVarChar).Value = aceite.orcamento.cep;
                                cmd.Parameters.Add("@cel", SqlDbType.NVarChar).Value = aceite.orcamento.celular;
                                cmd.Parameters.Add("@eventoOrc", SqlDbType.NText).Value = eventoOrc;
                                cmd.Parameters.Add("@condicao", SqlDbType.Int).Value = aceite.orcamento.condicaoSelecionada;
                                cmd.Parameters.Add("@vencimentoPor", SqlDbType.Int).Value = aceite.orcamento.vencimentoPor;
                                cmd.Parameters.Add("@numeroParcelas", SqlDbType.Int).Value = aceite.orcamento.numeroParcelas;
                                cmd.Parameters.Add("@vencimentoInt", SqlDbType.Int).Value = aceite.orcamento.vencimentoInt;
                                cmd.Parameters.Add("@vencimentoDias", SqlDbType.Int).Value = aceite.orcamento.vencimentoDias;

                                // @tel is bound inside each branch rather than once: from telefone
                                // for the longer documents and from dadosAdicionais.telefone
                                // otherwise. Both were read from the same Fone column on load.
                                if (aceite.orcamento.CGCCPF.Length > 14)
                                {

                                    cmd.Parameters.Add("@tel", SqlDbType.NVarChar).Value = aceite.orcamento.telefone;
                                    cmd.Parameters.Add("@rep", SqlDbType.NVarChar).Value = aceite.orcamento.representante.representante;
                                    cmd.Parameters.Add("@reprg", SqlDbType.NVarChar).Value = aceite.orcamento.representante.repRG;
                                    cmd.Parameters.Add("@repcpf", SqlDbType.NVarChar).Value = aceite.orcamento.representante.repCPF;
                                    cmd.Parameters.Add("@repend", SqlDbType.NVarChar).Value = aceite.orcamento.representante.repEndereco;
                                    cmd.Parameters.Add("@repnum", SqlDbType.NVarChar).Value = aceite.orcamento.representante.repNumCasa;
                                    cmd.Parameters.Add("@repbairro", SqlDbType.NVarChar).Value = aceite.orcamento.representante.repBairro;
                                    cmd.Parameters.Add("@repcidade", SqlDbType.NVarChar).Value = aceite.orcamento.representante.repCidade;
                                    cmd.Parameters.Add("@repestado", SqlDbType.NVarChar).Value = aceite.orcamento.representante.repEstado;
                                    cmd.Parameters.Add("@repcep", SqlDbType.NVarChar).Value = aceite.orcamento.representante.repCEP;
                                    cmd.Parameters.Add("@repemail", SqlDbType.NVarChar).Value = aceite.orcamento.representante.repEmail;
                                }
                                if (aceite.orcamento.CGCCPF.Length <= 14)
                                {
                                    cmd.Parameters.Add("@rg", SqlDbType.NVarChar).Value = aceite.orcamento.dadosAdicionais.rg;
                                    cmd.Parameters.Add("@tel", SqlDbType.NVarChar).Value = aceite.orcamento.dadosAdicionais.telefone;
                                    cmd.Parameters.Add("@dtNascimento", SqlDbType.DateTime).Value = aceite.orcamento.dadosAdicionais.dtNascimento;
                                }
                                cmd.Parameters.Add("@orcCodigo", SqlDbType.Int).Value = aceite.orcCodigo;

                                await cmd.ExecuteNonQueryAsync();
                            }
                        }

                        // The approval event holds the signer's name in upper case, then the
                        // document, IP, latitude and longitude, and e-mail, each on its own line.
                        AceiteDigital.GravarEvento(aceite.codigo, aceite.aceNomeInformado.ToUpper() + " confirmou o aceite informando o documento : " + aceite.aceDocumentoInformado + 
                            "\n IP: " + aceite.aceIp + "\nGeolocalização: " + aceite.latitude + " , " + aceite.longitude + "\nE-mail: " + aceite.email, con, trans);
                        // Called inside the open transaction. It returns at once unless status is
                        // 'F' and mensagemFaltaTestemunhas is empty.
                        await EnviarCertificadoAceite(aceite, con, trans);
                    }
                    else if (aceite.status == "P")
                    {

                        // 'P' records only that everyone signed; no certificate is sent on this
                        // path.
                        AceiteDigital.GravarEvento(aceite.codigo, "Todos os envolvidos assinaram. Aguardando validação no Service.", con, trans);
                    }
                    else if (aceite.status == "A")
                    {
                        // 'A' (approved while co-signers are still pending) records the same
                        // approval event but sends no certificate yet.
                        AceiteDigital.GravarEvento(aceite.codigo, aceite.aceNomeInformado.ToUpper() + " confirmou o aceite informando o documento : " + aceite.aceDocumentoInformado + "\n IP: " + aceite.aceIp + "\nGeolocalização: " + aceite.latitude + " , " + aceite.longitude + "\nE-mail: " + aceite.email, con, trans);
                    }

                    // The temporary copy is removed after commit, so the answer is already stored
                    // when the copy is deleted.
                    trans.Commit();

                    ArquivoPortal arquivo = new ArquivoPortal();
                    // The temporary PDF copy is deleted on both the success path and the failure
                    // path below.
                    arquivo.ExcluirCopiaTemporariaAceiteDigital(aceite.pdfBackup);
                }
                return true;
            }
            catch (Exception e)
            {
                ArquivoPortal arquivo = new ArquivoPortal();
                arquivo.ExcluirCopiaTemporariaAceiteDigital(aceite.pdfBackup);
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Every failure is wrapped in a new Exception whose message starts with the method
                // hint. Callers only see the message, not the caught exception's type.
                throw new Exception("Verifique: gravarRespostaAceite() => \n " + e.Message);
            }
        }

        /// <summary>
        /// Builds the certificate HTML from the event history and adds the ComprovantePdf proof. It
        /// then e-mails the certificate to the client and the seller, and to the other signers when
        /// the company enables that. It runs only for a finished record with no pending co-signers.
        /// The address string is client;seller, so an empty seller leaves a trailing semicolon.
        /// </summary>
        public static async Task EnviarCertificadoAceite(AceiteDigital aceite, SqlConnection con, SqlTransaction trans)
        {
            // A record in any other status, or with named pending co-signers, gets no certificate.
            if (aceite.status != "F" || aceite.mensagemFaltaTestemunhas.Length > 0) 
            { 
                return; 
            }

            // Events are read inside the caller's transaction, so the approval event written just
            // before is included.
            List<AceiteDigital.EventosAceite> arrEventos = AceiteDigital.RetornaEventosAceite(aceite.codigo, con, trans);

            // With geraBackup false, CriaCertificadoAceite skips its own ComprovantePdf step and
            // the backup-copy line, because the proof is added in the try block below.
            string certificado = await CriaCertificadoAceite(aceite, arrEventos, con, trans, false);
            string emailVendedor = RetornaEmailVendedor(aceite, con, trans);

            try
            {
                using (ComprovantePdf comprovante = new ComprovantePdf(aceite.codigo))
                {
                    comprovante.Add();
                }

                // The last argument is true for certificate e-mails, here and in
                // EnviarCertificadoParaDemaisAssinantesAsync, and false for the notifications sent
                // elsewhere in this class.
                await AceiteDigitalEmail.EnviarEmailAceite("CERTIFICADO DE ACEITE DIGITAL", "Aceite Digital Aprovado!!!<br><br>" + certificado, aceite.email + ";" + emailVendedor, Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Clientes", string.Format("CodCliente = {0}", aceite.cliCodigo), false)), aceite.tipo, con, trans, aceite, true);

                await EnviarCertificadoParaDemaisAssinantesAsync(aceite, con, trans);

            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Rethrows as the message and the source joined by '-'.
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Reads the company's photo flags on a separate connection, outside any caller
        /// transaction. It returns (false, false) when the company row is missing, which callers
        /// treat as no photo required.
        /// </summary>
        private static async Task<(bool, bool)> GetConfiguracoesFotoAceiteAsync(int codEmpresa)
        {
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();
                string query = "SELECT AceiteDigitalComFoto, AceiteFotoOpcional FROM Empresas WHERE CodEmpresa = @CodEmpresa";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@CodEmpresa", SqlDbType.Int).Value = codEmpresa;
                    using (SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        if (await reader.ReadAsync())
                        {
                            bool aceiteDigitalComFoto = Convert.ToBoolean(Funcoes.DbNull(reader, "AceiteDigitalComFoto"));
                            bool aceiteFotoOpcional = Convert.ToBoolean(Funcoes.DbNull(reader, "AceiteFotoOpcional"));
                            return (aceiteDigitalComFoto, aceiteFotoOpcional);
                        }
                    }
                }
            }
            return (false, false);
        }
        /// <summary>
        /// Decides whether a record is closed for co-signers. The query returns a row only when at
        /// least one co-signer row has Assinado = 0. That row's count is then at least one, so the
        /// result is false. With no such row the method returns true. Rows with Assinado NULL do
        /// not match '= 0'.
        /// </summary>
        private static bool ValidaProcessoEncerrado(int codigoAceite, SqlConnection con, SqlTransaction trans)
        {
            using (SqlCommand cmd = new SqlCommand(@"SELECT AD.Ace_Status, COUNT(ADET.Assinado) AS Assinado FROM AceiteDigitalEnvioTestemunha ADET
                                                        INNER JOIN AceiteDigital AD ON AD.Ace_Codigo = ADET.AceiteCodigo
                                                        WHERE ADET.AceiteCodigo = @aceiteCodigo AND ADET.Assinado = 0
                                                        GROUP BY AD.Ace_Status", con, trans))
            {
                cmd.Parameters.Add("@aceiteCodigo", SqlDbType.Int).Value = codigoAceite;

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        if (!Convert.ToString(Funcoes.DbNull(dr, "Ace_Status")).Equals("F") || Convert.ToInt32(Funcoes.DbNull(dr, "Assinado")) > 0)
                        {
                            return false;
                        }
                    }
                    cmd.Parameters.Clear();
                    return true;
                }
            }
        }

        /// <summary>
        /// Entry point after a co-signer answers. It loads the acceptance by code without a backup
        /// copy. While some co-signer is still unsigned, it e-mails the main address about this
        /// co-signer's answer; otherwise it sends the full certificate. Co-signer values are
        /// HTML-encoded before they go into the message.
        /// </summary>
        public static async Task EnviarCertificadoAceite(AceiteDigitalTestemunha aceiteTestemunha)
        {

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                SqlTransaction trans = con.BeginTransaction(IsolationLevel.ReadUncommitted);

                // Loaded through RetornaDadosAceite with its own connection and without marking
                // the link as viewed.
                AceiteDigital aceite = await RetornaDadosAceite("", false, aceiteTestemunha.codigo, true);
                // Uses this method's own transaction for the check and for the e-mail calls below.
                if (!ValidaProcessoEncerrado(aceiteTestemunha.codigo, con, trans))
                {
                    // Secondary signers and witnesses get different labels, and 'recusou' or
                    // 'confirmou' follows aceiteAceito.
                    string texto = $@"{(aceiteTestemunha.tipoTestemunha == TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO ? "Assinante Secundário" : "Testemunha")} {HttpUtility.HtmlEncode(aceiteTestemunha.aceNomeInformado)} {(!aceiteTestemunha.aceiteAceito ? "recusou" : "confirmou")} o aceite informando o documento {HttpUtility.HtmlEncode(aceiteTestemunha.aceDocumentoInformado)}
                                <br> IP: {HttpUtility.HtmlEncode(aceiteTestemunha.aceIp)}
                                <br> Geolocalização: {HttpUtility.HtmlEncode(aceiteTestemunha.precisao_latitude)} {HttpUtility.HtmlEncode(aceiteTestemunha.precisao_longitude)}
                                <br> E-mail: {HttpUtility.HtmlEncode(aceiteTestemunha.email)} <br><br>";

                    await AceiteDigitalEmail.EnviarEmailAceite("ACEITE DIGITAL", texto, aceite.email, aceite.unidade, aceite.tipo, con, trans, aceite, false);
                }
                else
                {
                    await EnviarCertificadoAceite(aceite, con, trans);
                }
            }
        }

        /// <summary>
        /// Returns Ace_Pdf for the code with every '/' turned into '\'; for example
        /// 'dir/sub/file.pdf' becomes 'dir\sub\file.pdf'. A missing row gives an empty string.
        /// Errors are logged and rethrown as message-source text.
        /// </summary>
        public static string BuscarDiretorioPDF(int codigoAceite)
        {
            try
            {
                string diretorio = string.Empty;
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT Ace_Pdf FROM AceiteDigital where Ace_Codigo = @AceCodigo"))
                    {
                        cmd.Connection = conn;
                        cmd.Parameters.Add("@AceCodigo", SqlDbType.Int).Value = codigoAceite;
                        using (SqlDataReader drDados = cmd.ExecuteReader())
                        {
                            if (drDados.Read())
                            {
                                // A NULL column becomes an empty string before the slash
                                // replacement.
                                diretorio = Convert.ToString(Funcoes.DbNull(drDados, "Ace_Pdf")).Replace("/", @"\");
                                return diretorio;
                            }
                        }
                    }
                }
                return diretorio;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Same lookup as BuscarDiretorioPDF, against Ace_PdfBackup.
        /// </summary>
        public static string BuscarDiretorioPDFBackup(int codigoAceite)
        {
            try
            {
                string diretorio = string.Empty;
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT Ace_PdfBackup FROM AceiteDigital where Ace_Codigo = @AceCodigo"))
                    {
                        cmd.Connection = conn;
                        cmd.Parameters.Add("@AceCodigo", SqlDbType.Int).Value = codigoAceite;
                        using (SqlDataReader drDados = cmd.ExecuteReader())
                        {
                            if (drDados.Read())
                            {
                                diretorio = Convert.ToString(Funcoes.DbNull(drDados, "Ace_PdfBackup")).Replace("/", @"\");
                                return diretorio;
                            }
                        }
                    }
                }
                return diretorio;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Lists a client's pending and authorised acceptances sent within a date range, with
        /// readable type and status labels and the full public URL. Only 'A', 'F', empty or null
        /// status are accepted. The send date is the earliest event of each record, so a record
        /// without events never falls in the range.
        /// </summary>
        public static List<AceiteBravezaicoCliente> ListaAceitesCliente(int codCliente, DateTime dataIni, DateTime dataFim, string status)
        {
            try
            {
                List<AceiteBravezaicoCliente> listaAceitesCliente = new List<AceiteBravezaicoCliente>();
                // Any other status, such as 'X', returns an empty list without querying.
                if (!(new string[] { "A", "F", "", null }).Contains(status))
                {
                    return listaAceitesCliente;
                }

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        // The client is the budget's client when a budget exists, and Cli_Codigo
                        // otherwise. Units without an external address are left out. The URL is
                        // the unit address, a '/' only when it lacks one,
                        // 'AceiteDigital/#/aceite/' and Ace_Link. Dates are compared as whole
                        // days, both ends included.
                        cmd.CommandText = $@"
                            Select
	                            A.Ace_Codigo As idAceite,
                                A.Ace_HashProcesso,
	                            Case A.Ace_Tipo
									When 'C' Then 'Contrato'
									When 'O' Then 'Orçamento'
									When 'A' Then 'Aditivo'
									When 'D' Then 'Distrato'
                                    When 'P' Then 'Posto de Serviço'
									Else ''
								End As tipoAceite,
	                             Case A.Ace_Status
									When 'A' Then 'Pendente'
									When 'F' Then 'Autorizado'
									Else ''
								End As statusAceite,
	                            G.Envio As dataEnvio,
	                            Lower(A.Ace_Email) As emailEnvio,
	                            U.EndereçoExternoIntegra
		                            + Case When Right(U.EndereçoExternoIntegra,1) = '/' Then '' Else '/' End
		                            + 'AceiteDigital/#/aceite/'
		                            + A.Ace_Link
	                            As urlAceite
                            From
	                            AceiteDigital As A
	                            Left Join (Select Ace_Codigo, Min(AceEve_Data) Envio From AceiteDigitalEventos
		                            Group By Ace_Codigo) As G On (G.Ace_Codigo = A.Ace_Codigo)
	                            Left Join Orçamentos As O On (A.Orc_Codigo = O.CodInterno)
	                            Left Join Clientes As C On (C.CodCliente = IsNull(O.Cliente, A.Cli_Codigo))
	                            Left Join Unidades As U On (U.CodUnidade = C.Unidade)
                            Where
                                A.Ace_Status In ('A', 'F')
	                            And Len(IsNull(U.EndereçoExternoIntegra,'')) > 0
	                            And C.CodCliente = {codCliente}
                                {(Funcoes.Nz(status, "").ToString() != "" ? $"And A.Ace_Status = '{status}'" : "")}
                                And Cast(G.Envio As Date) Between '{dataIni.ToString("yyyy-MM-dd")}' And '{dataFim.ToString("yyyy-MM-dd")}'
                            Order by
                                G.Envio
                        ";

                        // Rows arrive ordered by their first event date.
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // AceiteBravezaicoCliente is a struct, so the local can be filled
                                // field by field and added to the list by value.
                                AceiteBravezaicoCliente aceiteBravezaicoCliente;
                                aceiteBravezaicoCliente.idAceite = MyApp.AppExtensions.DefaultInt(dr["idAceite"], 0);
                                aceiteBravezaicoCliente.tipoAceite = MyApp.AppExtensions.DefaultString(dr["tipoAceite"], "");
                                aceiteBravezaicoCliente.statusAceite = MyApp.AppExtensions.DefaultString(dr["statusAceite"], "");
                                // dataEnvio is converted from the first event's date.
                                aceiteBravezaicoCliente.dataEnvio = Convert.ToDateTime(Funcoes.DbNull(dr, "dataEnvio"));
                                aceiteBravezaicoCliente.emailEnvio = MyApp.AppExtensions.DefaultString(dr["emailEnvio"], "");
                                aceiteBravezaicoCliente.urlAceite = MyApp.AppExtensions.DefaultString(dr["urlAceite"], "");
                                aceiteBravezaicoCliente.aceiteHashProcesso = MyApp.AppExtensions.DefaultString(dr["Ace_HashProcesso"], "");
                                listaAceitesCliente.Add(aceiteBravezaicoCliente);
                            }
                        }
                    }
                }
                return listaAceitesCliente;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Variant of ListaAceitesCliente driven by words. 'autorizados' filters 'F' and
        /// 'pendentes' filters 'A', both compared case-insensitively, and 'ambos' keeps both. It
        /// also labels type 'U' as 'Outros'.
        /// </summary>
        public static List<AceiteDigital.AceiteBravezaicoCliente> BuscarAceitesDigitaisCliente(int codCliente, DateTime dataIni, DateTime dataFim, string status)
        {
            try
            {
                List<AceiteDigital.AceiteBravezaicoCliente> listaAceitesCliente = new List<AceiteDigital.AceiteBravezaicoCliente>();
                string filtroStatus = String.Empty;

                // 'autorizados' and 'pendentes' each produce one status letter, which is written
                // into the WHERE clause below.
                if (status.Equals("autorizados", StringComparison.OrdinalIgnoreCase))
                {
                    filtroStatus = "F";
                }
                else if (status.Equals("pendentes", StringComparison.OrdinalIgnoreCase))
                {
                    filtroStatus = "A";
                }
                else
                {
                    filtroStatus = "('A', 'F')";
                }

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        cmd.CommandText = $@"
                            Select
	                            A.Ace_Codigo As idAceite,
                                A.Ace_HashProcesso,
	                            Case A.Ace_Tipo
									When 'C' Then 'Contrato'
									When 'O' Then 'Orçamento'
									When 'A' Then 'Aditivo'
									When 'D' Then 'Distrato'
                                    When 'P' Then 'Posto de Serviço'
	                                WHEN 'U' THEN 'Outros'
									Else ''
								End As tipoAceite,
	                             Case A.Ace_Status
									When 'A' Then 'Pendente'
									When 'F' Then 'Autorizado'
									Else ''
								End As statusAceite,
	                            G.Envio As dataEnvio,
	                            Lower(A.Ace_Email) As emailEnvio,
	                            U.EndereçoExternoIntegra
		                            + Case When Right(U.EndereçoExternoIntegra,1) = '/' Then '' Else '/' End
		                            + 'AceiteDigital/#/aceite/'
		                            + A.Ace_Link
	                            As urlAceite
                            From
	                            AceiteDigital As A
	                            Left Join (Select Ace_Codigo, Min(AceEve_Data) Envio From AceiteDigitalEventos
		                            Group By Ace_Codigo) As G On (G.Ace_Codigo = A.Ace_Codigo)
	                            Left Join Orçamentos As O On (A.Orc_Codigo = O.CodInterno)
	                            Left Join Clientes As C On (C.CodCliente = IsNull(O.Cliente, A.Cli_Codigo))
	                            Left Join Unidades As U On (U.CodUnidade = C.Unidade)
                            Where
                                {(status.ToLower() == "ambos" ? $"A.Ace_Status In ('A', 'F')" : $"A.Ace_Status = '{filtroStatus}'")}
	                            And Len(IsNull(U.EndereçoExternoIntegra,'')) > 0
	                            And C.CodCliente = {codCliente}
                                And Cast(G.Envio As Date) Between '{dataIni.ToString("yyyy-MM-dd")}' 
                                And '{dataFim.ToString("yyyy-MM-dd")}'
                            Order by
                                G.Envio
                        ";

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                AceiteDigital.AceiteBravezaicoCliente aceiteBravezaicoCliente;
                                aceiteBravezaicoCliente.idAceite = MyApp.AppExtensions.DefaultInt(dr["idAceite"], 0);
                                aceiteBravezaicoCliente.tipoAceite = MyApp.AppExtensions.DefaultString(dr["tipoAceite"], "");
                                aceiteBravezaicoCliente.statusAceite = MyApp.AppExtensions.DefaultString(dr["statusAceite"], "");
                                aceiteBravezaicoCliente.dataEnvio = Convert.ToDateTime(Funcoes.DbNull(dr, "dataEnvio"));
                                aceiteBravezaicoCliente.emailEnvio = MyApp.AppExtensions.DefaultString(dr["emailEnvio"], "");
                                aceiteBravezaicoCliente.urlAceite = MyApp.AppExtensions.DefaultString(dr["urlAceite"], "");
                                aceiteBravezaicoCliente.aceiteHashProcesso = MyApp.AppExtensions.DefaultString(dr["Ace_HashProcesso"], "");
                                listaAceitesCliente.Add(aceiteBravezaicoCliente);
                            }
                        }
                    }
                }
                return listaAceitesCliente;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Returns the acceptance's events, oldest first. A NULL date becomes the current time and
        /// a NULL description becomes empty.
        /// </summary>
        public static List<EventosAceite> RetornaEventosAceite(int codigoAceite, SqlConnection con, SqlTransaction trans)
        {
            try
            {
                // When con is null, a new connection is opened for this read.
                if (con == null)
                {
                    con = new SqlConnection(Funcoes.ConnString(false));
                    con.Open();
                }
                List<EventosAceite> retorno = new List<EventosAceite>();
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM AceiteDigitalEventos WHERE Ace_Codigo = @codigo Order By AceEve_Data", con, trans))
                {
                    cmd.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoAceite;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            EventosAceite eventosAceite;
                            // The default only applies to NULL dates. Stored dates are returned as
                            // read.
                            eventosAceite.data = MyApp.AppExtensions.DefaultDateTime(dr["AceEve_Data"], DateTime.Now);
                            eventosAceite.descricao = MyApp.AppExtensions.DefaultString(dr["AceEve_Descricao"], "");
                            retorno.Add(eventosAceite);
                        }
                    }
                }
                return retorno;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Finds a non-cancelled acceptance that matches the request and sets it to 'C'. When the
        /// caller passes no connection or transaction, it creates them, commits or rolls back, and
        /// disposes them itself. With a caller transaction it neither commits nor rolls back.
        /// Returns false when nothing matches, and true after the event is written and the backup
        /// copy is removed.
        /// </summary>
        public static bool CancelarAceite(AceiteDigital aceiteDigital, string usuarioService, String motivoCancelamento, SqlConnection conn = null, SqlTransaction trans = null)
        {
            // commitar records whether this call created the transaction, and fecharConexao
            // whether it opened the connection. Only then does it commit, roll back or dispose.
            bool commitar = false;
            bool fecharConexao = conn == null;
            if (conn == null)
            {
                conn = new SqlConnection(Funcoes.ConnString(false));
                conn.Open();
            }
            if (trans == null)
            {
                commitar = true;
                trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
            }
            try
            {
                // Besides the client, records under the unit's default client from
                // Unidade.BuscarClientePadrao also match non-'U' cancellations.
                int clienteCadastro = Unidade.BuscarClientePadrao(Unidade.BuscarUnidadePorCliente(aceiteDigital.cliCodigo).CodUnidade);
                string filtro = string.Empty;

                // Type 'U' is cancelled by its own code and client. Every other type matches by
                // client, type and the extra fragment from ObterFiltroCancelamento.
                if (aceiteDigital.tipo.ToUpper().Equals("U"))
                {
                    // Cancelar pelo codigo do aceite, somente para outros
                    aceiteDigital.AceCodigo = aceiteDigital.codigo;
                    filtro += $"Ace_Codigo = @AceCodigo AND Cli_Codigo = @CodCliente AND Ace_Status <> 'C'";
                }
                else
                {
                    // clienteCadastro goes into the text as a literal number. For example, a
                    // default client 1 gives 'Cli_Codigo IN (@CodCliente, 1) AND ...'.
                    filtro += $"Cli_Codigo IN (@CodCliente, {clienteCadastro}) AND Ace_Status <> 'C' AND Ace_Tipo = @Tipo " + ObterFiltroCancelamento(aceiteDigital.tipo);
                }

                using (SqlCommand cmd = new SqlCommand(string.Empty, conn, trans))
                {
                    cmd.CommandText = "SELECT TOP 1 Ace_Codigo, Ace_PdfBackup FROM AceiteDigital WHERE " + filtro;

                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = aceiteDigital.cliCodigo;
                    cmd.Parameters.Add("@CodAditivo", SqlDbType.Int).Value = aceiteDigital.adtCodigo;
                    cmd.Parameters.Add("@CodOrcamento", SqlDbType.Int).Value = aceiteDigital.orcCodigo;
                    cmd.Parameters.Add("@Tipo", SqlDbType.NChar).Value = aceiteDigital.tipo;

                    // For 'U' the parameters are rebuilt, so the command holds only @CodCliente
                    // and @AceCodigo, the two names its filter uses.
                    if (aceiteDigital.tipo.ToUpper().Equals("U"))
                    {
                        // Resetar os parâmetros para evitar repetição no comando
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = aceiteDigital.cliCodigo;
                        cmd.Parameters.Add("@AceCodigo", SqlDbType.Int).Value = aceiteDigital.AceCodigo;
                    }

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            aceiteDigital.codigo = MyApp.AppExtensions.DefaultInt(dr["Ace_Codigo"], 0);
                            aceiteDigital.pdfBackup = MyApp.AppExtensions.DefaultString(dr["Ace_PdfBackup"], String.Empty);
                        }
                    }
                    if (aceiteDigital.codigo > 0)
                    {
                        // The update uses the same filter, so every row matching it is cancelled,
                        // not only the row read above.
                        cmd.CommandText = "UPDATE AceiteDigital SET Ace_Status = 'C' WHERE " + filtro;

                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // A miss rolls back only a transaction created here.
                        if (commitar)
                        {
                            trans.Rollback();
                        }

                        return false;
                    }
                }

                string texto = "Aceite digital cancelado pelo usuario: " + usuarioService + "\nMotivo:" + motivoCancelamento + "\n";

                GravarEvento(aceiteDigital.codigo, texto, conn, trans);

                if (commitar)
                {
                    trans.Commit();
                }

                ArquivoPortal arquivo = new ArquivoPortal();
                // The backup path read from the matched row is deleted after the event, and after
                // commit when this call owns the transaction.
                arquivo.ExcluirCopiaTemporariaAceiteDigital(aceiteDigital.pdfBackup);

                return true;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("Erro ao cancelar aceite digital." + "\n" +
                                    "Error: " + e.Message);
            }
            finally
            {
                // Only a connection opened here is disposed; a caller's connection stays open.
                if (fecharConexao)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the extra WHERE fragment per type. 'O' narrows to the budget, 'A' to the
        /// aditivo, 'D' repeats the client test, and any other type adds nothing. A contract cancel
        /// therefore matches any open contract of the client or of the default client.
        /// </summary>
        private static object ObterFiltroCancelamento(string tipo)
        {
            switch (tipo)
            {
                case "O":
                    return $" AND Orc_Codigo = @CodOrcamento ";
                case "A":
                    return $" AND Adt_Codigo = @CodAditivo ";
                case "D":
                    return $" AND Cli_Codigo = @CodCliente ";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Loads a full acceptance from an encrypted link decoded by Decrypt or, when link is
        /// empty, from codigoAceite. The stored Ace_Link must equal the decoded link unless the
        /// code was given directly. A missing or mismatched row returns an empty AceiteDigital with
        /// codigo 0 instead of throwing. It then adds a temporary PDF copy, attachments, budget
        /// data with payment conditions, co-signer ids and the unsigned co-signer names. On the
        /// first view with gravaEventoVisualiza, it records the event and notifies the seller, all
        /// in one transaction.
        /// </summary>
        public static async Task<AceiteDigital> RetornaDadosAceite(string link = "", bool gravaEventoVisualiza = true, int codigoAceite = 0, bool geraBackup = true)
        {
            ValidaCamposTabelaAceiteDigital();
            AceiteDigitalTestemunha.ValidaCamposTabelaAceiteDigitalTestemunha();

            bool existe = false;
            try
            {
                AceiteDigital ac = new AceiteDigital();
                // In code mode only codigo is known until the row is read.
                if (string.IsNullOrEmpty(link))
                {
                    ac.codigo = codigoAceite;
                }
                else
                {
                    // Decrypt throws on malformed text, and the catch below wraps that error.
                    ac = Decrypt(link);
                }
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    SqlTransaction trans = con.BeginTransaction(IsolationLevel.ReadUncommitted);

                    using (SqlCommand cmd = new SqlCommand("", con, trans))
                    {
                        // NOLOCK on the main tables, plus LEFT JOINs, so a record whose client,
                        // unit, company or budget row is missing still loads with default values.
                        cmd.CommandText =
                            @"SELECT
                        AD.Ace_PDF,
                        AD.Ace_PDFBackup,
                        AD.Orc_Codigo,
                        AD.Adt_Codigo,
                        AD.Ace_Status,
                        AD.Ace_Visualizado,
                        AD.Ace_DataHoraAceite,
                        AD.Ace_Hash256,
                        AD.Ace_Hash512,
                        AD.Ace_Hash256Texto,
                        AD.Ace_Hash512Texto,
                        AD.Ace_HashProcesso,
                        AD.Distrato_Codigo,
                        AD.Ace_Link,
                        AD.Ace_Tipo,
                        AD.Cli_Codigo,
                        AD.Ace_Email,
                        AD.Ace_AssinaturaAceite,
                        AD.Ace_CPFInformado,
                        AD.Ace_NomeInformado,
                        AD.Ace_IP,
                        AD.Ace_Organisation,
                        AD.Ace_Region,
                        AD.Ace_Country,
                        AD.Ace_City,
                        AD.Ace_MotivoRecusa,
                        AD.Ace_Cep,
                        AD.Ace_Ddd,
                        AD.Ace_Asn,
                        AD.Ace_AsnName,
                        AD.Ace_AsnDomain,
                        AD.Ace_AsnRoute,
                        AD.Ace_AsnType,
                        AD.Ace_TimezoneName,
                        AD.Ace_TimezoneAbbr,
                        AD.Ace_TimezoneOffset,
                        AD.Ace_TimezoneCurrentTime,
                        AD.Ace_PrecisaoCidade,
                        AD.Ace_PrecisaoEstado,
                        AD.Ace_PrecisaoPais,
                        AD.Ace_PrecisaoLatitude,
                        AD.Ace_PrecisaoLongitude,
                        C.Nome,
                        C.CGCCPF,
                        O.Validade,
                        O.NumOrçamento,
                        C.Unidade,
                        U.NãoSolicitarRepresentanteContratos,
                        AD.Ace_EmpresaIntegracao AS EmpresaIntegracao,
                        E.AceiteDigitalComFoto,
                        E.AceiteFotoOpcional,
                        ACE_FotoAssinaturaAceite
                    FROM AceiteDigital AD WITH (NOLOCK)
                        LEFT JOIN Clientes C WITH (NOLOCK) ON C.CodCliente = AD.Cli_Codigo
                        LEFT JOIN (Select UU.CodUnidade, UU.NãoSolicitarRepresentanteContratos from Unidades UU) U ON U.CodUnidade = C.Unidade
                        LEFT JOIN (SELECT AceiteDigitalComFoto, AceiteFotoOpcional, CodEmpresa FROM Empresas) E ON E.CodEmpresa = AD.Ace_EmpresaIntegracao
                        LEFT JOIN Orçamentos O ON AD.Orc_Codigo = O.CodInterno
                    WHERE AD.Ace_Codigo = @codigo";

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@codigo", SqlDbType.Int).Value = ac.codigo;

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                // In link mode codigoAceite is normally left at 0, so only the
                                // link comparison can pass. In code mode the second test always
                                // holds.
                                bool passouValidacao = (dr["Ace_Link"].ToString() == ac.link) || ac.codigo.Equals(codigoAceite);
                                
                                if (passouValidacao)
                                {
                                    existe = true;
                                    ac.orcCodigo = MyApp.AppExtensions.DefaultInt(dr["Orc_Codigo"], 0);
                                    ac.adtCodigo = MyApp.AppExtensions.DefaultInt(dr["Adt_Codigo"], 0);
                                    ac.status = MyApp.AppExtensions.DefaultString(dr["Ace_Status"], "");
                                    ac.visualizado = MyApp.AppExtensions.DefaultBoolean(dr["Ace_Visualizado"], false);
                                    ac.naoSolicitarRepresentante = MyApp.AppExtensions.DefaultBoolean(dr["NãoSolicitarRepresentanteContratos"], false);
                                    // A NULL Ace_DataHoraAceite defaults to now, and the
                                    // certificate header then shows that time.
                                    ac.aceDataHoraAceite = MyApp.AppExtensions.DefaultDateTime(dr["Ace_DataHoraAceite"], DateTime.Now);
                                    ac.hash256 = MyApp.AppExtensions.DefaultString(dr["Ace_Hash256"], "");
                                    ac.hash512 = MyApp.AppExtensions.DefaultString(dr["Ace_Hash512"], "");
                                    ac.hash256Texto = MyApp.AppExtensions.DefaultString(dr["Ace_Hash256Texto"], "");
                                    ac.hash512Texto = MyApp.AppExtensions.DefaultString(dr["Ace_Hash512Texto"], "");
                                    ac.hashProcesso = MyApp.AppExtensions.DefaultString(dr["Ace_HashProcesso"], "");
                                    ac.codigoDistrato = MyApp.AppExtensions.DefaultInt(dr["Distrato_Codigo"], 0);
                                    ac.nomeCliente = MyApp.AppExtensions.DefaultString(dr["Nome"], "");
                                    // When there is no budget, the LEFT JOIN leaves validade at
                                    // DateTime.MinValue and numOcamento at 0.
                                    ac.validade = MyApp.AppExtensions.DefaultDateTime(dr["Validade"], DateTime.MinValue);
                                    ac.numOcamento = MyApp.AppExtensions.DefaultInt(dr["NumOrçamento"], 0);
                                    ac.tipo = MyApp.AppExtensions.DefaultString(dr["Ace_Tipo"], "");
                                    ac.cliCodigo = MyApp.AppExtensions.DefaultInt(dr["Cli_Codigo"], 0);
                                    ac.link = MyApp.AppExtensions.DefaultString(dr["Ace_Link"], "");
                                    ac.email = MyApp.AppExtensions.DefaultString(dr["Ace_Email"], "");
                                    ac.unidade = MyApp.AppExtensions.DefaultInt(dr["Unidade"], 0);
                                    ac.pdf = MyApp.AppExtensions.DefaultString(dr["Ace_PDF"], "");
                                    ac.empresaIntegracao = MyApp.AppExtensions.DefaultInt(dr["EmpresaIntegracao"], 0);
                                    ac.AssinaturaAceite = MyApp.AppExtensions.DefaultString(dr["Ace_AssinaturaAceite"], String.Empty);
                                    ac.cgccpfCliente = MyApp.AppExtensions.DefaultString(dr["CGCCPF"], String.Empty);
                                    ac.aceiteDigitalComFoto = MyApp.AppExtensions.DefaultBoolean(dr["AceiteDigitalComFoto"], false);
                                    ac.aceiteFotoOpcional = MyApp.AppExtensions.DefaultBoolean(dr["AceiteFotoOpcional"], false);

                                    /*------ Colocar Dados que estavam na tabela aceite que pode ser modificada pelo cliente ----- */

                                    ac.aceDocumentoInformado = MyApp.AppExtensions.DefaultString(dr["Ace_CPFInformado"], "");
                                    ac.aceNomeInformado = MyApp.AppExtensions.DefaultString(dr["Ace_NomeInformado"], "");
                                    ac.aceIp = MyApp.AppExtensions.DefaultString(dr["Ace_IP"], "");
                                    ac.organizacao = MyApp.AppExtensions.DefaultString(dr["Ace_Organisation"], "");
                                    ac.estado = MyApp.AppExtensions.DefaultString(dr["Ace_Region"], "");
                                    ac.pais = MyApp.AppExtensions.DefaultString(dr["Ace_Country"], "");
                                    ac.cidade = MyApp.AppExtensions.DefaultString(dr["Ace_City"], "");
                                    ac.motivoRecusa = MyApp.AppExtensions.DefaultString(dr["Ace_MotivoRecusa"], "");
                                    ac.cep = MyApp.AppExtensions.DefaultString(dr["Ace_Cep"], "");
                                    ac.ddd = MyApp.AppExtensions.DefaultString(dr["Ace_Ddd"], "");
                                    ac.asn = MyApp.AppExtensions.DefaultString(dr["Ace_Asn"], "");
                                    ac.asn_name = MyApp.AppExtensions.DefaultString(dr["Ace_AsnName"], "");
                                    ac.asn_domain = MyApp.AppExtensions.DefaultString(dr["Ace_AsnDomain"], "");
                                    ac.asn_route = MyApp.AppExtensions.DefaultString(dr["Ace_AsnRoute"], "");
                                    ac.asn_type = MyApp.AppExtensions.DefaultString(dr["Ace_AsnType"], "");
                                    ac.timezone_name = MyApp.AppExtensions.DefaultString(dr["Ace_TimezoneName"], "");
                                    ac.timezone_abbr = MyApp.AppExtensions.DefaultString(dr["Ace_TimezoneAbbr"], "");
                                    ac.timezone_offset = MyApp.AppExtensions.DefaultString(dr["Ace_TimezoneOffset"], "");
                                    ac.timezone_current_time = MyApp.AppExtensions.DefaultString(dr["Ace_TimezoneCurrentTime"], "");
                                    ac.precisao_cidade = MyApp.AppExtensions.DefaultString(dr["Ace_PrecisaoCidade"], "");
                                    ac.precisao_estado = MyApp.AppExtensions.DefaultString(dr["Ace_PrecisaoEstado"], "");
                                    ac.precisao_pais = MyApp.AppExtensions.DefaultString(dr["Ace_PrecisaoPais"], "");
                                    ac.precisao_latitude = MyApp.AppExtensions.DefaultString(dr["Ace_PrecisaoLatitude"], "");
                                    ac.precisao_longitude = MyApp.AppExtensions.DefaultString(dr["Ace_PrecisaoLongitude"], "");
                                    ac.fotoAssinatura = MyApp.AppExtensions.DefaultString(dr["ACE_FotoAssinaturaAceite"], string.Empty);

                                    Unidade.UnidadeModel unidade = Unidade.BuscarUnidadePorCliente(MyApp.AppExtensions.DefaultInt(dr["Cli_Codigo"], 0));
                                    ArquivoPortal portal = new ArquivoPortal();
                                    // With geraBackup false, as EnviarCertificadoAceite for
                                    // co-signers requests, pdfBackup is left unset.
                                    if (geraBackup) 
                                    {
                                        // S3 units get a temporary download from
                                        // ObterArquivoTemporarioAceiteDigitalS3. Other units copy
                                        // the stored Ace_PDFBackup file into the local temporary
                                        // folder through ObterPdfOrcamento.
                                        if (unidade.S3Ativo)
                                        {
                                            var pdfTemporario = await portal.ObterArquivoTemporarioAceiteDigitalS3(ac.codigo, unidade);
                                            ac.pdfBackup = pdfTemporario;
                                        }
                                        else
                                        {
                                            ac.pdfBackup = ObterPdfOrcamento(MyApp.AppExtensions.DefaultString(dr["Ace_PDFBackup"], ""));

                                        }
                                    }
                                }
                                else
                                {
                                    return new AceiteDigital();
                                }
                            }
                            else
                            {
                                return new AceiteDigital();
                            }
                        }

                        // Attachments are copied into the temporary folder by GetAnexos, and its
                        // errors propagate to the catch below.
                        ac.anexos = GetAnexos(con, ac.codigo, trans);

                        if (ac.orcCodigo > 0)
                        {
                            // Budget details for the snapshot. The parameter list still holds
                            // @codigo from the first query, and @codOrcamento is added next to it.
                            cmd.CommandText = @"
                                SELECT  
                                    o.Cliente, o.ClienteNome, o.CGCCPF, o.Fantasia,
                                    o.Inscrição, o.InscriçãoMunicipal, o.Endereço, 
                                    o.Número, o.ComplEndereço, o.Bairro, o.Cidade, 
                                    o.CEP, o.Fone, o.Celular, o.UF, o.Vendedor, o.Validade,
	                                o.Representante, o.RGRepresentante, o.CPFRepresentante, 
                                    o.EndereçoRepresentante, o.NumRepresentante, o.CidadeRepresentante, 
                                    o.EstadoRepresentante,o.BairroRepresentante,
	                                o.CEPRepresentante,o.emailRepresentante, 
                                    o.Planílha, o.CondiçãoPagto, o.NumOrçamento, o.FormaPagto, fp.FormaPagto AS descFormaPgto,
                                    o.totalProdutos, o.desconto, o.TotalServiços, o.DescontoServiços, o.valorEntrada,
	                                ISNULL(o.ClienteNovo,0) ClienteNovo, o.RGCliente, o.Nascimento,
	                                ISNULL(o.VencimentoPor, 0) VencimentoPor, ISNULL(o.NParcelas, 0) NParcelas, 
                                    ISNULL(o.VencInt, 0) VencInt, ISNULL(o.VencDias, 0) VencDias
                                FROM Orçamentos o
                                LEFT JOIN Prospects p ON (p.CodProspect = o.Prospect)
                                LEFT JOIN FormasPagto fp ON (fp.CodFormaPagto = o.FormaPagto AND ISNULL(fp.Inativa, 0) = 0)
                                WHERE CodInterno = @codOrcamento";

                            cmd.Parameters.Add("@codOrcamento", SqlDbType.Int).Value = ac.orcCodigo;

                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                if (dr.Read())
                                {
                                    AceiteDigital.DadosOrcamento dadosOrcamento = default(AceiteDigital.DadosOrcamento);
                                    dadosOrcamento.clienteNome = MyApp.AppExtensions.DefaultString(dr["ClienteNome"], "");
                                    dadosOrcamento.orcNumero = MyApp.AppExtensions.DefaultInt(dr["NumOrçamento"], 0);
                                    dadosOrcamento.CGCCPF = MyApp.AppExtensions.DefaultString(dr["CGCCPF"], "");
                                    dadosOrcamento.fantasia = MyApp.AppExtensions.DefaultString(dr["Fantasia"], "");
                                    dadosOrcamento.inscricao = MyApp.AppExtensions.DefaultString(dr["Inscrição"], "");
                                    dadosOrcamento.inscricaoMunicipal = MyApp.AppExtensions.DefaultString(dr["InscriçãoMunicipal"], "");
                                    dadosOrcamento.endereco = MyApp.AppExtensions.DefaultString(dr["Endereço"], "");
                                    dadosOrcamento.complEndereco = MyApp.AppExtensions.DefaultString(dr["ComplEndereço"], "");
                                    dadosOrcamento.numCasa = MyApp.AppExtensions.DefaultString(dr["Número"], "");
                                    dadosOrcamento.bairro = MyApp.AppExtensions.DefaultString(dr["Bairro"], "");
                                    // ClienteNovo is read as an int and turned into a bool, so any
                                    // non-zero value is true.
                                    dadosOrcamento.clienteNovo = MyApp.AppExtensions.DefaultInt(dr["ClienteNovo"], 0) != 0;
                                    dadosOrcamento.cidade = MyApp.AppExtensions.DefaultString(dr["Cidade"], "");
                                    dadosOrcamento.estado = MyApp.AppExtensions.DefaultString(dr["UF"], "");
                                    dadosOrcamento.cep = MyApp.AppExtensions.DefaultString(dr["CEP"], "");
                                    dadosOrcamento.telefone = MyApp.AppExtensions.DefaultString(dr["Fone"], "");
                                    dadosOrcamento.celular = MyApp.AppExtensions.DefaultString(dr["Celular"], "");
                                    dadosOrcamento.vendedor = MyApp.AppExtensions.DefaultInt(dr["Vendedor"], 0);
                                    // A missing Validade defaults to tomorrow, and a missing
                                    // Nascimento defaults to now.
                                    dadosOrcamento.validade = MyApp.AppExtensions.DefaultDateTime(dr["Validade"], DateTime.Now.AddDays(1));
                                    dadosOrcamento.planilha = MyApp.AppExtensions.DefaultString(dr["Planílha"], "");
                                    dadosOrcamento.condicaoSelecionada = MyApp.AppExtensions.DefaultInt(dr["CondiçãoPagto"], 0);
                                    dadosOrcamento.representante = default(AceiteDigital.Representante);
                                    dadosOrcamento.representante.representante = MyApp.AppExtensions.DefaultString(dr["Representante"], "");
                                    dadosOrcamento.representante.repRG = MyApp.AppExtensions.DefaultString(dr["RGRepresentante"], "");
                                    dadosOrcamento.representante.repCPF = MyApp.AppExtensions.DefaultString(dr["CPFRepresentante"], "");
                                    dadosOrcamento.representante.repEndereco = MyApp.AppExtensions.DefaultString(dr["EndereçoRepresentante"], "");
                                    dadosOrcamento.representante.repNumCasa = MyApp.AppExtensions.DefaultString(dr["NumRepresentante"], "");
                                    dadosOrcamento.representante.repBairro = MyApp.AppExtensions.DefaultString(dr["BairroRepresentante"], "");
                                    dadosOrcamento.representante.repCidade = MyApp.AppExtensions.DefaultString(dr["CidadeRepresentante"], "");
                                    dadosOrcamento.representante.repEstado = MyApp.AppExtensions.DefaultString(dr["EstadoRepresentante"], "");
                                    dadosOrcamento.representante.repCEP = MyApp.AppExtensions.DefaultString(dr["CEPRepresentante"], "");
                                    dadosOrcamento.representante.repEmail = MyApp.AppExtensions.DefaultString(dr["emailRepresentante"], "");
                                    dadosOrcamento.codFormaPgto = MyApp.AppExtensions.DefaultString(dr["FormaPagto"], "");
                                    dadosOrcamento.descFormaPgto = MyApp.AppExtensions.DefaultString(dr["descFormaPgto"], "");
                                    dadosOrcamento.vencimentoPor = MyApp.AppExtensions.DefaultInt(dr["VencimentoPor"], 0);
                                    dadosOrcamento.numeroParcelas = MyApp.AppExtensions.DefaultInt(dr["NParcelas"], 0);
                                    dadosOrcamento.vencimentoInt = MyApp.AppExtensions.DefaultInt(dr["VencInt"], 0);
                                    dadosOrcamento.vencimentoDias = MyApp.AppExtensions.DefaultInt(dr["VencDias"], 0);
                                    dadosOrcamento.valorEntrada = MyApp.AppExtensions.DefaultDecimal(dr["valorEntrada"], 0);
                                    dadosOrcamento.dadosAdicionais = default(AceiteDigital.DadosAdicionais);
                                    dadosOrcamento.dadosAdicionais.rg = MyApp.AppExtensions.DefaultString(dr["RGCliente"], "");
                                    // The same Fone column fills both telefone and
                                    // dadosAdicionais.telefone.
                                    dadosOrcamento.dadosAdicionais.telefone = MyApp.AppExtensions.DefaultString(dr["Fone"], "");
                                    dadosOrcamento.dadosAdicionais.dtNascimento = MyApp.AppExtensions.DefaultDateTime(dr["Nascimento"], DateTime.Now);
                                    decimal valorProdutos = MyApp.AppExtensions.DefaultDecimal(dr["totalProdutos"], 0);
                                    decimal valorServicos = MyApp.AppExtensions.DefaultDecimal(dr["TotalServiços"], 0);
                                    // The total is products plus services; for example 100.00 and
                                    // 50.00 give 150.00.
                                    dadosOrcamento.valorTotalOrc = valorProdutos + valorServicos;

                                    ac.orcamento = dadosOrcamento;
                                }
                            }

                            // Conditions offered for this budget come from OrçamentosCondições by
                            // planilha. When there are none, PreencheCondicoesOrcamento falls back
                            // to every active condition of the budget's payment form.
                            cmd.CommandText = @"SELECT cp.* FROM OrçamentosCondições oc
                            INNER JOIN CondiçõesPagto cp ON (cp.CodCondição = oc.Condição)
                            WHERE oc.Planílha = @planilha";
                            cmd.Parameters.Add("@planilha", SqlDbType.NVarChar).Value = ac.orcamento.planilha;

                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                ac.orcamento.condicoes = new List<AceiteDigital.CondicaoPagamento>();
                                while (dr.Read())
                                {
                                    AceiteDigital.CondicaoPagamento condicaoPagamento;
                                    condicaoPagamento.codigo = MyApp.AppExtensions.DefaultInt(dr["CodCondição"], 0);
                                    // Entrada and Data1 are always joined with '/', and each
                                    // non-empty Data2..Data12 adds '/value'. Entrada '0', Data1
                                    // '30', Data2 '60' and empty later dates give '0/30/60'.
                                    // Entrada '10' with every date empty gives '10/'.
                                    condicaoPagamento.descricao = MyApp.AppExtensions.DefaultString(dr["Entrada"], "") + "/" + MyApp.AppExtensions.DefaultString(dr["Data1"], "") + ((MyApp.AppExtensions.DefaultString(dr["Data2"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data2"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data3"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data3"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data4"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data4"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data5"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data5"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data6"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data6"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data7"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data7"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data8"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data8"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data9"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data9"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data10"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data10"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data11"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data11"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data12"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data12"], "") : "");
                                    condicaoPagamento.juros = MyApp.AppExtensions.DefaultInt(dr["JuroDiário"], 0);
                                    ac.orcamento.condicoes.Add(condicaoPagamento);
                                }
                            }

                            // The fallback runs only when the planilha query found no rows.
                            if (!ac.orcamento.condicoes.Any())
                            {
                                ac.PreencheCondicoesOrcamento(cmd, ac);
                            }
                        }

                        // Runs once per record: visualizado comes from the row read above, and the
                        // update sets the column to 1 inside this transaction.
                        if (gravaEventoVisualiza && existe && !ac.visualizado)
                        {
                            // @codigo is still on the command from the first query, so no new
                            // parameter is needed.
                            cmd.CommandText = "UPDATE AceiteDigital SET Ace_Visualizado = 1 WHERE Ace_Codigo = @codigo";

                            cmd.ExecuteNonQuery();
                            AceiteDigital.GravarEvento(ac.codigo, "Link do aceite digital foi aberto pela primeira vez.", con, trans);

                            string emailVendedor = RetornaEmailVendedor(ac, con, trans);

                            if (emailVendedor != "")
                            {                                
                                string texto = "O cliente " + (!ac.tipo.Equals(TIPO_ORCAMENTO) ? ac.cliCodigo + "-" + Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + ac.cliCodigo, false) : Funcoes.Pesquisa("ClienteNome", "Orçamentos", "CodInterno = " + ac.orcCodigo, false)) +
                                    $" acaba de abrir o link do aceite digital referente a seu {(ac.tipo.Equals(TIPO_ORCAMENTO) ? "ORÇAMENTO" : ac.tipo.Equals(TIPO_CONTRATO) ? "CONTRATO" : "ADITIVO")}";

                                try
                                {
                                    // A failure to e-mail the seller is only logged, so opening
                                    // the link still succeeds.
                                    await AceiteDigitalEmail.EnviarEmailAceite("", texto, emailVendedor, Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Clientes", string.Format("CodCliente = {0}", ac.cliCodigo), false)), ac.tipo, con, trans, ac, false);
                                }
                                catch (Exception ex)
                                {
                                    LogHandler.WriteAlertLog($"Erro ao enviar e-mail para o Vendedor ${ex.Message} ", "RetornaDadosAceite");
                                }
                            }
                        }

                        // Reuses @codigo again to read each co-signer's role and id.
                        cmd.CommandText = @"SELECT TipoTestemunha,
                                                   CodInternoTestemunha AS CodTestemunha
                                              FROM AceiteDigitalEnvioTestemunha
                                             WHERE AceiteCodigo = @codigo";

                        using (SqlDataReader drTestemunhas = cmd.ExecuteReader())
                        {
                            while (drTestemunhas.Read())
                            {
                                var tipoTestemunha = MyApp.AppExtensions.DefaultInt(drTestemunhas["TipoTestemunha"], 0);
                                var codTestemunha = MyApp.AppExtensions.DefaultInt(drTestemunhas["CodTestemunha"], 0);
                                // Role codes: 1 fills assinanteSecundario, 2 testemunhaPrimaria, 3
                                // testemunhaSecundario. Other values are ignored, and a later row
                                // with the same code overwrites an earlier one.
                                switch (tipoTestemunha)
                                {
                                    case 1:
                                        ac.assinanteSecundario = codTestemunha;
                                        break;
                                    case 2:
                                        ac.testemunhaPrimaria = codTestemunha;
                                        break;
                                    case 3:
                                        ac.testemunhaSecundario = codTestemunha;
                                        break;
                                }
                            }
                        }

                        // Runs after codigo is set and uses the same transaction to list unsigned
                        // co-signers.
                        ac.GerarMensagemTestemunhas(trans, con);
                    }
                    trans.Commit();
                }
                return ac;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("Problemas ao recuperar dados do aceite : " + e.Message);
            }
        }

        /// <summary>
        /// Builds mensagemFaltaTestemunhas from the names of co-signers whose Assinado is 0 or
        /// NULL, joined with ', '; two such names 'X' and 'Y' give 'X, Y'. No such co-signer gives
        /// an empty string, and so does any error, which is swallowed here.
        /// </summary>
        private void GerarMensagemTestemunhas(SqlTransaction trans, SqlConnection con)
        {
            try
            {
                List<string> testemunhasFaltantes = new List<string>();
                using (SqlCommand cmd = new SqlCommand(@"SELECT ADT.Nome
                                                           FROM AceiteDigitalEnvioTestemunha ADET
	                                                 INNER JOIN AceiteDigitalTestemunha ADT ON ADT.CodInterno = ADET.CodInternoTestemunha
                                                          WHERE ADET.AceiteCodigo = @codAceite
                                                            AND (ADET.Assinado = 0 OR ADET.Assinado IS NULL)", con, trans))
                {
                    cmd.Parameters.Add("@codAceite", SqlDbType.Int).Value = codigo;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            testemunhasFaltantes.Add(Convert.ToString(Funcoes.DbNull(dr, "Nome")));
                        }
                    }
                }
                mensagemFaltaTestemunhas = String.Join(", ", testemunhasFaltantes);
            }
            catch
            {
                mensagemFaltaTestemunhas = string.Empty;
            }
        }

        /// <summary>
        /// Copies a stored PDF into the local temporary folder and returns the copy's path. The
        /// folder is created when absent, and an existing copy at the target path is reused instead
        /// of copied again.
        /// </summary>
        public static string ObterPdfOrcamento(string backupPdf)
        {
            if(!Directory.Exists(ArquivoPortal.DIRETORIO_TEMPORARIO_ACEITE_DIGITAL_LOCAL))
            {
                Directory.CreateDirectory(ArquivoPortal.DIRETORIO_TEMPORARIO_ACEITE_DIGITAL_LOCAL);
            }

            var diretorioTemporario = ArquivoPortal.FormataDiretorioTemporarioAceiteDigital(backupPdf);

            // The copy happens only once per target path; later calls return the existing file.
            if (!File.Exists(diretorioTemporario))
            {
                System.IO.File.Copy(backupPdf, diretorioTemporario, true);
            }

            return diretorioTemporario;
        }

        private void PreencheCondicoesOrcamento(SqlCommand cmd, AceiteDigital ac)
        {
            cmd.CommandText = @"SELECT * FROM CondiçõesPagto 
                WHERE CodFormaPagto = @codFormaPgto 
                AND ISNULL(CondInativa, 0) = 0";
            cmd.Parameters.Add("@codFormaPgto", SqlDbType.NVarChar).Value = ac.orcamento.codFormaPgto;

            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                ac.orcamento.condicoes = new List<AceiteDigital.CondicaoPagamento>();
                while (dr.Read())
                {
                    AceiteDigital.CondicaoPagamento condicaoPagamento;
                    condicaoPagamento.codigo = MyApp.AppExtensions.DefaultInt(dr["CodCondição"], 0);
                    condicaoPagamento.descricao = MyApp.AppExtensions.DefaultString(dr["Entrada"], "") + "/" + MyApp.AppExtensions.DefaultString(dr["Data1"], "") + ((MyApp.AppExtensions.DefaultString(dr["Data2"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data2"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data3"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data3"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data4"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data4"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data5"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data5"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data6"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data6"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data7"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data7"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data8"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data8"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data9"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data9"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data10"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data10"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data11"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data11"], "") : "") + ((MyApp.AppExtensions.DefaultString(dr["Data12"], "") != "") ? "/" + MyApp.AppExtensions.DefaultString(dr["Data12"], "") : "");
                    condicaoPagamento.juros = MyApp.AppExtensions.DefaultInt(dr["JuroDiário"], 0);
                    ac.orcamento.condicoes.Add(condicaoPagamento);
                }
            }
        }

        /// <summary>
        /// Lists an acceptance's attachments and copies each stored file into
        /// TempFiles/ArquivosAceiteDigital under the application path, overwriting an earlier copy
        /// with the same name. Each entry's anexo is the temporary copy and anexoBackup is the
        /// stored backup path; the hash fields stay empty. Errors are logged and rethrown
        /// unchanged.
        /// </summary>
        public static List<AceiteDigital.AceiteAnexos> GetAnexos(SqlConnection con, long codAceite, SqlTransaction trans = null)
        {
            try
            {

                List<AceiteDigital.AceiteAnexos> anexos = new List<AceiteAnexos>();
                using (SqlCommand cmd = new SqlCommand("SELECT Anexo_Arquivo, Anexo_ArquivoBackup FROM AceiteAnexos WHERE Ace_Codigo = @AceCodigo", con, trans))
                {
                    cmd.Parameters.AddWithValue("@AceCodigo", codAceite);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var caminhoArquivo = dr["Anexo_Arquivo"].ToString();
                            var nomeArquivo = Path.GetFileName(caminhoArquivo);
                            // Only the file name is kept, so the temporary path depends on the
                            // name and not on the source folder.
                            var diretorioTemporario = Path.Combine(HttpRuntime.AppDomainAppPath, "TempFiles", "ArquivosAceiteDigital", nomeArquivo);
                            File.Copy(caminhoArquivo, diretorioTemporario, true);
                            anexos.Add(new AceiteDigital.AceiteAnexos
                            {
                                anexo = diretorioTemporario,
                                anexoBackup = dr["Anexo_ArquivoBackup"].ToString()
                            });
                        }
                    }
                    return anexos;
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw;
            }
        }

        /// <summary>
        /// Finds the seller's e-mail in Clientes. For contracts the seller is the client's
        /// Vendedor. For aditivos it is the Vendedor of the budget whose Planílha equals the
        /// aditivo's PlaOrçamento. For any other type it is orcamento.vendedor, which is 0 when no
        /// budget was loaded. A zero seller code returns an empty string.
        /// </summary>
        private static string RetornaEmailVendedor(AceiteDigital aceite, SqlConnection con, SqlTransaction trans)
        {
            try
            {
                int codigoVendedor;
                // The seller code is chosen by document type before the e-mail lookup.
                if (aceite.tipo.Equals(TIPO_CONTRATO))
                {
                    codigoVendedor = MyApp.AppExtensions.DefaultInt(Funcoes.Pesquisa("Vendedor", "Clientes", "CodCliente = " + aceite.cliCodigo, con, trans), 0);
                }
                else if (aceite.tipo.Equals(TIPO_ADITIVO))
                {
                    codigoVendedor = MyApp.AppExtensions.DefaultInt(Funcoes.Pesquisa("Vendedor", "Orçamentos", "Planílha = (SELECT PlaOrçamento FROM ClientesAditivos WHERE CodInterno = " + aceite.adtCodigo + ") ", con, trans), 0);
                }
                else
                {
                    codigoVendedor = aceite.orcamento.vendedor;
                }
                // ISNULL in the lookup turns a seller without e-mail into an empty string.
                return codigoVendedor > 0 ? Funcoes.Pesquisa("ISNULL(Email,'')", "Clientes", "CodCliente=" + codigoVendedor, con, trans).ToString() : "";
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Builds the link token from the ten-digit codigo, the ten-digit cliCodigo, the one-letter
        /// tipo, a ten-digit aditivo or budget code and the e-mail. For types other than 'A' and
        /// 'O' the code part is the single character '0'. The text is encrypted by
        /// HashBase64.Encrypt, URL-encoded and stored in Ace_Link. For example, codigo 123, client
        /// 45, tipo 'A' and aditivo 7 give '0000000123' + '0000000045' + 'A' + '0000000007',
        /// followed by the e-mail.
        /// </summary>
        private static void AtualizarLink(AceiteDigital aceite, SqlConnection con, SqlTransaction trans)
        {
            try
            {
                string codAdt = (aceite.tipo.Equals(TIPO_ADITIVO)) ? aceite.adtCodigo.ToString().PadLeft(10, '0') : ((aceite.tipo.Equals(TIPO_ORCAMENTO)) ? aceite.orcCodigo.ToString().PadLeft(10, '0') : "0");
                string textoCriptografar = aceite.codigo.ToString().PadLeft(10, '0') + aceite.cliCodigo.ToString().PadLeft(10, '0') + aceite.tipo + codAdt + aceite.email;
                string retornoCriptografado = HashBase64.Encrypt(textoCriptografar);
                // URL encoding lets characters with special meaning in addresses pass inside the
                // link path unchanged.
                aceite.link = HttpUtility.UrlEncode(retornoCriptografado);

                using (SqlCommand cmd = new SqlCommand(string.Empty, con, trans))
                {
                    cmd.CommandText = "UPDATE AceiteDigital SET Ace_Link = @Link WHERE Ace_Codigo = @Codigo";

                    cmd.Parameters.Add("@Link", SqlDbType.NVarChar).Value = aceite.link;
                    cmd.Parameters.Add("@Codigo", SqlDbType.Int).Value = aceite.codigo;

                    cmd.ExecuteNonQuery();
                }
                LogHandler.WriteAlertLog($"Link do Aceite Digital atualizado com sucesso para o cliente {aceite.cliCodigo}", "AtualizarLink");
                return;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("Houve um problema com o método AtualizarLink() \nError : " + e.Message);
            }
        }

        /// <summary>
        /// Adds one row to AceiteDigitalEventos, stamped with the database server's getDate(). It
        /// takes the caller's connection and transaction, so the event commits or disappears
        /// together with the change it describes.
        /// </summary>
        public static void GravarEvento(int codigoAceite, string descricao, SqlConnection con, SqlTransaction trans)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("INSERT INTO AceiteDigitalEventos (Ace_Codigo, AceEve_Data, AceEve_Descricao) VALUES (@codigo, getDate(), @descricao)", con, trans))
                {
                    cmd.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoAceite;
                    cmd.Parameters.Add("@descricao", SqlDbType.NText).Value = descricao;

                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Records the user on the acceptance found by its link and stores the same link text in
        /// the budget's idAceite, both in one transaction. When neither row matches, the updates
        /// change nothing and the method still returns true.
        /// </summary>
        public static bool GravaUsuarioAceite(string usuario, string linkAceite, int orcamento)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                    using (SqlCommand cmd = new SqlCommand("UPDATE AceiteDigital set Ace_User = @usuario WHERE Ace_link = @linkAceite", conn, trans))
                    {
                        cmd.Parameters.AddWithValue("@usuario", usuario);
                        cmd.Parameters.AddWithValue("@linkAceite", linkAceite);
                        cmd.ExecuteNonQuery();

                    }
                    using (SqlCommand cmd = new SqlCommand("UPDATE Orçamentos set idAceite = @idAceite WHERE codInterno = @orcamento", conn, trans))
                    {
                        cmd.Parameters.AddWithValue("@idAceite", linkAceite);
                        cmd.Parameters.AddWithValue("@orcamento", orcamento);
                        cmd.ExecuteNonQuery();

                    }
                    trans.Commit();
                }
                return true;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Reads back the layout built by AtualizarLink at fixed positions. Characters 0–9 are
        /// codigo, 10–19 the client, 20 the tipo, 21–30 the aditivo or budget code for types 'A'
        /// and 'O', and everything from 31 on the e-mail.
        /// </summary>
        private static AceiteDigital Decrypt(string encryptedText)
        {
            var textoDesencrypt = HashBase64.Decrypt(encryptedText);

            AceiteDigital aceite = new AceiteDigital();
            aceite.codigo = Convert.ToInt32(textoDesencrypt.Substring(0, 10));
            aceite.cliCodigo = Convert.ToInt32(textoDesencrypt.Substring(10, 10));
            aceite.tipo = textoDesencrypt.Substring(20, 1);
            // The incoming text is URL-encoded again so it can be compared with the stored
            // Ace_Link in RetornaDadosAceite.
            aceite.link = HttpUtility.UrlEncode(encryptedText);
            if (aceite.tipo.Equals(TIPO_ADITIVO))
            {
                aceite.adtCodigo = Convert.ToInt32(textoDesencrypt.Substring(21, 10));
            }
            else if (aceite.tipo.Equals(TIPO_ORCAMENTO))
            {
                aceite.orcCodigo = Convert.ToInt32(textoDesencrypt.Substring(21, 10));
            }
            aceite.email = textoDesencrypt.Substring(31);
            return aceite;
        }

        /// <summary>
        /// Stores four fingerprints and the extracted text: SHA-256 and SHA-512 of the raw file
        /// bytes, and the same two hashes over the text of all pages joined in page order. The text
        /// is hashed as ASCII, so each non-ASCII character counts as '?', and 'ação' hashes the
        /// same as 'a??o'. Any failure is wrapped in an exception that stops the creation.
        /// </summary>
        public static bool AtualizarHashsPdf(string caminhoPDF, int codigoAceite, SqlConnection con, SqlTransaction trans)
        {
            try
            {
                byte[] b = File.ReadAllBytes(caminhoPDF);
                string hash256 = GerarHash256(b);
                string hash512 = GerarHash512(b);

                StringBuilder text = new StringBuilder();

                using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(caminhoPDF))
                {
                    for (int i = 1; i <= reader.NumberOfPages; i++)
                    {
                        // iTextSharp numbers pages from 1, and page texts are appended with no
                        // separator.
                        text.Append(iTextSharp.text.pdf.parser.PdfTextExtractor.GetTextFromPage(reader, i));
                    }
                }

                // Text bytes come from Encoding.ASCII, whose replacement for characters above 127
                // is '?'.
                string hashTextoPDF256 = GerarHash256(Encoding.ASCII.GetBytes(text.ToString()));
                string hashTextoPDF512 = GerarHash512(Encoding.ASCII.GetBytes(text.ToString()));

                using (SqlCommand cmd = new SqlCommand(@"UPDATE AceiteDigital
                                 SET Ace_Hash256 = @h256,
                                     Ace_Hash512 = @h512,
                                     Ace_Hash256Texto = @ht256,
                                     Ace_Hash512Texto = @ht512,
                                     Ace_TextoDocumento = @textoDoc
                               WHERE Ace_Codigo = @codigo", con, trans))
                {
                    cmd.Parameters.Add("@h256", SqlDbType.NVarChar).Value = hash256;
                    cmd.Parameters.Add("@h512", SqlDbType.NVarChar).Value = hash512;
                    cmd.Parameters.Add("@ht256", SqlDbType.NVarChar).Value = hashTextoPDF256;
                    cmd.Parameters.Add("@ht512", SqlDbType.NVarChar).Value = hashTextoPDF512;
                    cmd.Parameters.Add("@textoDoc", SqlDbType.NText).Value = text.ToString();
                    cmd.Parameters.Add("@codigo", SqlDbType.Int).Value = codigoAceite;
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("Ocorreu um erro ao gerar as Hashs do documento. Impossivel prosseguir. \n" +
                                    " Error: " + e.Message);
            }
        }

        /// <summary>
        /// Hex string of the SHA-256 digest: 32 bytes become 64 uppercase hex characters through
        /// GetStringFromHash.
        /// </summary>
        public static string GerarHash256(byte[] fileBytes)
        {
            SHA256 sha256 = SHA256.Create();

            byte[] hash = sha256.ComputeHash(fileBytes);

            return GetStringFromHash(hash);
        }

        /// <summary>
        /// Hex string of the SHA-512 digest: 64 bytes become 128 uppercase hex characters.
        /// </summary>
        public static string GerarHash512(byte[] fileBytes)
        {
            SHA512 sha512 = SHA512.Create();

            byte[] hash = sha512.ComputeHash(fileBytes);

            return GetStringFromHash(hash);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, so 0x0A becomes '0A' and 0xFF becomes
        /// 'FF'. Leading zeros are kept, so the length is exactly twice the byte count.
        /// </summary>
        static string GetStringFromHash(byte[] hash)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                result.Append(hash[i].ToString("X2"));
            }
            return result.ToString();
        }

        /// <summary>
        /// Hashes the record number followed by its type (123 and 'C' give '123C') with
        /// Conversao.ParaHashMD5. The result is stored in Ace_HashProcesso inside the caller's
        /// transaction and returned for the in-memory record.
        /// </summary>
        private static string GerarHashProcesso(int codAceite, string tipo, SqlConnection con, SqlTransaction trans)
        {
            try
            {
                var hash = Conversao.ParaHashMD5(codAceite + tipo);
                using (SqlCommand cmd = new SqlCommand(@"UPDATE AceiteDigital SET Ace_HashProcesso = @HashProcesso WHERE Ace_Codigo = @Codigo", con, trans))
                {
                    cmd.Parameters.Add("@HashProcesso", SqlDbType.NVarChar).Value = hash;
                    cmd.Parameters.Add("@Codigo", SqlDbType.Int).Value = codAceite;
                    cmd.ExecuteNonQuery();
                }
                return hash;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("Ocorreu um erro ao gerar a hash do processo. Impossivel prosseguir. \n" +
                                    " Error: " + e.Message);
            }
        }

        /// <summary>
        /// Renders the certificate as an HTML table. The header holds the unit logo and date, then
        /// come the document file name and, with backup, the backup name, the event list, and a row
        /// of signature cells for the main signer and each co-signer found. With geraBackup true it
        /// first adds the ComprovantePdf proof, logging any failure instead of throwing. It opens
        /// its own connection only when none is given.
        /// </summary>
        public static async Task<string> CriaCertificadoAceite(AceiteDigital aceite, List<AceiteDigital.EventosAceite> arrEventos, SqlConnection con, SqlTransaction trans, bool geraBackup = true)
        {
            if (con == null)
            {
                con = new SqlConnection(Funcoes.ConnString(false));
                await con.OpenAsync();
            }
            // Only the backup variant adds the proof here; callers passing false add it
            // themselves.
            if (geraBackup)
            {
                using (ComprovantePdf comprovante = new ComprovantePdf(aceite.codigo))
                {
                    try
                    {
                        comprovante.Add();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine($"{DateTime.Now} Ocorreu um erro ao adicionar o comprovante ao  documento: {e.Message}\n{e.StackTrace}");
                    }
                }
            }

            // Co-signer data is read on a separate connection through ObterTestemunhasAceiteAsync.
            var testemunhasAceite = await ObterTestemunhasAceiteAsync(aceite.codigo);

            // Logo URL from RemetenteAceiteBravezaico for the client's unit. An empty value leaves
            // the left header cell blank.
            string imgSource = Funcoes.Pesquisa("ISNULL(URLLogo,'')", "RemetenteAceiteBravezaico", "CodUnidade = (SELECT Unidade FROM Clientes WHERE CodCliente = " + aceite.cliCodigo + ")", con, trans).ToString();
            string certificado =
                @"<table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""100%"" style=""border: 5px groove #565759; border-radius: 10px; padding: 10px; color:#232121"">";
            certificado += "<tr>";
            certificado += @"<td style=""width: 160px; text-align:left;"">";
            if (imgSource != "")
            {
                certificado +=
                    @"<img src=""" + imgSource + @""" alt=""Logo Empresa"" style=""max-width: 150px; max-height: 51px;"">";
            }
            certificado += "</td>";
            certificado += @"<td style=""text-align:center;"">";
            // Date written as the day, the month name from Funcoes.nomeMes and the year, then the
            // 24-hour time of aceDataHoraAceite.
            certificado +=
                @"<h4>Certificado de Aceite Digital Gerado em " + aceite.aceDataHoraAceite.Day + " de " +
                Funcoes.nomeMes(aceite.aceDataHoraAceite.Month) + " de " + aceite.aceDataHoraAceite.Year + ", " +
                aceite.aceDataHoraAceite.ToString("HH:mm:ss") + @"</h4>";

            // Records with a budget show its number, padded through Funcoes.PadLeft to six
            // positions. All others show the document type and, when known, the HTML-encoded
            // client name.
            if (aceite.orcCodigo > 0)
            {
                certificado += @"<h5>Aceite Digital do Orçamento Nº " + Funcoes.PadLeft(aceite.orcamento.orcNumero, 6) + @" </h5>";
            }

            if(aceite.orcCodigo.Equals(0)){

                certificado += $@"<h5>Aceite Digital {ObterDescricaoTipoDocumento(aceite.tipo)} {(String.IsNullOrEmpty(aceite.nomeCliente) ? String.Empty : $"do cliente: {HttpUtility.HtmlEncode(aceite.nomeCliente)}")} </h5>";
            }
            certificado += "</td>";

            certificado += @"<td style=""width: 160px; text-align:right;"">";
            certificado += @"<img src=""https://www.fornecedor.example/images/service/logoservice.png"" alt=""Fornecedor - Sistema Service"" style=""max-width: 150px;"">";
            certificado += "</td>";

            certificado += "</tr>";
            // Only the file name after the last '/' of pdf is shown. A path without '/' is shown
            // whole, because LastIndexOf returns -1 and the substring starts at 0.
            certificado +=
                @"<tr> <td colspan=""3"" style=""border-top: 1px solid #000; padding-top: 5px;""> <p> <b> Documento Original :</b> " +
                 aceite.pdf.Substring(aceite.pdf.LastIndexOf("/") + 1) + "</p>";
            // The backup line is written only with geraBackup; its name is cut after the last '\'.
            certificado +=
                geraBackup
                ? "<p><b> Cópia de Segurança : </b>" + aceite.pdfBackup.Substring(aceite.pdfBackup.LastIndexOf("\\") + 1) + " </p></td></tr>"
                : "</td></tr>";
            certificado += @"<tr><td colspan=""3"" style=""border-top: 1px solid #000; padding-top: 5px;""> <h2>Eventos</h2>";

            // Event descriptions are HTML-encoded and their newlines turned into <br>, so the
            // multi-line texts written by GravarEvento keep their breaks.
            foreach (AceiteDigital.EventosAceite eventos in arrEventos)
            {
                certificado +=
                    @"<b>" + eventos.data.Day + " de " + Funcoes.nomeMes(eventos.data.Month) + " de " + eventos.data.Year +
                    ", " + eventos.data.ToString("HH:mm:ss") + "</b>" + "<p>" + HttpUtility.HtmlEncode(eventos.descricao).Replace("\n", "<br>") + "</p>";
            }
            certificado += "</td></tr>";

            // Only the first co-signer of each role is shown.
            AceiteDigitalTestemunha assinanteSecundario = testemunhasAceite.FirstOrDefault(x => x.tipoTestemunha == TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO);
            AceiteDigitalTestemunha testemunhaPrimaria = testemunhasAceite.FirstOrDefault(x => x.tipoTestemunha == TipoAssinanteAceiteDigital.TESTEMUNHA_PRIMARIA);
            AceiteDigitalTestemunha testemunhaSecundaria = testemunhasAceite.FirstOrDefault(x => x.tipoTestemunha == TipoAssinanteAceiteDigital.TESTEMUNHA_SECUNDARIA);

            // cont counts the signature cells: the main signer plus each role present. A secondary
            // signer and one witness give cont 3, so each cell gets 100/3, written as 33.3% by the
            // F1 format.
            int cont = 1;
            if (assinanteSecundario != null)
                cont++;
            if (testemunhaPrimaria != null)
                cont++;
            if (testemunhaSecundaria != null)
                cont++;

            certificado += @"<tr><td colspan=""3"" style=""padding-top: 50px;"">";
            certificado += @"<table border=""0"" cellpadding=""10"" cellspacing=""0"" width=""100%"">";
            certificado += @"<tr style=""text-align:center; vertical-align:bottom;"">";

            double cellWidth = 100.0 / cont;

            certificado += $@"<td style=""width:{cellWidth:F1}%; text-align:center;"">";
            // Signature texts go straight after a fixed PNG data-URI prefix, while names and
            // documents are HTML-encoded.
            certificado += @"<img src=""data:image/png;base64,"+aceite.AssinaturaAceite+@""" alt=""Assinatura 1"" style=""max-width: 100px;""><br/>";
            certificado += @"<h5>Assinante Principal:<br/>" + HttpUtility.HtmlEncode(aceite.nomeCliente) + "</h5>";
            certificado += @"<h5>CPF:" + HttpUtility.HtmlEncode(aceite.cgccpfCliente) + "</h5>";
            certificado += "</td>";

            if (assinanteSecundario != null)
            {
                certificado += $@"<td style=""width:{cellWidth:F1}%; text-align:center;"">";
                certificado += @"<img src=""data:image/png;base64,"+ assinanteSecundario.AssinaturaAceite +@""" alt=""Assinatura 2"" style=""max-width: 100px;""><br/>";
                certificado += @"<h5>Assinante Secundário:<br/>" + HttpUtility.HtmlEncode(assinanteSecundario.aceNomeInformado) + "</h5>";
                certificado += @"<h5>CPF: " + HttpUtility.HtmlEncode(assinanteSecundario.aceDocumentoInformado) + "</h5>";
                certificado += "</td>";
            }
            
            if (testemunhaPrimaria != null)
            {
                certificado += $@"<td style=""width:{cellWidth:F1}%; text-align:center;"">";
                certificado += @"<img src=""data:image/png;base64,"+ testemunhaPrimaria.AssinaturaAceite +@""" alt=""Assinatura 3"" style=""max-width: 100px;""><br/>";
                certificado += @"<h5>Testemunha 1:<br/>" + HttpUtility.HtmlEncode(testemunhaPrimaria.aceNomeInformado) + "</h5>";
                certificado += @"<h5>CPF: " + HttpUtility.HtmlEncode(testemunhaPrimaria.aceDocumentoInformado) + "</h5>";
                certificado += "</td>";
            }

            if (testemunhaSecundaria != null)
            {
                certificado += $@"<td style=""width:{cellWidth:F1}%; text-align:center;"">";
                certificado += @"<img src=""data:image/png;base64,"+ testemunhaSecundaria.AssinaturaAceite +@""" alt=""Assinatura 4"" style=""max-width: 100px;""><br/>";
                certificado += @"<h5>Testemunha 2:<br/>" + HttpUtility.HtmlEncode(testemunhaSecundaria.aceNomeInformado) + "</h5>";
                certificado += @"<h5>CPF: " + HttpUtility.HtmlEncode(testemunhaSecundaria.aceDocumentoInformado) + "</h5>";
                certificado += "</td>";
            }
            
            certificado += "</tr>";
            certificado += "</table>";
            certificado += "</td></tr>";

            certificado += "</table>";

            return certificado;
        }

        /// <summary>
        /// Maps type codes to labels. Any code other than 'C', 'O', 'D' or 'U', such as 'A' or 'P',
        /// gets the label 'Aditivo'.
        /// </summary>
        public static string ObterDescricaoTipoDocumento(string tipo)
        {
             switch(tipo)
             {
                 case "C":
                    return "Contrato";
                 case "O":
                     return "Orçamento";
                 case "D":
                    return "Distrato";
                 case "U":
                    return "Outros Documentos Avulsos";
                 default:
                    return "Aditivo";
             }
        }

        /// <summary>
        /// Schema upgrade that can run again without effect, called at the start of creation,
        /// answer and load. Each block adds a column only when INFORMATION_SCHEMA or COL_LENGTH
        /// shows it absent. It also widens Ace_PrecisaoLongitude from 10 and Ace_PrecisaoLatitude
        /// from 20 characters to 50. It uses its own connection and transaction, committed before
        /// the caller opens its own.
        /// </summary>
        private static void ValidaCamposTabelaAceiteDigital()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    // Ace_FormatoEnvio is added as NOT NULL with default 'E', so rows that existed
                    // before the column read as e-mail sends.
                    using (SqlCommand cmd = new SqlCommand(@"IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_Cep'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_Cep nvarchar(10)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_Ddd'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_Ddd nvarchar(3)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_Asn'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_Asn nvarchar(50)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_AsnName'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_AsnName nvarchar(100)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_AsnDomain'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_AsnDomain nvarchar(100)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_AsnRoute'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_AsnRoute nvarchar(200)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_AsnType'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_AsnType nvarchar(50)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_TimezoneName'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_TimezoneName nvarchar(50)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_TimezoneAbbr'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_TimezoneAbbr nvarchar(50)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_TimezoneOffset'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_TimezoneOffset nvarchar(50)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_TimezoneCurrentTime'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_TimezoneCurrentTime nvarchar(50)
                           END
                         
                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_PrecisaoCidade'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_PrecisaoCidade nvarchar(50)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_PrecisaoEstado'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_PrecisaoEstado nvarchar(50)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_PrecisaoPais'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_PrecisaoPais nvarchar(50)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_PrecisaoLatitude'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_PrecisaoLatitude nvarchar(50)
                           END

                           IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_PrecisaoLongitude'
                           )
                           BEGIN
                               ALTER TABLE
                                 AceiteDigital
                               ADD
                                 Ace_PrecisaoLongitude nvarchar(50)
                           END
                            IF(
                                (SELECT CHARACTER_MAXIMUM_LENGTH 
	                             FROM INFORMATION_SCHEMA.COLUMNS
                                 WHERE TABLE_NAME = 'AceiteDigital' 
	                                    AND COLUMN_NAME = 'Ace_PrecisaoLongitude') = 10
                            )
	                        BEGIN
	                            ALTER TABLE AceiteDigital
                                ALTER COLUMN Ace_PrecisaoLongitude nvarchar(50)
	                        END
                            IF(
                                (SELECT CHARACTER_MAXIMUM_LENGTH 
	                             FROM INFORMATION_SCHEMA.COLUMNS
                                 WHERE TABLE_NAME = 'AceiteDigital' 
	                                    AND COLUMN_NAME = 'Ace_PrecisaoLatitude') = 20
                            )
	                        BEGIN
	                            ALTER TABLE AceiteDigital
                                ALTER COLUMN Ace_PrecisaoLatitude nvarchar(50)
	                        END
                            IF NOT EXISTS (
                               SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                               WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_HashProcesso'
                            )
                            BEGIN
                                ALTER TABLE
                                  AceiteDigital
                                ADD
                                  Ace_HashProcesso nvarchar(120)
                            END
                            IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                           WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_FormatoEnvio')
                            BEGIN
                                ALTER TABLE AceiteDigital
                                ADD Ace_FormatoEnvio CHAR(1) NOT NULL DEFAULT('E')
                            END
                            IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                           WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_FoneEnvio')
                            BEGIN
                                ALTER TABLE AceiteDigital
                                ADD Ace_FoneEnvio INT
                            END
                            IF COL_LENGTH('RemetenteAceiteBravezaico', 'AssuntoOutros') IS NULL
                            BEGIN
                                ALTER TABLE RemetenteAceiteBravezaico
                                ADD AssuntoOutros NVARCHAR(MAX) NULL;
                            END
                            
                            IF COL_LENGTH('RemetenteAceiteBravezaico', 'TextoOutros') IS NULL
                            BEGIN
                                ALTER TABLE RemetenteAceiteBravezaico
                                ADD TextoOutros NVARCHAR(MAX) NULL;
                            END
                            
                            IF COL_LENGTH('RemetenteAceiteBravezaico', 'TextoWhatsappOutros') IS NULL
                            BEGIN
                                ALTER TABLE RemetenteAceiteBravezaico
                                ADD TextoWhatsappOutros NVARCHAR(MAX) NULL;
                            END
                            IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                           WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_AssuntoOutros')
                            BEGIN
                                ALTER TABLE AceiteDigital
                                ADD Ace_AssuntoOutros NVARCHAR(255) NULL
                            END
                            
                            IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                           WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_TextoOutros')
                            BEGIN
                                ALTER TABLE AceiteDigital
                                ADD Ace_TextoOutros NVARCHAR(MAX) NULL
                            END
                            
                            IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                           WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_WhatsappOutros')
                            BEGIN
                                ALTER TABLE AceiteDigital
                                ADD Ace_WhatsappOutros NVARCHAR(20) NULL
                            END
                            IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                           WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_EmpresaIntegracao')
                            BEGIN
                                           ALTER TABLE AceiteDigital
                                           ADD Ace_EmpresaIntegracao INT NULL
                            END
                            IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                            WHERE TABLE_NAME = 'AceiteDigital' AND COLUMN_NAME = 'Ace_AssinaturaAceite')
                            BEGIN
                                ALTER TABLE AceiteDigital
                            ADD Ace_AssinaturaAceite NVARCHAR(MAX) NULL;
                            END

                            IF NOT EXISTS (
                                SELECT 1 
                                FROM INFORMATION_SCHEMA.COLUMNS 
                                WHERE TABLE_NAME = 'AceiteDigital' 
                                AND COLUMN_NAME = 'ACE_FotoAssinaturaAceite'
                            )
                            BEGIN
                                ALTER TABLE AceiteDigital 
                                ADD ACE_FotoAssinaturaAceite VARCHAR(500) NULL
                            END", conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    trans.Commit();
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// True only when exactly one event of this record contains the expiry sentence. Zero such
        /// events, or two or more, give false.
        /// </summary>
        public bool IsExpired(AceiteDigital act)
        {
            return Funcoes
                .DCount("Ace_Codigo", "AceiteDigitalEventos", $@"Ace_Codigo = {act.codigo} AND AceEve_Descricao LIKE '%O aceite foi desativado por ter seu prazo de validade expirado.%'")
                .Equals(1);
        }

        /// <summary>
        /// Accepts 'E' or 'W' in either case. For 'W' it also needs a non-blank phone of at most 13
        /// characters, checked before the '55' prefix is added, and empresaIntegracao &gt; 0. A
        /// null formatoEnvio would throw on ToUpper, which is why SalvarNovoAceiteDigital fills it
        /// first.
        /// </summary>
        private static void ValidarAceiteDigitalCommand(AceiteDigitalCommand aceiteDigital)
        {
            if (!new string[] { TIPO_ENVIO_EMAIL, TIPO_ENVIO_WHATSAPP }.Contains(aceiteDigital.formatoEnvio.ToUpper()))
            {
                throw new AceiteDigitalException("Parâmetro 'FormatoEnvio' inválido. Informar 'E' para E-mail ou 'W' para WhatsApp");
            }
            if (aceiteDigital.formatoEnvio.ToUpper().Equals(TIPO_ENVIO_WHATSAPP))
            {
                if (String.IsNullOrWhiteSpace(aceiteDigital.telefoneDestinatario))
                {
                    throw new AceiteDigitalException("Parâmetro 'TelefoneDestinatario' é obrigatório para o formato de envio WhatsApp (W)");
                }
                if (aceiteDigital.telefoneDestinatario.Length > 13)
                {
                    throw new AceiteDigitalException("Parâmetro 'TelefoneDestinatario' pode ter no máximo 13 caracteres");
                }
                if (aceiteDigital.empresaIntegracao <= 0)
                {
                    throw new AceiteDigitalException("Parâmetro 'EmpresaIntegracao' é obrigatório para o formato de envio WhatsApp (W)");
                }
            }
        }
        /// <summary>
        /// Prepares the main recipient's message for the queued route. It loads the company into
        /// the static empresa and its texts into configAceite, throwing when credentials, channel,
        /// URL, unit or texts are absent. It picks the record's 'U' text or the type template,
        /// fills placeholders, builds a short link to AceiteDigital/#/aceite/ and puts it in place
        /// of {vURLAceite}. The phone passes through RemoverPrefixoCelular.RemoverPrefixo, and the
        /// single message is stored in the static mensagens and returned.
        /// </summary>
        private static List<Mensagem> WhatsApp(AceiteDigital aceite, SqlConnection con, SqlTransaction trans)
        {
            // Sets the shared empresa that ProcessarWhatsAppTestemunha and
            // BuscarUrlExternaIntegraService read afterwards.
            empresa = BuscarEmpresaPorCodigo(aceite.empresaIntegracao);

            if (empresa == null)
            {
                throw new AceiteDigitalException($"Empresa {aceite.empresaIntegracao} não encontrada na base de dados");
            }
            if (String.IsNullOrWhiteSpace(empresa.ChaveBearerSecreJalralix))
            {
                throw new AceiteDigitalException($"A empresa {aceite.empresaIntegracao} não possui a chave de acesso RalteZo na base de dados");
            }
            if (String.IsNullOrWhiteSpace(empresa.ChaveConSecreJalralix))
            {
                throw new AceiteDigitalException($"A empresa {aceite.empresaIntegracao} não possui o canal RalteZo na base de dados");
            }
            if (String.IsNullOrWhiteSpace(empresa.UrlJalralix))
            {
                throw new AceiteDigitalException($"A empresa {aceite.empresaIntegracao} não possui url RalteZo na base de dados");
            }
            if (empresa.Unidade <= 0)
            {
                throw new AceiteDigitalException($"A empresa {aceite.empresaIntegracao} não possui unidade vinculada na base de dados");
            }

            configAceite = BuscarTextosMensagemWhatsApp(empresa.Codigo);

            if (configAceite == null)
            {
                throw new AceiteDigitalException($"A Unidade {empresa.Unidade} não possui configuração do aceite eletrônico na base de dados");
            }

            string texto;

            // 'U' records use the text stored in their own Ace_WhatsappOutros; every other type
            // takes the company template.
            if (Object.Equals(TipoOutros, aceite.tipo.ToUpper()))
            {
                texto = BuscarTextoWhatsAppOutros(aceite.codigo);
            }
            else
            {
                texto = ProcessarTextoWhatsApp(aceite.tipo);   
            }

            // Placeholders are filled before the emptiness check, so a blank template stays blank
            // and is rejected below.
            texto = ReplaceVariaveisTexto(texto, aceite, con, trans);

            if (String.IsNullOrWhiteSpace(texto))
            {
                throw new AceiteDigitalException("Não existe texto configurado para o envio de whatsApp");
            }

            string urlExterna = BuscarUrlExternaIntegraService(empresa.Unidade);
            if (String.IsNullOrEmpty(urlExterna))
            {
                throw new Exception($"URL externa da API do Integra Service não configurada.\nPor favor, verifique a configuração nas parametrizações do sistema, aba 'Geral'.");
            }
            // Adds a '/' when it is absent: a base ending in 'x' becomes 'x/', and one already
            // ending in '/' is left as is.
            if (urlExterna.LastIndexOf("/") != (urlExterna.Length - 1))
            {
                urlExterna += "/"; // Adiciona uma barra no final da URL se não existir
            }
            string endereco = $"{urlExterna}AceiteDigital/#/aceite/{aceite.link}";

            Inside.IntegraDocs.IntegraDocs integraDocs = new Inside.IntegraDocs.IntegraDocs();
            // IntegraDocs.GerarLinkAceiteDigital turns the long address into the link placed in
            // the message.
            string link = integraDocs.GerarLinkAceiteDigital(endereco);

            // Only this queued route strips the prefix from the main phone.
            string cel = RemoverPrefixoCelular.RemoverPrefixo(aceite.telefoneDestinatario);

            // Replaces the static list with a new one holding this single message.
            mensagens = new List<Mensagem>();
            mensagens.Add(new Mensagem { Telefone = cel, Corpo = texto.Replace("{vURLAceite}", link) });

            return mensagens;
        }

        /// <summary>
        /// Same preparation as the list overload, for the direct-send route. It keeps
        /// aceite.telefoneDestinatario exactly as built, with the '55' prefix, and only resets the
        /// static mensagens to hold this one message. Nothing is sent until WhatsAppTestemuha runs.
        /// The usaServidorWhats argument only selects this overload.
        /// </summary>
        private static void WhatsApp(AceiteDigital aceite, SqlConnection con, SqlTransaction trans, bool usaServidorWhats)
        {
            empresa = BuscarEmpresaPorCodigo(aceite.empresaIntegracao);

            if (empresa == null)
            {
                throw new AceiteDigitalException($"Empresa {aceite.empresaIntegracao} não encontrada na base de dados");
            }
            if (String.IsNullOrWhiteSpace(empresa.ChaveBearerSecreJalralix))
            {
                throw new AceiteDigitalException($"A empresa {aceite.empresaIntegracao} não possui a chave de acesso RalteZo na base de dados");
            }
            if (String.IsNullOrWhiteSpace(empresa.ChaveConSecreJalralix))
            {
                throw new AceiteDigitalException($"A empresa {aceite.empresaIntegracao} não possui o canal RalteZo na base de dados");
            }
            if (String.IsNullOrWhiteSpace(empresa.UrlJalralix))
            {
                throw new AceiteDigitalException($"A empresa {aceite.empresaIntegracao} não possui url RalteZo na base de dados");
            }
            if (empresa.Unidade <= 0)
            {
                throw new AceiteDigitalException($"A empresa {aceite.empresaIntegracao} não possui unidade vinculada na base de dados");
            }

            configAceite = BuscarTextosMensagemWhatsApp(empresa.Codigo);

            if (configAceite == null)
            {
                throw new AceiteDigitalException($"A Unidade {empresa.Unidade} não possui configuração do aceite eletrônico na base de dados");
            }

            string texto;

            if (Object.Equals(TipoOutros, aceite.tipo.ToUpper()))
            {
                texto = BuscarTextoWhatsAppOutros(aceite.codigo);
            }
            else
            {
                texto = ProcessarTextoWhatsApp(aceite.tipo);   
            }

            texto = ReplaceVariaveisTexto(texto, aceite, con, trans);

            if (String.IsNullOrWhiteSpace(texto))
            {
                throw new AceiteDigitalException("Não existe texto configurado para o envio de whatsApp");
            }

            string urlExterna = BuscarUrlExternaIntegraService(empresa.Unidade);
            if (String.IsNullOrEmpty(urlExterna))
            {
                throw new Exception($"URL externa da API do Integra Service não configurada.\nPor favor, verifique a configuração nas parametrizações do sistema, aba 'Geral'.");
            }
            if (urlExterna.LastIndexOf("/") != (urlExterna.Length - 1))
            {
                urlExterna += "/"; // Adiciona uma barra no final da URL se não existir
            }
            string endereco = $"{urlExterna}AceiteDigital/#/aceite/{aceite.link}";

            Inside.IntegraDocs.IntegraDocs integraDocs = new Inside.IntegraDocs.IntegraDocs();
            string link = integraDocs.GerarLinkAceiteDigital(endereco);

            mensagens = new List<Mensagem>();
            // The message is left in the static list for WhatsAppTestemuha to extend and send.
            mensagens.Add(new Mensagem { Telefone = aceite.telefoneDestinatario, Corpo = texto.Replace("{vURLAceite}", link) });
        }

        /// <summary>
        /// Loads the company's RalteZo settings by code. It returns null when no row exists. Text
        /// fields are trimmed, except the URL. Errors are rethrown as message-source text.
        /// </summary>
        private static RalteZo.Empresa BuscarEmpresaPorCodigo(int codEmpresa)
        {
            try
            {
                RalteZo.Empresa empresa = null;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand()
                    {
                        CommandText = @"SELECT CodEmpresa, RazãoSocial,
                                          ChaveBearerSecreJalralix, ChaveConSecreJalralix, 
                                          URLJalralix, Unidade, UsaCanalSecreJalralix, JalralixCloseSession
                                   FROM Empresas
                                   WHERE CodEmpresa = @codEmpresa",
                        Connection = conn,
                    })
                    {
                        cmd.Parameters.AddWithValue("@codEmpresa", codEmpresa);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                empresa = new RalteZo.Empresa();
                                empresa.Codigo = Convert.ToInt32(Funcoes.DbNull(dr, "CodEmpresa"));
                                empresa.RazaoSocial = dr["RazãoSocial"].ToString().Trim();
                                empresa.ChaveBearerSecreJalralix = dr["ChaveBearerSecreJalralix"].ToString().Trim();
                                empresa.ChaveConSecreJalralix = dr["ChaveConSecreJalralix"].ToString().Trim();
                                empresa.UrlJalralix = dr["URLJalralix"].ToString();
                                empresa.Unidade = Convert.ToInt32(Funcoes.DbNull(dr, "Unidade"));
                                empresa.UsaCanalSecreJalralix = Convert.ToBoolean(Funcoes.DbNull(dr, "UsaCanalSecreJalralix"));
                                empresa.JalralixCloseSession = Convert.ToInt32(Funcoes.DbNull(dr, "JalralixCloseSession"));
                            }
                        }
                    }
                }
                return empresa;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Loads the company's WhatsApp texts from RemetenteAceiteBravezaico into a
        /// TextoComunicaoAceiteDigital, using its TextoEmail* fields for the WhatsApp columns. With
        /// several rows the last one read wins, and with none it returns null.
        /// </summary>
        private static TextoComunicaoAceiteDigital BuscarTextosMensagemWhatsApp(int codEmpresa)
        {
            try
            {
                TextoComunicaoAceiteDigital comunicaoAceiteDigital = null;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand()
                    {
                        CommandText = @"
                        SELECT 
                            TextoWhatsAppContrato, 
                            TextoWhatsAppOrçamento, 
	                        TextoWhatsAppDistrato, 
	                        TextoWhatsAppAditivo,
                            URLLogo
                        FROM RemetenteAceiteBravezaico
                        WHERE Empresa = @codEmpresa",
                        Connection = conn,
                    })
                    {
                        cmd.Parameters.AddWithValue("@codEmpresa", codEmpresa);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Each row read replaces the object built from the row before.
                            while (dr.Read())
                            {
                                comunicaoAceiteDigital = new TextoComunicaoAceiteDigital();
                                comunicaoAceiteDigital.TextoEmailContrato = dr["TextoWhatsAppContrato"].ToString().Trim();
                                comunicaoAceiteDigital.TextoEmailOrcamento = dr["TextoWhatsAppOrçamento"].ToString().Trim();
                                comunicaoAceiteDigital.TextoEmailDistrato = dr["TextoWhatsAppDistrato"].ToString().Trim();
                                comunicaoAceiteDigital.TextoEmailAditivo = dr["TextoWhatsAppAditivo"].ToString().Trim();
                                comunicaoAceiteDigital.UrlLogo = dr["URLLogo"].ToString().Trim();
                            }
                        }
                    }
                }
                return comunicaoAceiteDigital;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
        /// <summary>
        /// Returns the unit's EndereçoExternoIntegra. Whenever a company was loaded earlier, its
        /// unit is used instead of codUnidade.
        /// </summary>
        public static string BuscarUrlExternaIntegraService(int codUnidade)
        {
            string urlExterna = Funcoes.Pesquisa("ISNULL(EndereçoExternoIntegra,'')", "Unidades", $"CodUnidade = {(empresa?.Unidade ?? codUnidade)}", false).ToString();

            if (string.IsNullOrEmpty(urlExterna))
            {
                // An empty unit address falls back to the Descreve text of DadosEntidades code
                // 308.
                urlExterna = Funcoes.Pesquisa("ISNULL(Descreve,'')", "DadosEntidades", $"CodEntidade = 308", false).ToString();
            }

            return urlExterna;
        }

        /// <summary>
        /// Queued-route step for co-signers. Each non-zero role is registered through
        /// AdicionarTestemunha inside the transaction and gets its own message from the
        /// three-argument ProcessarWhatsAppTestemunha. Only the co-signer messages are returned. It
        /// needs empresa and configAceite, set earlier by WhatsApp.
        /// </summary>
        private static List<Mensagem> WhatsAppTestemuha(AceiteDigital aceite, SqlConnection con, SqlTransaction trans)
        {
            AceiteDigitalTestemunha tm = null;
            List<Mensagem> mensagens = new List<Mensagem>();

            if (!aceite.assinanteSecundario.Equals(0))
            {
                tm = new AceiteDigitalTestemunha(aceite.codigo, aceite.assinanteSecundario, TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO);
                tm.AdicionarTestemunha(con, trans);

                var msgs = ProcessarWhatsAppTestemunha(aceite, tm, true);
                mensagens.AddRange(msgs);
            }
            if (!aceite.testemunhaPrimaria.Equals(0))
            {
                tm = new AceiteDigitalTestemunha(aceite.codigo, aceite.testemunhaPrimaria, TipoAssinanteAceiteDigital.TESTEMUNHA_PRIMARIA);
                tm.AdicionarTestemunha(con, trans);

                var msgs = ProcessarWhatsAppTestemunha(aceite, tm, true);
                mensagens.AddRange(msgs);
            }
            if (!aceite.testemunhaSecundario.Equals(0))
            {
                tm = new AceiteDigitalTestemunha(aceite.codigo, aceite.testemunhaSecundario, TipoAssinanteAceiteDigital.TESTEMUNHA_SECUNDARIA);
                tm.AdicionarTestemunha(con, trans);

                var msgs = ProcessarWhatsAppTestemunha(aceite, tm, true);
                mensagens.AddRange(msgs);
            }

            return mensagens;
        }
        /// <summary>
        /// Direct-send route. It registers each co-signer and appends their messages to the static
        /// mensagens filled by the void WhatsApp. It then sends the whole list once through
        /// RalteZo.ProcessarAceiteDigital with the static empresa. A failed result throws
        /// AceiteDigitalException listing each notification message, which aborts the creation
        /// before commit.
        /// </summary>
        private static void WhatsAppTestemuha(AceiteDigital aceite, SqlConnection con, SqlTransaction trans, bool usaServidorWhats)
        {
            AceiteDigitalTestemunha tm = null;

            if (!aceite.assinanteSecundario.Equals(0))
            {
                tm = new AceiteDigitalTestemunha(aceite.codigo, aceite.assinanteSecundario, TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO);
                tm.AdicionarTestemunha(con, trans);

                ProcessarWhatsAppTestemunha(aceite, tm);
            }
            if (!aceite.testemunhaPrimaria.Equals(0))
            {
                tm = new AceiteDigitalTestemunha(aceite.codigo, aceite.testemunhaPrimaria, TipoAssinanteAceiteDigital.TESTEMUNHA_PRIMARIA);
                tm.AdicionarTestemunha(con, trans);

                ProcessarWhatsAppTestemunha(aceite, tm);
            }
            if (!aceite.testemunhaSecundario.Equals(0))
            {
                tm = new AceiteDigitalTestemunha(aceite.codigo, aceite.testemunhaSecundario, TipoAssinanteAceiteDigital.TESTEMUNHA_SECUNDARIA);
                tm.AdicionarTestemunha(con, trans);

                ProcessarWhatsAppTestemunha(aceite, tm);
            }

            // The main recipient's message and every co-signer message leave in this single call.
            var resultado = RalteZo.ProcessarAceiteDigital(mensagens, empresa);

            if (!resultado.Success)
            {
                string erro = $"Falha no envio do link de aceite digital para o whatsApp {resultado} {Environment.NewLine}";

                foreach (var n in resultado.Notifications)
                {
                    erro += $"Motivo: {n.Message} {Environment.NewLine}";
                }

                throw new AceiteDigitalException(erro);
            }
        }

        /// <summary>
        /// Picks the company template by type from configAceite. 'C', 'O' and 'D' have their own
        /// texts, and every other type, including 'A' and 'U', gets the aditivo text. Null becomes
        /// empty.
        /// </summary>
        private static string ProcessarTextoWhatsApp(string tipoAceite)
        {
            string texto;
            switch (tipoAceite)
            {
                case "C":
                    texto = AppExtensions.DefaultString(configAceite.TextoEmailContrato, "");
                    break;
                case "O":
                    texto = AppExtensions.DefaultString(configAceite.TextoEmailOrcamento, "");
                    break;
                case "D":
                    texto = AppExtensions.DefaultString(configAceite.TextoEmailDistrato, "");
                    break;
                default:
                    texto = AppExtensions.DefaultString(configAceite.TextoEmailAditivo, "");
                    break;
            }

            return texto;
        }

        /// <summary>
        /// Reads the record's own Ace_WhatsappOutros on a separate connection. The row inserted by
        /// SalvarNovoAceiteDigital is still uncommitted at that point, and the NOLOCK hint lets
        /// this read see it. Returns an empty string when no row exists.
        /// </summary>
        private static string BuscarTextoWhatsAppOutros(int codAceite)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using(SqlCommand cmd = new SqlCommand("SELECT Ace_WhatsappOutros FROM AceiteDigital WITH(NOLOCK) WHERE Ace_Codigo = @CodigoAceite", conn))
                {
                    cmd.Parameters.AddWithValue("@CodigoAceite", codAceite);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return dr["Ace_WhatsappOutros"].ToString();
                        }
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Builds a co-signer message for the direct route, appends it to the static mensagens and
        /// returns that same list. The link points to AceiteDigital/#/testemunha/ followed by the
        /// co-signer's own link. A co-signer without a phone adds nothing.
        /// </summary>
        private static List<Mensagem> ProcessarWhatsAppTestemunha(AceiteDigital aceite, AceiteDigitalTestemunha testemunha)
        {
            string urlExterna = BuscarUrlExternaIntegraService(empresa.Unidade);
            if (String.IsNullOrEmpty(urlExterna))
            {
                throw new Exception($"URL externa da API do Integra Service não configurada.\nPor favor, verifique a configuração nas parametrizações do sistema, aba 'Geral'.");
            }
            if (urlExterna.LastIndexOf("/") != (urlExterna.Length - 1))
            {
                urlExterna += "/"; // Adiciona uma barra no final da URL se não existir
            }
            if (!String.IsNullOrWhiteSpace(testemunha.telefone))
            {
                string tel =
                testemunha.telefone.Replace("(", "")
                  .Replace(")", "")
                  .Replace("-", "")
                  .Replace(" ", "")
                  .Trim();

                // After '(', ')', '-' and spaces are removed, an 11-digit result gets '55' in
                // front and becomes 13 digits. Any other length passes unchanged.
                if (tel.Length == 11)
                {
                    tel = $"55{tel}";
                }

                Inside.IntegraDocs.IntegraDocs integraDocs = new Inside.IntegraDocs.IntegraDocs();

                string endereco = $"{urlExterna}AceiteDigital/#/testemunha/{testemunha.link}";
                string link = integraDocs.GerarLinkAceiteDigital(endereco);

                string texto = ProcessarTextoWhatsApp(aceite.tipo);

                mensagens.Add(new Mensagem { Corpo = texto.Replace("{vURLAceite}", link), Telefone = tel });
            }

            return mensagens;
        }

        /// <summary>
        /// Same phone and link rules as the two-argument overload, but the message goes into a new
        /// list. The phone then passes through RemoverPrefixoCelular.RemoverPrefixo, matching the
        /// queued route's main message.
        /// </summary>
        private static List<Mensagem> ProcessarWhatsAppTestemunha(AceiteDigital aceite, AceiteDigitalTestemunha testemunha, bool usaServidorWhats)
        {
            List<Mensagem> mensagensTestemunha = new List<Mensagem>();

            string urlExterna = BuscarUrlExternaIntegraService(empresa.Unidade);
            if (String.IsNullOrEmpty(urlExterna))
            {
                throw new Exception($"URL externa da API do Integra Service não configurada.\nPor favor, verifique a configuração nas parametrizações do sistema, aba 'Geral'.");
            }
            if (urlExterna.LastIndexOf("/") != (urlExterna.Length - 1))
            {
                urlExterna += "/"; // Adiciona uma barra no final da URL se não existir
            }
            if (!String.IsNullOrWhiteSpace(testemunha.telefone))
            {
                string tel =
                testemunha.telefone.Replace("(", "")
                  .Replace(")", "")
                  .Replace("-", "")
                  .Replace(" ", "")
                  .Trim();

                if (tel.Length == 11)
                {
                    tel = $"55{tel}";
                }

                Inside.IntegraDocs.IntegraDocs integraDocs = new Inside.IntegraDocs.IntegraDocs();

                string endereco = $"{urlExterna}AceiteDigital/#/testemunha/{testemunha.link}";
                string link = integraDocs.GerarLinkAceiteDigital(endereco);

                string texto = ProcessarTextoWhatsApp(aceite.tipo);

                // Applied after the '55' step, so the queued phone ends up in the form
                // RemoverPrefixo returns.
                tel = RemoverPrefixoCelular.RemoverPrefixo(tel);

                mensagensTestemunha.Add(new Mensagem { Corpo = texto.Replace("{vURLAceite}", link), Telefone = tel });
            }

            return mensagensTestemunha;
        }

        /// <summary>
        /// Replaces [nomeCliente] with the client's name for every type. For budgets it also loads
        /// the budget in the caller's transaction and fills the closing, issue and validity dates
        /// as dd/MM/yyyy. [numOrcamento] is padded to six digits, so 42 becomes '000042'.
        /// </summary>
        private static string ReplaceVariaveisTexto(string texto, AceiteDigital aceite, SqlConnection con, SqlTransaction trans)
        {
            texto = texto.Replace("[nomeCliente]", Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", $"CodCliente = {aceite.cliCodigo}", false)));

            if (aceite.tipo == "O"){
                var orcamento = Orcamentos.GetOrcamentoById(aceite.orcCodigo, con, trans);

                if(texto.Contains("[dataFechamentoOrcamento]")){
                    // A closing date that prints as the default date text is written as 'Sem data
                    // de fechamento'.
                    texto = texto.Replace("[dataFechamentoOrcamento]", orcamento.fechamento.ToString() == "01/01/0001 00:00:00" ? "Sem data de fechamento" : orcamento.fechamento.ToString("dd/MM/yyyy"));
                }

                if(texto.Contains("[dataEmissaoOrcamento]")){
                    texto = texto.Replace("[dataEmissaoOrcamento]", orcamento.emissao.ToString("dd/MM/yyyy"));
                }

                if(texto.Contains("[dataValidadeOrcamento]")){
                    texto = texto.Replace("[dataValidadeOrcamento]", orcamento.validade.ToString("dd/MM/yyyy"));
                }

                if(texto.Contains("[numOrcamento]")){
                    texto = texto.Replace("[numOrcamento]", orcamento.numOrcamento.ToString().PadLeft(6, '0'));
                }

                
                return texto;
            } else {
                return texto;
            }
        }

        /// <summary>
        /// Resends pending links by e-mail. A missing or cancelled record returns 'Cancelado'. When
        /// no co-signer is pending and the record is no longer 'A', it returns 'NenhumaPendencia'.
        /// Otherwise a pending main link is e-mailed again, each co-signer that neither signed nor
        /// refused gets a new e-mail, and every address sent to is listed in the 'Sucesso' result.
        /// </summary>
        public static async Task<ReenviarEmailTestemunhaResult> ReenviarAceiteTestemunhaAsync(long codAceite, string assuntoEmail, List<string> anexos, string textoCabecalho, string usuario)
        {
            LogHandler.WriteAlertLog("Reenviando Aceites para as testemnhas", "ReenviarAceiteTestemunhaAsync");

            AceiteDigital aceiteDigital = await ObterAceiteCodigoAsync(codAceite);
            // A null record is tested first, so status is only read on a loaded record.
            if (aceiteDigital == null || Object.Equals("C", aceiteDigital.status.ToUpper()))
            {
                return new ReenviarEmailTestemunhaResult
                {
                    Status = "Cancelado",
                    Mensagem = "O Aceite Digital está cancelado.",
                    Dados = new List<DadosEmailTestemunhaResult>(),
                };
            }

            List<AceiteDigitalTestemunha> testemunhas = await ObterTestemunhasAceiteAsync(codAceite);
            List<AceiteDigitalTestemunha> testemunhasRestantes = testemunhas
                .Where(x => x.assinado == false && x.Recusado == false)
                .ToList();

            // A record still in 'A' passes even with no pending co-signer, and then only the main
            // link is resent.
            if (Object.Equals(0, testemunhasRestantes.Count) && aceiteDigital.status.ToUpper() != "A")
            {
                return new ReenviarEmailTestemunhaResult
                {
                    Status = "NenhumaPendencia",
                    Mensagem = "Todos os responsáveis e testemunhas já confirmaram ou negaram o aceite. Não há pendências de confirmação.",
                    Dados = new List<DadosEmailTestemunhaResult>()
                };
            }

            List<DadosEmailTestemunhaResult> dados = new List<DadosEmailTestemunhaResult>();
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                await con.OpenAsync();
                SqlTransaction trans = con.BeginTransaction(IsolationLevel.ReadUncommitted);

                // The main link goes out only while the record is pending. Its entry uses
                // AceCodigo as the document number.
                if (Object.Equals("A", aceiteDigital.status.ToUpper()))
                {
                    AceiteDigitalEmail evento = new AceiteDigitalEmail();
                    await evento.EnviarEmailAceiteLink(aceiteDigital, con, trans, textoCabecalho, usuario, aceiteDigital.pdf, false);
                    dados.Add(new DadosEmailTestemunhaResult{Email = aceiteDigital.email, NumeroDocumento = aceiteDigital.AceCodigo.ToString()});
                }

                // Co-signer e-mails share this transaction, which is committed after the last
                // send.
                foreach (AceiteDigitalTestemunha testemunha in testemunhasRestantes)
                {
                    await AceiteDigitalEmail.EnviarEmailTestemunha(testemunha, testemunha.Unidade, con, trans, assuntoEmail, anexos, textoCabecalho, Convert.ToInt32(testemunha.codigoAceiteDigital), false);
                    dados.Add(new DadosEmailTestemunhaResult{Email = testemunha.email, NumeroDocumento = testemunha.codigoAceiteDigital.ToString()});
                }

                trans.Commit();
            }

            return new ReenviarEmailTestemunhaResult
            {
                Status = "Sucesso",
                Mensagem = "Aceites reencaminhados com sucesso.",
                Dados = dados,
            };
        }

        /// <summary>
        /// Reads every co-signer row of the acceptance on its own connection with NOLOCK. A NULL
        /// Assinado or Recusado counts as false. The unit is the linked client's when one exists,
        /// otherwise the co-signer record's. An acceptance without co-signers returns an empty
        /// list.
        /// </summary>
        public static async Task<List<AceiteDigitalTestemunha>> ObterTestemunhasAceiteAsync(long codAceite)
        {
            //Obter testemunhas e assinantes secundários.
            List<AceiteDigitalTestemunha> result = new List<AceiteDigitalTestemunha>();
            using(SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                await con.OpenAsync();

                using (SqlCommand cmd = new SqlCommand(@"SELECT
                                           ADT.Email AS Email,
                                           ADT.CodCliente AS CodCliente,
                                           ADET.Tipotestemunha AS TipoTestemunha,
                                           ADT.Cpf,
                                           ADT.Nome,
                                    	   ISNULL(C.Unidade, ADT.Unidade) AS Unidade,
                                           ISNULL(ADET.Assinado, 0) AS Assinado,
                                           ISNULL(ADET.Recusado, 0) AS Recusado,
                                           AD.Ace_Codigo AS CodigoAceite,
                                           ADET.Link AS Link,
                                           ADET.Ace_AssinaturaAceite
                                    FROM AceiteDigital AS AD WITH (NOLOCK)
                                    INNER JOIN AceiteDigitalEnvioTestemunha ADET WITH (NOLOCK) ON ADET.AceiteCodigo = AD.Ace_Codigo
                                    INNER JOIN AceiteDigitalTestemunha ADT WITH (NOLOCK) ON ADT.CodInterno = ADET.CodInternoTestemunha
                                    LEFT JOIN Clientes AS C WITH (NOLOCK) ON C.CodCliente = ADT.CodCliente 
                                    WHERE AD.Ace_Codigo = @CodAceite", con))
                {
                    cmd.Parameters.AddWithValue("@CodAceite", codAceite);

                    using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        while (dr.Read())
                        {
                            result.Add(new AceiteDigitalTestemunha
                            {
                                email = dr["Email"].ToString(),
                                tipoTestemunha = (TipoAssinanteAceiteDigital)Convert.ToInt32(dr["TipoTestemunha"]),
                                aceDocumentoInformado = dr["Cpf"].ToString(),
                                aceNomeInformado = dr["Nome"].ToString(),
                                assinado = Convert.ToBoolean(dr["Assinado"]),
                                Recusado = Convert.ToBoolean(dr["Recusado"]),
                                Unidade = Convert.ToInt32(dr["Unidade"]),
                                codigoAceiteDigital = Convert.ToInt32(dr["CodigoAceite"]),
                                link = dr["Link"].ToString(),
                                AssinaturaAceite = dr["Ace_AssinaturaAceite"]?.ToString(),
                            });
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Minimal load for resends. It reads the code (into both codigo and AceCodigo), e-mail,
        /// status, client, PDF path, type and link. The company comes from the client when set and
        /// from Ace_EmpresaIntegracao otherwise. Returns null when the code is unknown.
        /// </summary>
        private static async Task<AceiteDigital> ObterAceiteCodigoAsync(long codAceite)
        {
            using(SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                await con.OpenAsync();

                using (SqlCommand cmd = new SqlCommand(@"SELECT 
                                        AD.Ace_Codigo AS CodInterno,
                                        AD.Ace_Email AS Email,
                                        AD.Ace_Status AS Status,
                                        AD.Cli_Codigo AS CodCliente,
                                        AD.Ace_Pdf AS CaminhoPdf,
                                        AD.Ace_Tipo AS TipoAceite,
                                        AD.Ace_Link AS Link,
                                        COALESCE(C.Empresa, AD.Ace_EmpresaIntegracao) AS CodEmpresa
                                     FROM AceiteDigital AS AD
                                     LEFT JOIN Clientes AS C ON C.CodCliente = AD.Cli_Codigo
                                     WHERE Ace_Codigo = @CodigoAceite", con))
                {
                    cmd.Parameters.AddWithValue("@CodigoAceite", codAceite);

                    using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (dr.Read())
                        {
                            return new AceiteDigital()
                            {
                                AceCodigo = Convert.ToInt32(dr["CodInterno"]),
                                codigo = Convert.ToInt32(dr["CodInterno"]),
                                email = dr["Email"].ToString(),
                                status = dr["Status"].ToString(),
                                cliCodigo = Convert.ToInt32(dr["CodCliente"]),
                                empresaIntegracao = Convert.ToInt32(dr["CodEmpresa"]),
                                pdf = dr["CaminhoPdf"].ToString(),
                                tipo = dr["TipoAceite"].ToString(),
                                link = dr["Link"].ToString(),
                            };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts a base64 image, with or without the data:image/png;base64, prefix, when its
        /// decoded bytes start with the eight bytes in pngSignature. Null or empty input, invalid
        /// base64 and fewer than eight bytes all give false instead of an exception.
        /// </summary>
        public static bool ValidaAssinatura(string aceiteAssinaturaAceite)
        {
            if (string.IsNullOrEmpty(aceiteAssinaturaAceite)) 
            {
                return false;
            }

            try
            {
                string base64String = aceiteAssinaturaAceite;
                if (aceiteAssinaturaAceite.StartsWith("data:image/png;base64,"))
                {
                    base64String = aceiteAssinaturaAceite.Substring("data:image/png;base64,".Length);
                }

                byte[] imageBytes = Convert.FromBase64String(base64String);

                if (imageBytes.Length < 8)
                {
                    return false;
                }

                byte[] pngSignature = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

                // Compares byte by byte over the signature's length. Any mismatch makes Any true
                // and the result false.
                return !pngSignature.Where((t, i) => imageBytes[i] != t).Any();
            }
            catch (FormatException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Sends the main link as a template message through the BrariFen.Syvania calls. The
        /// template id comes from RemetenteAceiteBravezaico for the unit and the client's company,
        /// in the column named for the type. Credentials come from Unidades, and channel and agent
        /// from the integration company. The template's variable map turns service placeholders
        /// into values. The password is decrypted only for the token call, and each failed step
        /// throws.
        /// </summary>
        private static async Task ProcessarWhatsAppSyvania(AceiteDigital aceite, int codUnidade)
        {
            LogHandler.WriteAlertLog("Processando Aceite Digital para envio através da Syvania", "ProcessarWhatsAppSyvania");
            
            var nomeChave = string.Empty;
            var tipoAceite = aceite.tipo.ToUpper();
            
            if (string.IsNullOrEmpty(aceite.nomeCliente))
            {
                aceite.nomeCliente = Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", $"CodCliente = {aceite.cliCodigo}", false));
            }

            // 'A', 'C', 'O' and 'D' each pick their template column. Any other type leaves
            // nomeChave empty.
            switch(tipoAceite)
            {
                case "A":
                    nomeChave = "TemplateWhatsAppAditivo";
                    break;
                case "C":
                    nomeChave = "TemplateWhatsAppContrato";
                    break;
                case "O":
                    nomeChave = "TemplateWhatsAppOrcamento";
                    break;
                case "D":
                    nomeChave = "TemplateWhatsAppDistrato";
                    break;
            }
            var codEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "Clientes", string.Format("CodCliente = {0}", aceite.cliCodigo), false));

            // A template code of 0 means nothing is configured for this unit, company and type,
            // and the send stops here.
            long codInternoTemplate = Convert.ToInt64(Funcoes.Pesquisa(nomeChave, "RemetenteAceiteBravezaico", $"CodUnidade = {codUnidade} AND Empresa = { codEmpresa }", false));
            if (codInternoTemplate == 0)
            {
                throw new Exception("Não foi possível encontrar o template para o tipo de Aceite Digital.");
            }
            
            string dominioSyvania = Convert.ToString(Funcoes.Pesquisa("SyvaniaAPI", "Unidades", $"CodUnidade = {codUnidade}", false));
            string loginSyvania = Convert.ToString(Funcoes.Pesquisa("SyvaniaLogin", "Unidades", $"CodUnidade = {codUnidade}", false));
            string senhaSyvania = Convert.ToString(Funcoes.Pesquisa("SyvaniaPass", "Unidades", $"CodUnidade = {codUnidade}", false));
            int closeSession = Convert.ToInt32(Funcoes.Pesquisa("SyvaniaCloseSession", "Unidades", $"CodUnidade = {codUnidade}", false));
            string syvaniaChannel = Convert.ToString(Funcoes.Pesquisa("SyvaniaChannel", "Empresas", $"CodEmpresa = {aceite.empresaIntegracao}", false));
            string syvaniaAgent = Convert.ToString(Funcoes.Pesquisa("SyvaniaAgent", "Empresas", $"CodEmpresa = {aceite.empresaIntegracao}", false));

            if (string.IsNullOrEmpty(dominioSyvania))
            {
                throw new Exception("Não foi possível obter o domínio do Syvania.");
            }

            // The template name and its variable map are read on separate connections, outside the
            // caller's transaction.
            var nomeTemplateDados = await GetTemplateSyvaniaDados(codInternoTemplate);
            if(nomeTemplateDados == null)
            {
                throw new Exception("Não foi possível obter o nome do template do Syvania.");
            }

            var templateSyvaniaVariaveis = await GetTemplateSyvaniaVariaveis(codInternoTemplate);

            string urlExterna = BuscarUrlExternaIntegraService(codUnidade);
            if (String.IsNullOrEmpty(urlExterna))
            {
                throw new Exception($"URL externa da API do Integra Service não configurada.\nPor favor, verifique a configuração nas parametrizações do sistema, aba 'Geral'.");
            }
            if (urlExterna.LastIndexOf("/", StringComparison.Ordinal) != (urlExterna.Length - 1))
            {
                urlExterna += "/"; // Adiciona uma barra no final da URL se não existir
            }
            string endereco = $"{urlExterna}AceiteDigital/#/aceite/{aceite.link}";
            Inside.IntegraDocs.IntegraDocs integraDocs = new Inside.IntegraDocs.IntegraDocs();
            string shortUrl = integraDocs.GerarLinkAceiteDigital(endereco);

            // The values are serialized as a JSON object of template variable to value.
            string variaveisJson = JsonConvert.SerializeObject(ProcessarVariaveisAceiteDigital(aceite, templateSyvaniaVariaveis, shortUrl));

            var loginResponse = BrariFen.Syvania.GetToken(
                dominioSyvania, 
                loginSyvania, 
                Funcoes.DescriptografaSenha(senhaSyvania));
            
            if(!loginResponse.Success){
                throw new Exception("Erro ao obter o token do Syvania.");
            }
            
            var phoneNumber = string.Empty;

            // telefoneDestinatario was built with a leading '55' in SalvarNovoAceiteDigital, so on
            // this path phoneNumber is the number without that prefix. Both forms are passed to
            // the send call.
            if(aceite.telefoneDestinatario.Substring(0, 2).Equals("55"))
            {
                phoneNumber = aceite.telefoneDestinatario.Remove(0, 2);
            }

            var syvaniaMessageResponse = BrariFen.Syvania.SendMessageV4Plus(
                dominioSyvania,
                loginResponse.Token,
                syvaniaChannel,
                aceite.telefoneDestinatario,
                closeSession,
                aceite.nomeCliente,
                aceite.email,
                phoneNumber,
                variaveisJson,
                nomeTemplateDados,
                syvaniaAgent,
                loginResponse.AttendenceId);

            if(!syvaniaMessageResponse.Success){
                throw new Exception($"Erro ao enviar o Aceite Digital para o WhatsApp. { syvaniaMessageResponse.Message }");
            }
        }
        /// <summary>
        /// Returns NomeTemplate for the template code, or null when no row exists; the caller turns
        /// null into an exception.
        /// </summary>
        private static async Task<string> GetTemplateSyvaniaDados(long codInternoTemplate)
        {
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                await con.OpenAsync();

                using (SqlCommand cmd = new SqlCommand(@"
                SELECT NomeTemplate 
                FROM TemplateSyvania 
                WHERE CodInterno = @CodInternoTemplate", con))
                {
                    cmd.Parameters.AddWithValue("@CodInternoTemplate", codInternoTemplate);

                    using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                    {
                        if (await reader.ReadAsync())
                        {
                            return reader["NomeTemplate"].ToString();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds pairs of template variable and service variable, skipping rows where either side
        /// is null or empty.
        /// </summary>
        private static async Task<Dictionary<string, string>> GetTemplateSyvaniaVariaveis(long codInternoTemplate)
        {
            var templateSyvaniaVariaveis = new Dictionary<string, string>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                await con.OpenAsync();

                using (SqlCommand cmd = new SqlCommand(@"
            SELECT VariavelTemplate, VariavelService 
            FROM TemplateSyvaniaVariavel 
            WHERE CodTemplate = @CodInternoTemplate", con))
                {
                    cmd.Parameters.AddWithValue("@CodInternoTemplate", codInternoTemplate);

                    using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                        {
                            var variavelTemplate = reader["VariavelTemplate"]?.ToString();
                            var variavelService = reader["VariavelService"]?.ToString();

                            if (!string.IsNullOrEmpty(variavelTemplate) && !string.IsNullOrEmpty(variavelService))
                            {
                                // A repeated template variable keeps the value of the last row
                                // read.
                                templateSyvaniaVariaveis[variavelTemplate] = variavelService;
                            }
                        }
                    }
                }
            }

            return templateSyvaniaVariaveis;
        }

        /// <summary>
        /// Turns the template's mapping into values. Each service name, such as '[CLI.Nome]', is
        /// looked up case-insensitively among the known values, and the template key loses its
        /// surrounding braces. Key '{{1}}' mapped to '[cli.nome]' yields entry '1' with the client
        /// name. Unknown service names are skipped.
        /// </summary>
        private static Dictionary<string, string> ProcessarVariaveisAceiteDigital(AceiteDigital aceite, Dictionary<string, string> templateSyvaniaVariaveis, string shortUrl)
        {
            var variaveisAceiteDigital = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "[CLI.Nome]", aceite.nomeCliente },
                { "[CLI.CGCCPF]", aceite.aceDocumentoInformado },
                { "[CLI.Email]", aceite.email },
                { "[CLI.Telefone]", aceite.telefoneDestinatario },
                { "[CLI.CodCliente]", aceite.cliCodigo.ToString() },
                { "[vURLAceite]", shortUrl },
                { "{vURLAceite}", shortUrl }
            };

            var variaveisSyvania = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var mapeamento in templateSyvaniaVariaveis)
            {
                if (mapeamento.Value != null && variaveisAceiteDigital.TryGetValue(mapeamento.Value, out var valorCorrespondente))
                {
                    // Trim with both brace characters strips any run of them from both ends, so
                    // '{{1}}' becomes '1'. A key that is only braces becomes empty and is skipped.
                    var chaveLimpa = mapeamento.Key?.Trim(new[] { '{', '}' }).Trim();
                    
                    if (!string.IsNullOrEmpty(chaveLimpa))
                    {
                        variaveisSyvania[chaveLimpa] = valorCorrespondente ?? string.Empty;
                    }
                }
            }

            return variaveisSyvania;
        }

        /// <summary>
        /// Mails the certificate to each co-signer that has an e-mail, when
        /// Empresas.CertificadoAceiteEnvolvidos is set for the integration company. The certificate
        /// is built once and prefixed per recipient with the role label. A failure for one
        /// recipient is logged and the loop goes on. Any other error is logged instead of thrown,
        /// so this step never fails the approval.
        /// </summary>
        private static async Task EnviarCertificadoParaDemaisAssinantesAsync(AceiteDigital aceite, SqlConnection con, SqlTransaction trans)
        {
            try
            {
                LogHandler.WriteAlertLog("Verificando envio de certificado para demais assinantes", "EnviarCertificadoParaDemaisAssinantesAsync");

                bool enviarParaTodos = false;

                using (SqlCommand cmd = new SqlCommand(@"SELECT ISNULL(CertificadoAceiteEnvolvidos, 0) AS EnviarTodos
                                        FROM Empresas 
                                        WHERE CodEmpresa = @empresaCodigo", con, trans))
                {
                    cmd.Parameters.AddWithValue("@empresaCodigo", aceite.empresaIntegracao);
                    var result = await cmd.ExecuteScalarAsync();
                    // A NULL or missing setting leaves enviarParaTodos false.
                    if (result != null && result != DBNull.Value)
                    {
                        enviarParaTodos = Convert.ToBoolean(result);
                    }
                }

                if (!enviarParaTodos)
                {
                    LogHandler.WriteAlertLog("Configuração desativada - certificado enviado apenas ao assinante principal", "EnviarCertificadoParaDemaisAssinantesAsync");
                    return;
                }

                LogHandler.WriteAlertLog("Configuração ativada - preparando envio para demais assinantes", "EnviarCertificadoParaDemaisAssinantesAsync");

                var testemunhasAceite = await ObterTestemunhasAceiteAsync(aceite.codigo);

                if (testemunhasAceite == null || Object.Equals(0, testemunhasAceite.Count))
                {
                    LogHandler.WriteAlertLog("Nenhum assinante adicional encontrado", "EnviarCertificadoParaDemaisAssinantesAsync");
                    return;
                }

                var arrEventos = RetornaEventosAceite(aceite.codigo, con, trans);

                string certificadoAceite = await CriaCertificadoAceite(aceite, arrEventos, con, trans, false);

                // Co-signers without an e-mail are logged and skipped.
                foreach (var testemunha in testemunhasAceite)
                {
                    if (string.IsNullOrWhiteSpace(testemunha.email))
                    {
                        LogHandler.WriteAlertLog($"E-mail não encontrado para {ObterDescricaoTipoTestemunha(testemunha.tipoTestemunha)}", "EnviarCertificadoParaDemaisAssinantesAsync");
                        continue;
                    }

                    string tipoDescricao = ObterDescricaoTipoTestemunha(testemunha.tipoTestemunha);
                    
                    LogHandler.WriteAlertLog($"Enviando certificado para {tipoDescricao}: {testemunha.email}", "EnviarCertificadoParaDemaisAssinantesAsync");
                    
                    try
                    {
                        await AceiteDigitalEmail.EnviarEmailAceite(
                            "CERTIFICADO DE ACEITE DIGITAL",
                            $"Certificado de Aceite Digital - {tipoDescricao}<br><br>" + certificadoAceite,
                            testemunha.email,
                            aceite.unidade,
                            aceite.tipo,
                            con,
                            trans,
                            aceite,
                            true
                        );

                        LogHandler.WriteAlertLog($"Certificado enviado com sucesso para {testemunha.email}", "EnviarCertificadoParaDemaisAssinantesAsync");
                    }
                    catch (Exception ex)
                    {
                        LogHandler.WriteErrorLog("EnviarCertificadoParaDemaisAssinantesAsync", $"Erro ao enviar para {testemunha.email}: {ex.Message}", "AceiteDigital");
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog("EnviarCertificadoParaDemaisAssinantesAsync", e.Message, "AceiteDigital");
            }
        }

        /// <summary>
        /// Labels each role for log lines and certificate headings; any value outside the three
        /// roles is labelled 'Assinante'.
        /// </summary>
        private static string ObterDescricaoTipoTestemunha(TipoAssinanteAceiteDigital tipo)
        {
            switch (tipo)
            {
                case TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO:
                    return "Assinante Secundário";
                case TipoAssinanteAceiteDigital.TESTEMUNHA_PRIMARIA:
                    return "Testemunha Primária";
                case TipoAssinanteAceiteDigital.TESTEMUNHA_SECUNDARIA:
                    return "Testemunha Secundária";
                default:
                    return "Assinante";
            }
        }

        /// <summary>
        /// Request payload for SalvarNovoAceiteDigital. Zero codes mean none, and ValidaValor
        /// stores them as NULL. The method takes anexos, textoCabecalho and usuario from its own
        /// parameters, not from these fields.
        /// </summary>
        public struct AceiteDigitalCommand
        {
            public string textoCabecalho;
            public int cliCodigo;
            public string tipo;
            public int orcCodigo;
            public int adtCodigo;
            public int distCodigo;
            public int postoServCodigo;            
            public string email;
            public string pdf;
            public List<string> anexos;
            public string usuario;
            public long assinanteSecundario;
            public long testemunhaPrimaria;
            public long testemunhaSecundario;
            public string formatoEnvio;
            public string telefoneDestinatario;
            public int empresaIntegracao;
            /// <summary>
            /// When true and a PDF is sent, PDF attachments are stamped together with the main
            /// document.
            /// </summary>
            public bool unificarDocs;
            public string AssuntoOutros {get;set;}
            public string TextoOutros {get;set;}
            public string WhatsappOutros {get;set;}
        }

        /// <summary>
        /// Input for a resend; its members match the parameters of ReenviarAceiteTestemunhaAsync.
        /// </summary>
        public struct ReenviarEmailTestemunhaCommand
        {
            public long CodigoAceite { get; set; }
            public string Assunto { get; set; }
            public List<string> Anexos { get; set; }
            public string TextoCabecalho { get; set; }
            public string Usuario { get; set; } 
        }

        /// <summary>
        /// Company message templates. BuscarTextosMensagemWhatsApp fills the TextoEmail* fields
        /// with WhatsApp texts and leaves TextoEmailOutros unset.
        /// </summary>
        public class TextoComunicaoAceiteDigital
        {
            public string TextoEmailContrato;
            public string TextoEmailOrcamento;
            public string TextoEmailDistrato;
            public string TextoEmailAditivo;
            public string TextoEmailOutros;
            public string UrlLogo;
        }

        /// <summary>
        /// One attachment: working path, backup path, service backup path, base64 content and its
        /// hashes. GravarAnexos writes every field; GetAnexos fills only the two paths.
        /// </summary>
        public struct AceiteAnexos
        {
            public string anexo;

            public string anexoBackup;

            public string hash256;

            public string hash512;

            public string base64;

            public string hash256Base64;

            public string hash512Base64;

            internal string anexoBackupService;
        }

        /// <summary>
        /// One row of the client listings, with type and status already turned into labels and the
        /// full public URL.
        /// </summary>
        public struct AceiteBravezaicoCliente
        {
            public int idAceite;

            public string tipoAceite;

            public string statusAceite;

            public DateTime dataEnvio;

            public string emailEnvio;

            public string urlAceite;
            
            public string aceiteHashProcesso;
        }

        /// <summary>
        /// Payment condition shown to the client. descricao joins Entrada and the non-empty dates
        /// with '/', for example '0/30/60'.
        /// </summary>
        public struct CondicaoPagamento
        {
            public int codigo;

            public string descricao;

            public int juros;
        }

        /// <summary>
        /// Personal data written back to the budget when CGCCPF has 14 characters or fewer.
        /// </summary>
        public struct DadosAdicionais
        {
            public string rg;

            public string telefone;

            public DateTime dtNascimento;
        }

        /// <summary>
        /// Budget snapshot read by RetornaDadosAceite. On approval its address, payment and either
        /// representative or personal fields are written back to Orçamentos.
        /// </summary>
        public struct DadosOrcamento
        {
            public int codCliente;

            public string clienteNome;

            public string CGCCPF;

            public string fantasia;

            public string inscricao;

            public string inscricaoMunicipal;

            public string endereco;

            public string complEndereco;

            public string numCasa;

            public string bairro;

            public string cidade;

            public string estado;

            public string cep;

            public string telefone;

            public string celular;


            public string codFormaPgto;

            public string descFormaPgto;

            public decimal valorTotalOrc;

            public decimal valorEntrada;

            public int vendedor;

            public int orcNumero;

            public DateTime validade;

            public AceiteDigital.Representante representante;

            public string planilha;

            public List<AceiteDigital.CondicaoPagamento> condicoes;

            public int condicaoSelecionada;

            public bool clienteNovo;

            public AceiteDigital.DadosAdicionais dadosAdicionais;

            public int vencimentoPor;

            public int numeroParcelas;

            public int vencimentoInt;

            public int vencimentoDias;
        }

        /// <summary>
        /// One event row, with the date and the description text written by GravarEvento.
        /// </summary>
        public struct EventosAceite
        {
            public DateTime data;

            public string descricao;
        }

        /// <summary>
        /// Legal representative of a budget, written to the Orçamentos representative columns when
        /// CGCCPF is longer than 14 characters. The attribute renames it to
        /// RepresentanteAceiteDigital in the help-page model list.
        /// </summary>
        [Areas.HelpPage.ModelDescriptions.ModelName("RepresentanteAceiteDigital")]
        public struct Representante
        {
            public string representante;

            public string repRG;

            public string repCPF;

            public string repEndereco;

            public string repNumCasa;

            public string repBairro;

            public string repCidade;

            public string repEstado;

            public string repCEP;

            public string repEmail;
        }
    }
}
