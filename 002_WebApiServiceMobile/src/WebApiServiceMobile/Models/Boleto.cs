/*
 * Loads unpaid receivables from SQL Server into Boleto objects, applies late charges and
 * bank-specific formatting, and then renders a payment slip or hands back a stored external link.
 * GerarBoletoBancarioComDados shows the usual order: ListaDadosBoleto, then
 * RetornaDadosDoBoletoBanco, then GerarBoletoBancario. CriarBoleto maps each row and then calls
 * ObterRefNF, which reuses the same SqlCommand for follow-up queries that choose the invoice
 * reference and its label. RetornaDadosDoBoletoBanco first updates bolValor through
 * AtualizaBoletoVencido. A switch on the padded bank code then formats fields and jumps to a
 * shared step that sets the bank check digit, while bank codes 900 and 950 skip local rendering
 * and use linkBoletoInside instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Models.Inboleto;
using WebApiServiceMobile.Models.V2.IntegraDocs;
using FluorineFx;
using WebApiServiceMobile.Models.V2.IntegraDocs.Commands;
using Inside.Service.ExternalServices.Services.Itau;
using Inside.Service.ExternalServices.Services.Santander;
using Inside.Service.ExternalServices.Services.Sicoob;
using Inside.Service.ExternalServices.Services.Sicredi;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// The FluorineFx RemotingService attribute marks the class for its remoting gateway. The data
    /// travels in the public fields below, which CriarBoleto and the bank formatters fill in.
    /// </summary>
    [RemotingService]
    public class Boleto
    {
        public Boleto() { }

        #region Propriedades do boleto

        /// <summary>
        /// The sac* fields are filled from Clientes columns. The ced* fields are filled from
        /// Empresas and BancosEmpresa columns of SCRIPT_CONSULTA.
        /// </summary>
        public string sacNome;
        public string sacCPFCNPJ;
        public string sacEndereco;
        public string sacBairro;
        public string sacCidade;
        public string sacEstado;
        public string sacCEP;
        public string sacNumEndereco;
        public string sacNomeFantasia;
        public string bolMsgLivre;
        public int sacCodigo;
        public long numeroNota;
        public string complementoEndCobranca;
        public string codNFE;
        public string serieNFE;
        /// <summary>
        /// Holds the externally generated slip link. For bank codes 900 and 950,
        /// GerarBoletoBancario returns or downloads this value instead of rendering a slip.
        /// CriarBoleto adds the host back when the link is stored without one.
        /// </summary>
        public string linkBoletoInside;
        public string sacInscEstadual;
        public string cedNome;
        public string cedCPFCNPJ;
        public string cedBanco;
        public string cedDigitoBanco;
        public string cedAgencia;
        public string cedAgenciaDigito;
        public string cedConta;
        public string cedContaDigito;
        public string cedOperacaoCEF;
        public string cedAceite;
        public string cedCarteira;
        public string cedCobradora;
        public string cedEndereco;
        public string cedBairro;
        public string cedCidade;
        public string cedEstado;
        public string cedCep;
        public string email;
        /// <summary>
        /// Raw image bytes taken straight from the Empresas.Logo column.
        /// </summary>
        public byte[] cedLogo;
        public string cedTelefone;
        public string cedInscMunicipal;
        public string cedConvenio;
        public string cedCodigoDoCliente;
        public string Modalidade;
        /// <summary>
        /// Keeps the trimmed database value. bolNossoNumero is later reformatted by the bank
        /// switch, which adds hyphens, prefixes and check digits.
        /// </summary>
        public string NossoNumeroOriginal;
        public string bolCarteira;
        public string bolNumero;
        private long contaReceberPlanilha;
        /// <summary>
        /// Uses the issued note's Locação, falls back to the temporary note's value, and is
        /// otherwise 0.
        /// </summary>
        public decimal valorLocacao;
        /// <summary>
        /// A nonzero value makes ValidacaoReciboLocacao append the receipt label instead of
        /// replacing the title.
        /// </summary>
        public decimal valorNotaNF;
        public string textoNF1;
        public string textoNF2;
        public string textoNF3;
        public string textoNF4;
        public string textoNF5;
        public string textoNF6;
        public string textoNF7;
        public string textoNF8;
        public string textoNF9;
        public string textoNF10;
        /// <summary>
        /// Starts as Saldo plus JurosBoleto. AtualizaBoletoVencido then adds late charges and, when
        /// bolTaxaBoleto is false, the tariff, so the value differs before and after that call.
        /// </summary>
        public decimal bolValor;
        public string bolMsgProtesto;
        public string bolMoeda;
        public string bolLayout;
        public string bolNumeroDocumento;
        public DateTime bolDataVencimento;
        public DateTime bolDataEmissao;
        public DateTime bolDataProcessamento;
        public string bolLocalDePagamento;
        public string bolIsntrucao;
        /// <summary>
        /// Percentage applied once to an overdue value. bolJuros below is a percentage applied per
        /// overdue day.
        /// </summary>
        public decimal bolMulta;
        public decimal bolJuros;
        /// <summary>
        /// When false, AtualizaBoletoVencido and RetornaValorAtualizado add bolTarifa to the amount
        /// due.
        /// </summary>
        public bool bolTaxaBoleto;
        public decimal bolTarifa;
        public string bolTipo;
        public string pixURL;
        public string bolParcela;
        /// <summary>
        /// When true, overdue slips are not charged interest, except for bank 900, whose condition
        /// bypasses this flag.
        /// </summary>
        public bool bolNaoAtualizaPortal;
        public int codIntegracao;
        public string bolAgencia;
        public string bolAgenciaContaDV;
        public string bolNossoNumero;
        public string bolNossoNumeroDV;
        public string bolLinhaDigitavel;
        public string bolLinhaDigitavelDV;
        public string bolCodigoDeBarras;
        public string bolCodigoDeBarrasDV;
        public string bolAgenciaCodigoCedente;
        public string cedContaDigitoCEF;
        public bool bolCrediCacoal;
        public string bolCodigoEmpresa;
        public string cedConvenioDebito;
        public bool bolCarteiraRegistrada;
        public bool bolCorrespondenteSicoob;
        /// <summary>
        /// These four v* fields are working values that the code 104 branch uses to build its free
        /// field, its check digit, the due-date factor and the 10-digit amount.
        /// </summary>
        public string vCampoLivre;
        public string vDVCampoLivre;
        public string vFatorVencimento;
        public string vValorFormatado;
        /// <summary>
        /// Set by AtualizaBoletoVencido when a bank 900 slip is not yet due or the original slip is
        /// requested.
        /// </summary>
        public bool vReimprimeInBoleto;
        /// <summary>
        /// Late charge (fine plus daily interest) computed by AtualizaBoletoVencido.
        /// AtualizaInboleto passes it on to AtualizaDadosInBoleto.
        /// </summary>
        public decimal vValorJurosBoleto;
        public int codFormaPagamento;
        /// <summary>
        /// Default label for the invoice reference. ObterRefNF and its helpers replace it with
        /// other labels or extend it, depending on which reference wins.
        /// </summary>
        public string tituloNFSe = "Ref NF: ";

        /// <summary>
        /// Codes are three-digit zero-padded strings, the same format CriarBoleto gives cedBanco.
        /// </summary>
        public static readonly string[] bancosSuportados = { "001", "003", "004", "021", "033", "041", "097", "104", "237", "422", "341", "356", "748", "756", "399", "900" };

        public string bolCobradora = "";
        /// <summary>
        /// Callers append their own WHERE clause. The LEFT JOINs let a receivable with no issued or
        /// temporary note still return a row, with those columns empty. RPS is reached only through
        /// the issued note, so NumeroNFSe never comes from the temporary note. BancosEmpresa
        /// matches on both company and payment form, so the bank setup follows the receivable's
        /// FormaPagamento.
        /// </summary>
        private const string SCRIPT_CONSULTA = @"SELECT c.Planílha, c.Saldo, ISNULL(c.JurosBoleto,0) as JurosBoleto, c.NotaFiscal, cli.Unidade, c.Empresa, c.Série, c.CodInterno, c.DataEmissão, c.Vencimento, c.VencimentoOriginal, 
                                    c.NossoNumero, c.Número, c.Letra, c.PixURL, c.PixEmv, be.Modalidade, e.RazãoSocial, e.Fantasia, e.CGC, e.Endereço,e.Bairro,
                                    e.Município, e.Uf, e.Telefone, e.CEP, e.Logo, e.InscriçãoMunicipal, cli.Nome, cli.CodCliente, cli.Fantasia as FantasiaCli, cli.CGCCPF, cli.EndereçoCobrança, cli.ComplEndereço, Cli.NumCasaCobrança, cli.BairroCobrança,
                                    cli.Praça, cli.EstadoCobrança, cli.ComplementoEndCobrança, cli.CEPCobrança, cli.TaxaBoletos, cli.email, cli.InscriçãoEstadual,
                                    be.codInterno as codIntegracao, be.Pagavel, be.Multa, be.Mora, be.Agência, be.Conta, be.MensagemProtesto, be.MensagemLivre, be.TipoCobrança, be.Aceite, be.DígitoAgência, be.DígitoConta, be.Tarifa, 
                                    be.TipoConvênio, be.CodBanco, be.DígitoGeral, be.Cobradora, be.ConvênioDébito, be.Digito, be.CódigoEmpresa, be.CrediCacoal, be.NãoAtualizaPortal, be.CorrespondenteSicoob, be.TipoBoleto, c.FormaPagamento, RPS.NumeroNFSe, NF.ValorNota,
                                    NF.TextoNF1, NF.TextoNF2, NF.TextoNF3, NF.TextoNF4, NF.TextoNF5, NF.TextoNF6, NF.TextoNF7, NF.TextoNF8, NF.TextoNF9, NF.TextoNF10, NF.Locação, c.linkBoleto, c.BoletoLinhaDigitavel, c.BoletoCodigoBarras, NFT.ValorNota as ValorNotaTemp, NFT.Locação as LocaçãoNFT,
                                    NFT.TextoNF1 as TextoNFT1, NFT.TextoNF2 as TextoNFT2, NFT.TextoNF3 as TextoNFT3, NFT.TextoNF4 as TextoNFT4, NFT.TextoNF5 as TextoNFT5, NFT.TextoNF6 as TextoNFT6, NFT.TextoNF7 as TextoNFT7, NFT.TextoNF8 as TextoNFT8, NFT.TextoNF9 as TextoNFT9, NFT.TextoNF10 as TextoNFT10
                                    FROM ContasReceber c
                                    INNER JOIN Clientes cli ON (cli.CodCliente = c.Cliente)
                                    INNER JOIN Empresas e ON (c.Empresa = e.CodEmpresa)
                                    INNER JOIN BancosEmpresa be ON (c.Empresa = be.Empresa AND c.FormaPagamento = be.FormaPagamento)
                                    LEFT JOIN NotasFiscaisSaída NF On c.Planílha = NF.Planílha AND NF.Status = 'A'
                                    LEFT JOIN NotasFiscaisSaídaTemp NFT On c.Planílha = NFT.Planílha AND NFT.Status = 'A'
                                    LEFT JOIN RPS ON NF.NúmeroNota = RPS.NumeroRPS AND NF.Série = RPS.SerieRPS AND NF.Empresa = RPS.CodEmpresa AND RPS.StatusRPS = 'A'";

        /// <summary>
        /// Returns only LinkBoleto and has no BancosEmpresa join. This is why the nosso-número
        /// filter drops the be.CodBanco condition when this script is used.
        /// </summary>
        private const string SCRIPT_CONSULTA_BANCO_ASSAS = @"SELECT ISNULL(c.LinkBoleto, '') LinkBoleto
                                    FROM ContasReceber c
                                    INNER JOIN Clientes cli ON (cli.CodCliente = c.Cliente)
                                    INNER JOIN Empresas e ON (c.Empresa = e.CodEmpresa)
                                    LEFT JOIN NotasFiscaisSaída NF On c.Planílha = NF.Planílha AND NF.Status = 'A'
                                    LEFT JOIN NotasFiscaisSaídaTemp NFT On c.Planílha = NFT.Planílha AND NFT.Status = 'A'
                                    LEFT JOIN RPS ON NF.NúmeroNota = RPS.NumeroRPS AND NF.Série = RPS.SerieRPS AND NF.Empresa = RPS.CodEmpresa AND RPS.StatusRPS = 'A'";
        #endregion

        #region ListaDadosBoleto
        /// <summary>
        /// Returns one Boleto per unpaid receivable of the given planilha, ordered oldest due date
        /// first.
        /// </summary>
        public static List<Boleto> ListaDadosBoleto(int codPlanilha)
        {
            try
            {
                List<Boleto> lstBoleto = new List<Boleto>(); //Objeto que armazenar os dados do boleto na tabela contas a receber
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(true)))
                {
                    conn.Open();

                    #region SCRIPT_CONSULTA + WHERE Planilha
                    // Pago = 0 limits the result to open titles. The WHERE is appended to the
                    // shared SELECT text, while the value itself is bound as a parameter.
                    using (SqlCommand cmd = new SqlCommand($@"{SCRIPT_CONSULTA} WHERE c.Planílha = @Planilha AND c.Pago = 0
                                    ORDER BY c.Vencimento ASC", conn))
                    {
                        cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = codPlanilha;
                        using (DataTable dtResult = new DataTable())
                        {
                            // Load reads every row before the loop runs. That matters because
                            // CriarBoleto reuses this same command to run further queries.
                            dtResult.Load(cmd.ExecuteReader()); // Cria um objeto table de dados recebendo o retorno do select 

                            // An empty result raises ErroIntegraService, so callers never receive
                            // an empty list.
                            if (dtResult.Rows.Count.Equals(0))
                                throw new ErroIntegraService("Não existem documentos com os parâmetros informados.");

                            foreach (DataRow dr in dtResult.Rows)
                            {
                                // codCliente is left at its default of 0, so cedCodigoDoCliente
                                // becomes "0" for boletos loaded by planilha.
                                lstBoleto.Add(CriarBoleto(cmd, dr));
                            }
                        }
                    }
                    #endregion
                }

                return lstBoleto;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region listarDadosBoleto
        /// <summary>
        /// Finds a single boleto, either by nosso número, client and bank, or, when codInterno is
        /// nonzero, by internal code alone. Only the first matching row is used.
        /// </summary>
        public static Boleto ListaDadosBoleto(string nossoNumero = "", int codCliente = 0, int codBanco = 0, int codInterno = 0)
        {
            try
            {
                Boleto boletoResult = new Boleto(); //Objeto que armazenar os dados do boleto na tabela contas a receber
                // Bank code 950 switches to the link-only query, and the result carries nothing
                // but cedBanco and the link.
                bool boletoAssas = codBanco == 950;

                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();

                    var where = "NossoNumero = @NossoNumero AND c.Cliente = @Cliente";

                    // SCRIPT_CONSULTA_BANCO_ASSAS has no be alias, so the bank filter can only be
                    // added for the full script.
                    if (!boletoAssas)
                        where += " AND be.CodBanco = @CodBanco";


                    #region SCRIPT_CONSULTA + WHERE NossoNumero, Cliente, CodBanco ou CodInterno

                    // A nonzero codInterno replaces the whole nosso-número, client and bank
                    // filter.
                    using (SqlCommand cmd = new SqlCommand($"{(boletoAssas ? SCRIPT_CONSULTA_BANCO_ASSAS : SCRIPT_CONSULTA)} WHERE {(codInterno.Equals(0) ? where : "c.CodInterno = @CodInterno")}", con))
                    {
                        //Busca boleto utilizando os parametros informados.
                        if (codInterno.Equals(0))
                        {
                            cmd.Parameters.Add("@NossoNumero", SqlDbType.Char).Value = nossoNumero;
                            cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = codCliente;
                            // Bank codes are stored as three-digit text, so 1 becomes "001". The
                            // parameter is bound even when the 950 filter does not reference it.
                            cmd.Parameters.Add("@CodBanco", SqlDbType.Char).Value = Convert.ToString(codBanco).PadLeft(3, '0');
                        }
                        else
                        {
                            cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = codInterno;
                        }

                        using (DataTable dtResult = new DataTable())
                        {
                            dtResult.Load(cmd.ExecuteReader()); // Cria um objeto table de dados recebendo o retorno do select 
                            // The method returns from inside the loop, so any rows after the first
                            // are ignored.
                            foreach (DataRow dr in dtResult.Rows)
                            {
                                if (boletoAssas)
                                {
                                    boletoResult.cedBanco = codBanco.ToString();
                                    boletoResult.linkBoletoInside = Convert.ToString(dr["LinkBoleto"]);
                                    return boletoResult;
                                }

                                // Passes codCliente on so that cedCodigoDoCliente carries the
                                // requested client.
                                return CriarBoleto(cmd, dr, (int)codCliente);
                            }

                        }
                    }
                    #endregion
                }

                // Reached only when the query returns no rows. The catch below then rewraps this
                // message like any other error.
                throw new Exception("Não existe boleto com os parametros informados.");
            }
            catch (Exception ex)
            {
                // Callers receive a new Exception whose text carries the original message and
                // source under this function's name.
                throw new Exception("\nFunction: listaDadosBoleto." +
                                    "\nMessage: " + ex.Message +
                                    "\nSource: " + ex.Source);
            }
        }

        /// <summary>
        /// Maps one SCRIPT_CONSULTA row to a Boleto. It then runs ObterRefNF, which issues more
        /// queries through the same command, to settle the invoice reference.
        /// </summary>
        private static Boleto CriarBoleto(SqlCommand cmd, DataRow dr, int codCliente = 0)
        {
            Boleto retorno = new Boleto();

            // A zero or negative Saldo gives 0. Otherwise JurosBoleto is added: Saldo 150.00 with
            // JurosBoleto 3.20 gives 153.20.
            retorno.bolValor                = Convert.ToDecimal(dr["Saldo"]) > 0 ? Convert.ToDecimal(dr["Saldo"]) + Convert.ToDecimal(dr["JurosBoleto"]) : 0;
            retorno.bolNumeroDocumento      = Convert.ToString(dr["CodInterno"]);
            retorno.bolDataEmissao          = Convert.ToDateTime(dr["DataEmissão"]);
            retorno.bolDataProcessamento    = System.DateTime.Now;
            retorno.bolDataVencimento       = Convert.ToDateTime(dr["Vencimento"]);

            // Banks 900 and 950 are left without this agency/account text. Example: Agência "123",
            // digit "4", Conta "5678", digit "9" gives "0123-4/0000005678-9".
            if (!Convert.ToInt32(Funcoes.DbNull(dr, "CodBanco")).Equals(900) && !Convert.ToInt32(Funcoes.DbNull(dr, "CodBanco")).Equals(950))
            {
                retorno.bolAgenciaCodigoCedente =  Funcoes.DbNull(dr, "Agência").ToString().PadLeft(4, '0') + "-" + Funcoes.DbNull(dr, "DígitoAgência") + "/" + Funcoes.DbNull(dr, "Conta").ToString().PadLeft(10, '0') + "-" + Funcoes.DbNull(dr, "DígitoConta");
            }

            retorno.bolNossoNumero          = Convert.ToString(Funcoes.DbNull(dr, "NossoNumero")).Trim();
            retorno.NossoNumeroOriginal     = Convert.ToString(Funcoes.DbNull(dr, "NossoNumero")).Trim();
            // Número padded to 8 digits plus the Letra suffix: "123" and "A" give "00000123-A".
            // ObterRefNF falls back to this value when no invoice reference is found.
            retorno.bolNumero               = Convert.ToString(Funcoes.DbNull(dr, "Número")).PadLeft(8, '0') + "-" + Convert.ToString(Funcoes.DbNull(dr, "Letra"));
            retorno.contaReceberPlanilha    = Convert.ToInt64(dr["Planílha"]);

            decimal valorLocacaoNF = Convert.ToDecimal(Funcoes.DbNull(dr, "Locação"));
            decimal valorLocacaoNFT = Convert.ToDecimal(Funcoes.DbNull(dr, "LocaçãoNFT"));
            retorno.valorLocacao = valorLocacaoNF != 0 ? valorLocacaoNF : valorLocacaoNFT != 0 ? valorLocacaoNFT : 0;
            // Same fallback rule as valorLocacao: a zero issued-note value uses the temporary
            // note's value.
            retorno.valorNotaNF = Convert.ToDecimal(Funcoes.DbNull(dr, "ValorNota")) == 0 ? Convert.ToDecimal(Funcoes.DbNull(dr, "ValorNotaTemp")) : Convert.ToDecimal(Funcoes.DbNull(dr, "ValorNota"));
            // Each text line prefers the issued note and falls back to the temporary note only
            // when the issued line is empty.
            retorno.textoNF1              = Convert.ToString(Funcoes.DbNull(dr, "TextoNF1")) == "" ? Convert.ToString(Funcoes.DbNull(dr, "TextoNFT1")) : Convert.ToString(Funcoes.DbNull(dr, "TextoNF1"));
            retorno.textoNF2              = Convert.ToString(Funcoes.DbNull(dr, "TextoNF2")) == "" ? Convert.ToString(Funcoes.DbNull(dr, "TextoNFT2")) : Convert.ToString(Funcoes.DbNull(dr, "TextoNF2"));
            retorno.textoNF3              = Convert.ToString(Funcoes.DbNull(dr, "TextoNF3")) == "" ? Convert.ToString(Funcoes.DbNull(dr, "TextoNFT3")) : Convert.ToString(Funcoes.DbNull(dr, "TextoNF3"));
            retorno.textoNF4              = Convert.ToString(Funcoes.DbNull(dr, "TextoNF4")) == "" ? Convert.ToString(Funcoes.DbNull(dr, "TextoNFT4")) : Convert.ToString(Funcoes.DbNull(dr, "TextoNF4"));
            retorno.textoNF5              = Convert.ToString(Funcoes.DbNull(dr, "TextoNF5")) == "" ? Convert.ToString(Funcoes.DbNull(dr, "TextoNFT5")) : Convert.ToString(Funcoes.DbNull(dr, "TextoNF5"));
            retorno.textoNF6              = Convert.ToString(Funcoes.DbNull(dr, "TextoNF6")) == "" ? Convert.ToString(Funcoes.DbNull(dr, "TextoNFT6")) : Convert.ToString(Funcoes.DbNull(dr, "TextoNF6"));
            retorno.textoNF7              = Convert.ToString(Funcoes.DbNull(dr, "TextoNF7")) == "" ? Convert.ToString(Funcoes.DbNull(dr, "TextoNFT7")) : Convert.ToString(Funcoes.DbNull(dr, "TextoNF7"));
            retorno.textoNF8              = Convert.ToString(Funcoes.DbNull(dr, "TextoNF8")) == "" ? Convert.ToString(Funcoes.DbNull(dr, "TextoNFT8")) : Convert.ToString(Funcoes.DbNull(dr, "TextoNF8"));
            retorno.textoNF9              = Convert.ToString(Funcoes.DbNull(dr, "TextoNF9")) == "" ? Convert.ToString(Funcoes.DbNull(dr, "TextoNFT9")) : Convert.ToString(Funcoes.DbNull(dr, "TextoNF9"));
            retorno.textoNF10             = Convert.ToString(Funcoes.DbNull(dr, "TextoNF10")) == "" ? Convert.ToString(Funcoes.DbNull(dr, "TextoNFT10")) : Convert.ToString(Funcoes.DbNull(dr, "TextoNF10"));
            retorno.bolCodigoDeBarras       = Convert.ToString(dr["BoletoCodigoBarras"]);
            retorno.bolLinhaDigitavel       = Convert.ToString(dr["BoletoLinhaDigitavel"]);
            // Uses the PixEmv column when PixURL is empty.
            retorno.pixURL                  = string.IsNullOrEmpty(Convert.ToString(Funcoes.DbNull(dr, "PixURL"))) ? Convert.ToString(Funcoes.DbNull(dr, "PixEmv")) : Convert.ToString(Funcoes.DbNull(dr, "PixURL"));
            retorno.numeroNota              = Convert.ToInt64(Funcoes.DbNull(dr, "NotaFiscal"));
            retorno.cedConta                = Convert.ToString(Funcoes.DbNull(dr, "Conta"));
            retorno.cedContaDigito          = Convert.ToString(Funcoes.DbNull(dr, "DígitoConta"));
            retorno.cedAgencia              = Convert.ToString(Funcoes.DbNull(dr, "Agência"));
            retorno.cedAgenciaDigito        = Convert.ToString(Funcoes.DbNull(dr, "DígitoAgência"));
            // Uppercased values such as carteira, instructions and messages are printed as they
            // are. The code 104 branch later tests the first character of cedCarteira.
            retorno.cedCarteira             = Convert.ToString(Funcoes.DbNull(dr, "TipoCobrança")).ToUpper();
            retorno.cedCobradora            = Convert.ToString(Funcoes.DbNull(dr, "Cobradora"));
            retorno.bolCorrespondenteSicoob = Convert.ToBoolean(Funcoes.DbNull(dr, "CorrespondenteSicoob"));
            retorno.bolTipo                 = Convert.ToString(Funcoes.DbNull(dr, "TipoBoleto"));
            retorno.bolTarifa               = Convert.ToDecimal(Funcoes.DbNull(dr, "Tarifa"));
            retorno.Modalidade              = Convert.ToString(Funcoes.DbNull(dr, "Modalidade"));
            retorno.bolIsntrucao            = Convert.ToString(Funcoes.DbNull(dr, "Pagavel")).ToUpper();
            retorno.bolMulta                = Convert.ToDecimal(Funcoes.DbNull(dr, "Multa"));
            retorno.bolJuros                = Convert.ToDecimal(Funcoes.DbNull(dr, "Mora"));
            retorno.cedContaDigitoCEF       = Convert.ToString(Funcoes.DbNull(dr, "Digito"));
            retorno.bolMsgProtesto          = Convert.ToString(Funcoes.DbNull(dr, "MensagemProtesto")).ToUpper();
            retorno.bolMsgLivre             = Convert.ToString(Funcoes.DbNull(dr, "MensagemLivre")).ToUpper();
            retorno.cedConvenio             = Convert.ToString(Funcoes.DbNull(dr, "TipoConvênio"));
            retorno.cedAceite               = Convert.ToString(Funcoes.DbNull(dr, "Aceite")).ToUpper();
            // Padded to three digits, which is the form the bank switch and the 900/950 checks
            // rely on.
            retorno.cedBanco                = Convert.ToString(dr["CodBanco"]).PadLeft(3, '0');
            retorno.cedDigitoBanco          = Convert.ToString(dr["DígitoGeral"]);
            retorno.cedConvenioDebito       = Convert.ToString(Funcoes.DbNull(dr, "ConvênioDébito"));
            retorno.codIntegracao           = Convert.ToInt32(Funcoes.DbNull(dr, "codIntegracao"));
            retorno.bolCrediCacoal          = Convert.ToBoolean(Funcoes.DbNull(dr, "CrediCacoal"));
            retorno.bolCodigoEmpresa        = Convert.ToString(Funcoes.DbNull(dr, "Empresa"));
            retorno.bolNaoAtualizaPortal    = Convert.ToBoolean(Funcoes.DbNull(dr, "NãoAtualizaPortal"));
            // Comes from the caller's parameter rather than the row; it is "0" when loaded by
            // planilha.
            retorno.cedCodigoDoCliente      = codCliente.ToString();
            retorno.cedNome                 = Convert.ToString(Funcoes.DbNull(dr, "RazãoSocial")).ToUpper();
            retorno.cedCPFCNPJ              = Convert.ToString(Funcoes.DbNull(dr, "CGC"));
            retorno.bolTaxaBoleto           = Convert.ToBoolean(Funcoes.DbNull(dr, "TaxaBoletos"));
            // Builds a single printed line from the company's address parts, phone and CEP.
            retorno.cedEndereco             = Convert.ToString(Funcoes.DbNull(dr, "Endereço")).ToUpper() + " - " +
                                              Convert.ToString(Funcoes.DbNull(dr, "Bairro")).ToUpper() + " - " +
                                              Convert.ToString(Funcoes.DbNull(dr, "Município")).ToUpper() + "/" +
                                              Convert.ToString(Funcoes.DbNull(dr, "Uf")).ToUpper() + " - CEP: " +
                                              Convert.ToString(Funcoes.DbNull(dr, "CEP")) + " FONE: " +
                                              Convert.ToString(Funcoes.DbNull(dr, "Telefone"));
            retorno.sacCEP                  = Convert.ToString(Funcoes.DbNull(dr, "CEPCobrança")).ToUpper();
            retorno.email                   = Convert.ToString(Funcoes.DbNull(dr, "Email")).ToUpper();
            retorno.cedLogo                 = (byte[])Funcoes.DbNull(dr, "Logo");
            retorno.cedInscMunicipal        = Convert.ToString(Funcoes.DbNull(dr, "InscriçãoMunicipal"));
            // Joins the client name and trade name with " - ", both uppercased.
            retorno.sacNome                 = Convert.ToString(Funcoes.DbNull(dr, "Nome")).ToUpper() + " - " + Convert.ToString(Funcoes.DbNull(dr, "FantasiaCli")).ToUpper();
            retorno.sacCodigo               = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));

            List<SqlParameter> whereParams = new List<SqlParameter> { new SqlParameter("@CodUnidade", Funcoes.DbNull(dr, "Unidade")) };

            // A per-unit setting looked up by the client's Unidade decides whether the payer
            // document is masked with MascaraCGC.
            bool boletosMascarar = Convert.ToBoolean(Funcoes.Pesquisa("BoletosMascararCPFCNPJ", "Unidades", whereParams.ToArray(), false));

            retorno.sacInscEstadual         = Convert.ToString(Funcoes.DbNull(dr, "InscriçãoEstadual"));
            if (boletosMascarar)
            {
                retorno.sacCPFCNPJ          = MascaraCGC(Convert.ToString(Funcoes.DbNull(dr, "CGCCPF")));
            }
            else
            {
                retorno.sacCPFCNPJ          = Convert.ToString(Funcoes.DbNull(dr, "CGCCPF"));
            }

            // Starts as "STREET,NUMBER - "; the district, city, state, CEP and complement are
            // appended only when the bairro lookup below is non-null.
            retorno.sacEndereco = Convert.ToString(Funcoes.DbNull(dr, "EndereçoCobrança")).ToUpper() + "," + Convert.ToString(Funcoes.DbNull(dr, "NumCasaCobrança")) + " - ";
            retorno.codFormaPagamento = Convert.ToInt32(Funcoes.DbNull(dr, "FormaPagamento"));

            // The bairro lookup must give a non-null value for the rest of the address to be
            // appended; otherwise sacEndereco ends with " - ".
            if (Funcoes.DbNull(dr, "BairroCobrança") != null)
            {
                retorno.sacEndereco += Convert.ToString(dr["BairroCobrança"]).ToUpper() + " - " +
                                       Convert.ToString(Funcoes.DbNull(dr, "Praça")).ToUpper() + "/" +
                                       Convert.ToString(Funcoes.DbNull(dr, "EstadoCobrança")).ToUpper() + " - " +
                                       Convert.ToString(Funcoes.DbNull(dr, "CEPCobrança")).ToUpper() + " - " +
                                       Convert.ToString(Funcoes.DbNull(dr, "ComplEndereço")).ToUpper();
            }

            retorno.sacBairro                   = Convert.ToString(dr["BairroCobrança"]).ToUpper();
            retorno.sacNumEndereco              = Convert.ToString(Funcoes.DbNull(dr, "NumCasaCobrança"));
            retorno.sacCidade                   = Convert.ToString(Funcoes.DbNull(dr, "Praça"));
            retorno.sacEstado                   = Convert.ToString(Funcoes.DbNull(dr, "EstadoCobrança")).ToUpper();
            retorno.complementoEndCobranca      = Convert.ToString(Funcoes.DbNull(dr, "ComplementoEndCobrança"));
            retorno.codNFE                      = Convert.ToString(Funcoes.DbNull(dr, "NumeroNFSe"));
            retorno.serieNFE                    = Convert.ToString(Funcoes.DbNull(dr, "Série"));
            retorno.linkBoletoInside            = Convert.ToString(Funcoes.DbNull(dr, "linkBoleto"));
            // A link stored without its host (as AtualizaInboleto saves it) gets the host back, as in RetornaLinkBoletoAsync.
            if (!string.IsNullOrEmpty(retorno.linkBoletoInside) && retorno.linkBoletoInside.IndexOf("http") == -1)
                retorno.linkBoletoInside = "https://contaderecebimento.com.br" + retorno.linkBoletoInside;

            if (!retorno.contaReceberPlanilha.Equals(0))
            {
                retorno.codNFE = Convert.ToString(Funcoes.DbNull(dr, "NumeroNFSe"));
                retorno.serieNFE = Convert.ToString(Funcoes.DbNull(dr, "Série"));
            }

            // Bank 900 only: when the due date was changed from VencimentoOriginal and the current
            // due date is today or earlier, the slip goes back to the original due date, and the
            // value drops JurosBoleto and keeps only the Saldo.
            if ((Convert.ToInt32(retorno.cedBanco).Equals(900) &&
                 Convert.ToDateTime(dr["VencimentoOriginal"]) != retorno.bolDataVencimento) &&
                 retorno.bolDataVencimento <= new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0))
            {
                retorno.bolValor                = Convert.ToDecimal(dr["Saldo"]) > 0 ? Convert.ToDecimal(dr["Saldo"]) : 0;
                retorno.bolDataVencimento       = Convert.ToDateTime(dr["VencimentoOriginal"]);
            }

            // This call must stay last, because ObterRefNF reads contaReceberPlanilha, numeroNota,
            // serieNFE, valorNotaNF, bolCodigoEmpresa and bolNumero, all set above.
            retorno.ObterRefNF(cmd);
            return retorno;
        }

        private static string MascaraCGC(string cgc)
        {
            Regex reg = new Regex("[^0-9]");

            // Math.Min guards short inputs. An empty string gives 0 visible digits and an empty
            // result.
            int qtdPosicoesParaVisualizar = Math.Min(reg.Replace(cgc, "").Length <= 11 ? 3 : 2, reg.Replace(cgc, "").Length);

            // The visible digits come from the digits-only text, while the tail is cut from the
            // starred original at the same index. The output lines up only when the first
            // characters of the original are digits.
            return reg.Replace(cgc, "").Substring(0, qtdPosicoesParaVisualizar) +
                   Regex.Replace(cgc, "[0-9]", "*").Substring(qtdPosicoesParaVisualizar);
        }
        #endregion
         
        #region ObterRefNF
        /// <summary>
        /// Decides which document number the slip shows as codNFE, and its label in tituloNFSe. The
        /// order is: an NFSe via service orders, then a rental receipt, then grouped duplicates,
        /// then the bolNumero fallback.
        /// </summary>
        private void ObterRefNF(SqlCommand cmd)
        {
            // This step must run first, because ValidacaoReciboLocacao reads the numeroNota and
            // serieNFE it may fill.
            ValidacaoNumeroNotaFiscal(cmd);
            ValidacaoReciboLocacao(cmd);

            if (!string.IsNullOrEmpty(this.codNFE))
            {
                // A rental receipt keeps the title ValidacaoReciboLocacao gave it.
                if (!this.tituloNFSe.Contains("Rec Loc"))
                    this.tituloNFSe = "Nota Bravezaica: ";
                // The series is blanked whenever an NFSe or receipt number is shown.
                this.serieNFE = string.Empty;
            }
            else
            {
                // Grouped duplicates are consulted only when neither the row nor the earlier
                // lookups produced a number.
                ValidacaoDuplicataAgrupada(cmd);
            }

            if (string.IsNullOrEmpty(this.codNFE))
            {
                // When every lookup comes back empty, the slip's own number is shown, for example
                // "00000123-A".
                this.codNFE = this.bolNumero;
            }
        }

        /// <summary>
        /// Only when the row had no NFSe, this looks up a service order whose planilha matches the
        /// receivable. It takes the NFSe number and the series and number of the latest active
        /// delivery note.
        /// </summary>
        private void ValidacaoNumeroNotaFiscal(SqlCommand cmd)
        {
            if (string.IsNullOrEmpty(this.codNFE))
            {
                cmd.CommandText = @"SELECT
	                                    RPS.NumeroNFSe, OSsE.Série, OSsE.NúmeroNota
                                    FROM OSs 
	                                    INNER JOIN NotasFiscaisSaída NFS ON NFS.Planílha = OSs.PlaService AND NFS.Status = 'A'
	                                    INNER JOIN RPS ON RPS.NumeroRPS = NFS.NúmeroNota AND RPS.SerieRPS = NFS.Série AND RPS.CodEmpresa = NFS.Empresa AND RPS.StatusRps = 'A'
	                                    OUTER APPLY (
			                                    SELECT
				                                    TOP 1
				                                    Série,
				                                    PlanílhaOS,
				                                    Status,
                                                    NúmeroNota
			                                    FROM OSEntregas
				                                    INNER JOIN NotasFiscaisSaída ON OSEntregas.PlanílhaEntrega = NotasFiscaisSaída.Planílha
				                                    WHERE OSEntregas.PlanílhaOS = OSs.Planílha AND NotasFiscaisSaída.Status = 'A'
				                                    ORDER BY PlanílhaEntrega DESC
		                                    ) AS OSsE
                                    WHERE OSs.Planílha = @Planilha";

                // The command still holds the parameters of its previous query, so they are
                // cleared before new ones are bound.
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = this.contaReceberPlanilha;

                using (DataTable dTable = new DataTable())
                {
                    dTable.Load(cmd.ExecuteReader());

                    // With several rows, the values from the last row are the ones that remain.
                    foreach (DataRow dRow in dTable.Rows)
                    {
                        this.numeroNota = Convert.ToInt64(Funcoes.DbNull(dRow, "NúmeroNota"));
                        this.codNFE = Convert.ToString(Funcoes.DbNull(dRow, "NumeroNFSe"));
                        this.serieNFE = Convert.ToString(Funcoes.DbNull(dRow, "Série"));
                    }
                }
            }
        }

        //Validação para adicionar recibo de locação caso tenha na conta.
        private void ValidacaoReciboLocacao(SqlCommand cmd)
        {
            // Runs only when a note number is known and the company's LocaçãoUsaContador setting
            // is true.
            if (!this.numeroNota.Equals(0) && Convert.ToBoolean(Funcoes.Pesquisa("LocaçãoUsaContador", "Empresas", $"CodEmpresa = {this.bolCodigoEmpresa}", false)))
            {
                cmd.CommandText = @"SELECT
	                                    NúmeroReciboLocação
                                    FROM NotasFiscaisSaída
	                                    WHERE NúmeroNota = @Nota AND Série = @Serie AND Empresa = @Empresa";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@Nota", SqlDbType.Int).Value = this.numeroNota;
                cmd.Parameters.Add("@Serie", SqlDbType.VarChar).Value = this.serieNFE;
                cmd.Parameters.Add("@Empresa", SqlDbType.Int).Value = this.bolCodigoEmpresa;

                using (DataTable dTable = new DataTable())
                {
                    dTable.Load(cmd.ExecuteReader());

                    foreach (DataRow dRow in dTable.Rows)
                    {
                        var recibo = Convert.ToInt64(Funcoes.DbNull(dRow, "NúmeroReciboLocação"));

                        // A nonzero receipt number replaces codNFE. When the note has a value, the
                        // label becomes "Ref NF:  / Rec Loc" (from the default title). When the
                        // note has no value, the label becomes "Rec Loc ".
                        if (!recibo.Equals(0))
                        {
                            this.codNFE = recibo.ToString();

                            if (!this.valorNotaNF.Equals(0))
                            {
                                this.tituloNFSe += " / Rec Loc";
                                // The early return leaves any further rows unread once a receipt
                                // has been combined with a valued note.
                                return;
                            }

                            this.tituloNFSe = "Rec Loc ";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks for NFSe numbers of receivables grouped under this planilha. The last row read
        /// wins, and the label changes to "NFe: " when that row carries a number.
        /// </summary>
        private void ValidacaoDuplicataAgrupada(SqlCommand cmd)
        {
            cmd.CommandText = @"SELECT
	                                NFS.Série, RPS.NumeroNFSe
                                FROM ContasReceberAgrupadas CRA
                                INNER JOIN NotasFiscaisSaída NFS ON NFS.Planílha = CRA.Planílha AND Status = 'A'
                                INNER JOIN RPS ON RPS.NumeroRPS = NFS.NúmeroNota AND RPS.SerieRPS = NFS.Série AND RPS.CodEmpresa = NFS.Empresa AND RPS.StatusRps = 'A'
	                                WHERE CRA.DuplAgrupada = @Planilha";

            cmd.Parameters.Clear();
            cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = this.contaReceberPlanilha;

            using (DataTable dTable = new DataTable())
            {
                dTable.Load(cmd.ExecuteReader());

                // A later row with an empty NumeroNFSe blanks codNFE again, but a label already
                // set stays. codNFE then falls back to bolNumero in ObterRefNF.
                foreach (DataRow dRow in dTable.Rows)
                {
                    this.codNFE = Convert.ToString(Funcoes.DbNull(dRow, "NumeroNFSe"));
                    this.serieNFE = Convert.ToString(Funcoes.DbNull(dRow, "Série"));

                    if (!string.IsNullOrEmpty(this.codNFE))
                    {
                        this.tituloNFSe = "NFe: ";
                    }
                }
            }
        }
        #endregion

        #region GerarBoletoBancarioComDados
        /// <summary>
        /// Runs the full pipeline for one slip: load by nosso número, client and bank, apply
        /// charges and bank formatting, then render. imprimirOriginal skips the late-charge update.
        /// </summary>
        public static string GerarBoletoBancarioComDados(string nossoNumero, int codCliente, int codBanco, bool gravaEventoPortal = false, bool imprimirOriginal = false)
        {
            Boleto dadosBoleto = ListaDadosBoleto(nossoNumero: nossoNumero, codCliente: codCliente, codBanco: codBanco);

            dadosBoleto = RetornaDadosDoBoletoBanco(dadosBoleto, original: imprimirOriginal);

            return GerarBoletoBancario(dadosBoleto, gravaEventoPortal, imprimirOriginal);
	    }
        #endregion

        #region GerarBoletoBancario
        /// <summary>
        /// Renders each boleto in IntegraDocs mode and pairs the resulting link or file name with
        /// its linha digitável.
        /// </summary>
        public static List<DocumentoCommandResult> GerarBoletoBancario(List<Boleto> dadosBoleto)
        {
            List<DocumentoCommandResult> boletosGerados = new List<DocumentoCommandResult>();

            dadosBoleto.ForEach(boleto =>
            {
                boletosGerados.Add(new DocumentoCommandResult
                {
                    Link = GerarBoletoBancario(boleto, integraDocs: true),
                    LinhaDigitavel = boleto.bolLinhaDigitavel,
                });
            });

            return boletosGerados;
        }

        /// <summary>
        /// Returns a file name, an external link or the renderer's output, depending on the bank
        /// code and the integraDocs flag. Any failure is rewrapped with this function's name.
        /// </summary>
        public static string GerarBoletoBancario(Boleto dadosBoleto, bool gravaEventoPortal = false, bool imprimirOriginal = false, bool integraDocs = false)
        {
            try
            {
                // In IntegraDocs mode, bank 900/950 slips are downloaded as a PDF into the
                // TempRelatorios folder under the application root. Only the file name is
                // returned, and an empty link raises an error.
                if ((Convert.ToInt32(dadosBoleto.cedBanco).Equals(900) || Convert.ToInt32(dadosBoleto.cedBanco).Equals(950)) && integraDocs)
                {
                    //Valida se o boleto Inside foi gerado.
                    if (string.IsNullOrEmpty(dadosBoleto.linkBoletoInside))
                        throw new NullReferenceException("Boleto Inside não foi gerado.");

                    // Example name: "boleto-05031214301-IntegraDocs.pdf"-style text built from the
                    // current time (12-hour clock) and the document number.
                    var nomeArquivo = $"boleto-{DateTime.Now.ToString("ddMMyyyyhhmmss")}-{dadosBoleto.bolNumeroDocumento}-IntegraDocs.pdf";

                    //Realizar download do Boleto Inside.
                    WebApiServiceMobile.Models.Funcoes.DownloadFile(dadosBoleto.linkBoletoInside, $"{HttpContext.Current.Server.MapPath("~")}\\TempRelatorios\\", nomeArquivo);

                    return nomeArquivo;
                }

                // Outside IntegraDocs mode, banks 900/950 return the stored link unchanged, and no
                // portal event is recorded.
                if (Convert.ToInt32(dadosBoleto.cedBanco).Equals(900) || Convert.ToInt32(dadosBoleto.cedBanco).Equals(950))
                {
                    return RetornaDadosInboleto(dadosBoleto, Convert.ToInt32(dadosBoleto.cedCodigoDoCliente)).linkBoleto;

                }
                else
                {
                    // For locally rendered banks, the portal event is recorded before rendering,
                    // and only when the caller asks for it.
                    if (gravaEventoPortal)
                        global::ContasReceber.GravaEventoPortal(dadosBoleto, false);

                    // bolTipo "Fatura2" selects the alternative layout; every other type uses the
                    // individual slip.
                    if (dadosBoleto.bolTipo == "Fatura2")
                        return GerarBoletos.MontarBoletoFatura2(dadosBoleto);

                    return GerarBoletos.MontarBoletoIndividual(dadosBoleto);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("\nFunction: gerarBoletoBancario." +
                                    "\nMessage: " + ex.Message +
                                    "\nSource: " + ex.Source);
            }
        }

        /// <summary>
        /// Wraps the link already on the Boleto in a successful result. No external call is made
        /// here.
        /// </summary>
        public static InBoleto.InBoletoResult RetornaDadosInboleto(Boleto dadosBoleto, int codCliente)
        {
            InBoleto.InBoletoResult response = new InBoleto.InBoletoResult();

            response.success = true;
            response.linkBoleto = dadosBoleto.linkBoletoInside;

            return response;
        }

        /// <summary>
        /// Registers the slip through InBoleto and, on success, stores the returned link, due date,
        /// late charge and nosso número, then records a portal event.
        /// </summary>
        public static InBoleto.InBoletoResult AtualizaInboleto(int codCliente, Boleto dadosBoleto)
        {
            var item = InBoleto.PreencheObjeto(codCliente, dadosBoleto);

            //Foi solicitado ser adicionado 3 dias a mais na data para o boleto(Inside).
            item.vencimento = item.vencimento.AddDays(3);

            // The document number must parse as an integer, because it identifies the receivable
            // both here and when the data is saved.
            var response = InBoleto.Pagar(item, Convert.ToInt32(dadosBoleto.bolNumeroDocumento));

            if (response.success)
            {
                // The fixed host prefix is removed before saving, so the stored link is relative.
                // RetornaLinkBoletoAsync and CriarBoleto add the host back when reading.
                response.linkBoleto = response.linkBoleto.Replace("https://contaderecebimento.com.br", "");

                //Atualiza dados gerados na InBoleto.

                InBoleto.AtualizaDadosInBoleto(response, Convert.ToInt32(dadosBoleto.bolNumeroDocumento), item.vencimento, dadosBoleto.vValorJurosBoleto);

                // Updates the in-memory nosso número so that GravaEventoPortal records the newly
                // issued one.
                dadosBoleto.bolNossoNumero = response.nossoNumero.ToString();

                global::ContasReceber.GravaEventoPortal(dadosBoleto, true);
            }

            return response;
        }
        #endregion

        #region RetornaLinhaDigitavel
        /// <summary>
        /// Loads one slip and runs the bank processing, which includes the late-charge update, and
        /// returns only its linha digitável.
        /// </summary>
        public string RetornaLinhaDigitavel(string nossoNumero, int codCliente, int codBanco)
        {
            Boleto boletoInfo = ListaDadosBoleto(nossoNumero: nossoNumero, codCliente: codCliente, codBanco: codBanco);

            boletoInfo = RetornaDadosDoBoletoBanco(boletoInfo);

            return boletoInfo.bolLinhaDigitavel;
        }
        #endregion

        #region RetornaDadosBoletoBanco
        /// <summary>
        /// Processes every boleto with validarCampos set, so any bank other than 900/950 throws
        /// when its linha digitável is empty.
        /// </summary>
        public static List<Boleto> RetornaDadosDoBoletoBanco(List<Boleto> dadosBoleto)
        {
            List<Boleto> boletos = new List<Boleto>();

            dadosBoleto.ForEach(boleto =>
            {
                boletos.Add(RetornaDadosDoBoletoBanco(boleto, validarCampos: true));
            });

            return boletos;
        }

        /// <summary>
        /// Mutates and returns the same Boleto. Late charges come first, then the bank-specific
        /// formatting, then the check digit. original=true leaves the value without late charges.
        /// </summary>
        public static Boleto RetornaDadosDoBoletoBanco(Boleto dadosBoleto, bool original = false, bool validarCampos = false)
        {
            try
            {
                // Atualiza dados do boleto caso ele esteja vencido na data de hoje
                if (!dadosBoleto.cedBanco.Equals("950"))
                {
                    dadosBoleto.AtualizaBoletoVencido(Convert.ToInt32(dadosBoleto.cedBanco), original);
                }

                // Each bank case formats its fields and then jumps to "900", where validation and
                // the bank check digit are shared. Codes not listed here go to default, which only
                // validates.
                switch (dadosBoleto.cedBanco.PadLeft(3, '0'))
                {
                    case "001":
                        dadosBoleto = BancoDoBrasil.GerarBoletoBancoDoBrasil(dadosBoleto);
                        goto case "900"; //goto necessario para ir no case desejado. case 900 sem goto será executado nesse bloco por default.

                    case "003":
                        dadosBoleto = BancoDaAmazonia.GerarBoletoBancoDaAmazonia(dadosBoleto);
                        goto case "900";

                    case "004":
                        dadosBoleto = BancoDoNordeste.GerarBoletoBancoDoNordeste(dadosBoleto);
                        goto case "900";

                    case "021":
                        dadosBoleto = Models.Bancos.Banestes.GerarBoletoBanestes(dadosBoleto);
                        goto case "900";

                    case "033":
                        dadosBoleto = Santander.GerarBoletoSantander(dadosBoleto);
                        goto case "900";

                    case "041":
                        dadosBoleto = Banrisul.GeraBoletoBanrisul(dadosBoleto);
                        goto case "900";

                    case "070":
                        dadosBoleto = Models.Bancos.BancoDeBrasilia.GerarBoletoBancoBrasilia(dadosBoleto);
                        goto case "900";

                    case "085":
                        dadosBoleto = Models.Bancos.Ailos.GerarBoleto(dadosBoleto);
                        goto case "900";

                    case "098":
                    case "097":
                        dadosBoleto = CrediSis.GerarBoletoCrediSis(dadosBoleto);
                        goto case "900";

                    case "104":
                        // An empty carteira defaults to "14" before the free field and the labels
                        // are built.
                        if (String.IsNullOrEmpty(dadosBoleto.cedCarteira)) dadosBoleto.cedCarteira = "14";

                        // Formats with two decimals and strips both separators, so either culture
                        // gives digits only. For example, 1234.5 gives "123450", padded to
                        // "0000123450".
                        dadosBoleto.vValorFormatado = String.Format("{0:N2}", dadosBoleto.bolValor).Replace(",", "").Replace(".", "").PadLeft(10, '0');
                        // The factor and the free field must exist before anything uses them;
                        // GeraCampoLivre also pads bolNossoNumero to 17 digits when the convênio
                        // is "1".
                        dadosBoleto.GeraFatorVencimento();
                        dadosBoleto.GeraCampoLivre();

                        // With a convênio, the account is shown as AAAA/CCCCCC-D and the carteira
                        // becomes "RG" when it starts with '1', otherwise "SR".
                        if (dadosBoleto.cedConvenio != "0" && dadosBoleto.cedConvenio != "")
                        {
                            dadosBoleto.bolAgenciaCodigoCedente = dadosBoleto.cedAgencia.PadLeft(4, '0') + "/" +
                                                                  dadosBoleto.cedConta.PadLeft(6, '0') + "-" +
                                                                  dadosBoleto.cedContaDigitoCEF.PadLeft(1, '0');
                            dadosBoleto.cedCarteira = (dadosBoleto.cedCarteira.Substring(0, 1) == "1" ? "RG" : "SR");
                        }
                        else
                        {
                            // Without a convênio, the layout is AAAA.CCC.CCCCCCCC-D, using the
                            // cobradora code. The null checks below only matter when those fields
                            // were never set.
                            dadosBoleto.bolAgenciaCodigoCedente = dadosBoleto.cedAgencia.PadLeft(4, '0') + "." +
                                                                  dadosBoleto.cedCobradora.PadLeft(3, '0') + "." +
                                                                  dadosBoleto.cedConta.PadLeft(8, '0') + "-" +
                                                                  dadosBoleto.cedContaDigitoCEF.PadLeft(1, '0');
                            if (dadosBoleto.cedConvenio == null) dadosBoleto.cedConvenio = "0";
                            if (dadosBoleto.cedCarteira == null) dadosBoleto.cedCarteira = "14";

                            if (dadosBoleto.cedConvenio != "0")
                                dadosBoleto.cedCarteira = (dadosBoleto.cedCarteira.Substring(0, 1) == "1" || dadosBoleto.cedCarteira == "01" ? "RG" : "SR");
                        }

                        // An 11-character number becomes "0123456789-0". Other lengths are split
                        // after 17 characters, which needs at least 17 characters or Substring
                        // throws.
                        if (dadosBoleto.bolNossoNumero.Trim().Length == 11)
                            dadosBoleto.bolNossoNumero = dadosBoleto.bolNossoNumero.Substring(0, 10) + "-" + dadosBoleto.bolNossoNumero.Substring(10);
                        else
                            dadosBoleto.bolNossoNumero = dadosBoleto.bolNossoNumero.Substring(0, 2) + dadosBoleto.bolNossoNumero.Substring(2, 15) + "-" + dadosBoleto.bolNossoNumero.Substring(17);

                        goto case "900";

                    case "237":
                        dadosBoleto = Bradesco.GerarBoletoBradesco(dadosBoleto);
                        goto case "900";

                    case "422":

                        // Adds a hyphen before the last character unless there is already one:
                        // "123456789" becomes "12345678-9".
                        if (dadosBoleto.bolNossoNumero.IndexOf('-') < 0)
                            dadosBoleto.bolNossoNumero = dadosBoleto.bolNossoNumero.Insert(dadosBoleto.bolNossoNumero.Length - 1, "-");

                        dadosBoleto.bolNumeroDocumento.PadLeft(10, '0');
                        // This bank gets a fixed check digit here. The shared "900" step then
                        // recomputes cedDigitoBanco with geraDigitoBanco.
                        dadosBoleto.cedDigitoBanco = "7";
                        // Agency and agency digit are joined and padded to 5 characters:
                        // "1234"+"5" gives "12345/00001234-6" with account "1234" and digit "6".
                        dadosBoleto.bolAgenciaCodigoCedente = (dadosBoleto.cedAgencia + dadosBoleto.cedAgenciaDigito).PadLeft(5, '0') + "/" +
                                                              dadosBoleto.cedConta.PadLeft(8, '0') + "-" +
                                                              dadosBoleto.cedContaDigitoCEF;
                        goto case "900";

                    case "341":
                        dadosBoleto = Itau.GerarBoletoItau(dadosBoleto);
                        goto case "900";
                    case "356":
                        dadosBoleto = Santander.GerarBoletoSantander(dadosBoleto);
                        goto case "900";

                    case "748":
                        dadosBoleto = Sicredi.GerarBoletoSicredi(dadosBoleto);
                        goto case "900";
                    case "756":
                        dadosBoleto = Sicoob.GerarBoletoSicoob(dadosBoleto);
                        // This value is also overwritten by geraDigitoBanco in the shared step.
                        dadosBoleto.cedDigitoBanco = "0";
                        goto case "900";

                    case "399":
                        dadosBoleto = Hsbc.GerarBoletoHsbc(dadosBoleto);
                        goto case "900";

                    case "084":
                        // The following cases use AcertoDG to fix the nosso número length. Direcao
                        // 1 left-pads with '0' and 0 right-pads, and longer values are cut to size
                        // before the check digit is split off.
                        dadosBoleto.cedCarteira = dadosBoleto.cedCarteira.PadLeft(2, '0');
                        // "12345" is left-padded to 12 as "000000012345", then shown as
                        // "00000001234 - 5".
                        dadosBoleto.bolNossoNumero = AcertoDG(dadosBoleto.bolNossoNumero, "0", 1, 12);
                        dadosBoleto.bolNossoNumero = dadosBoleto.bolNossoNumero.Substring(0, 11) + " - " + dadosBoleto.bolNossoNumero.Substring(11, 1);
                        goto case "900";
                    case "133":
                        dadosBoleto.cedCarteira = dadosBoleto.cedCarteira.PadLeft(2, '0');

                        dadosBoleto.bolNossoNumero = AcertoDG(dadosBoleto.bolNossoNumero, "0", 1, 12);
                        // Prefixes the padded carteira: carteira "1" and number "12345" give
                        // "01/00000001234-5".
                        dadosBoleto.bolNossoNumero = dadosBoleto.cedCarteira + "/" + dadosBoleto.bolNossoNumero.Substring(0, 11) + "-" +
                                 dadosBoleto.bolNossoNumero.Substring(11, 1);
                        goto case "900";

                    case "091":
                        dadosBoleto.cedCarteira = dadosBoleto.cedCarteira.PadLeft(2, '0');
                        // Pads to 11 on the left and then applies AcertoDG with right padding,
                        // which only trims anything over 11 characters.
                        dadosBoleto.bolNossoNumero = AcertoDG(dadosBoleto.bolNossoNumero.PadLeft(11, '0'), "0", 0, 11);
                        dadosBoleto.bolNossoNumero = (dadosBoleto.bolNossoNumero.Substring(0, 10) + " - " + dadosBoleto.bolNossoNumero.Substring(dadosBoleto.bolNossoNumero.Length - 1));
                        goto case "900";

                    case "208":
                        dadosBoleto.cedCarteira = dadosBoleto.cedCarteira.PadLeft(2, '0');
                        dadosBoleto.bolNossoNumero = AcertoDG(dadosBoleto.bolNossoNumero.PadLeft(12, '0'), "0", 0, 12);
                        dadosBoleto.bolNossoNumero = (dadosBoleto.bolNossoNumero.Substring(0, 11) + " - " + dadosBoleto.bolNossoNumero.Substring(dadosBoleto.bolNossoNumero.Length - 1));
                        goto case "900";

                    case "604":
                        dadosBoleto.cedCarteira = dadosBoleto.cedCarteira.PadLeft(3, '0');
                        dadosBoleto.bolNossoNumero = AcertoDG(dadosBoleto.bolNossoNumero, "0", 1, 11);
                        // Uses bolAgencia, not cedAgencia, as the prefix before the fixed "/121/"
                        // segment.
                        dadosBoleto.bolNossoNumero = dadosBoleto.bolAgencia + "/121/" + dadosBoleto.bolNossoNumero.Substring(0, 10) + " - " +
                                                     dadosBoleto.bolNossoNumero.Substring(dadosBoleto.bolNossoNumero.Length - 1);
                        goto case "900";

                    case "099":
                        dadosBoleto.cedCarteira = "09";
                        dadosBoleto.bolNossoNumero = AcertoDG(dadosBoleto.bolNossoNumero, "0", 1, 12);
                        dadosBoleto.bolNossoNumero = dadosBoleto.bolNossoNumero.Substring(0, 11) + " - " +
                                                     dadosBoleto.bolNossoNumero.Substring(dadosBoleto.bolNossoNumero.Length - 1);
                        goto case "900";

                    case "246":
                        dadosBoleto.cedCarteira = "110";
                        dadosBoleto.bolNossoNumero = AcertoDG(dadosBoleto.bolNossoNumero, "0", 1, 11);
                        // The first assignment is overwritten by the next line, which slices the
                        // already-prefixed text.
                        dadosBoleto.bolNossoNumero = dadosBoleto.cedAgencia + "/110/" + dadosBoleto.bolNossoNumero;
                        dadosBoleto.bolNossoNumero = dadosBoleto.cedAgencia + "/110/" + dadosBoleto.bolNossoNumero.Substring(0, 10) + "-" +
                                                     dadosBoleto.bolNossoNumero.Substring(dadosBoleto.bolNossoNumero.Length - 1);
                        goto case "900";

                    case "136":
                        dadosBoleto.cedCarteira = "021";
                        dadosBoleto.bolNossoNumero = "021/" + dadosBoleto.bolNossoNumero.Substring(0, 10) + "-" + dadosBoleto.bolNossoNumero.Substring(dadosBoleto.bolNossoNumero.Length - 1);
                        goto case "900";

                    case "336":
                        // Only padding/trimming to 10 digits; no separator or prefix is added.
                        dadosBoleto.bolNossoNumero = AcertoDG(dadosBoleto.bolNossoNumero.PadLeft(10, '0'), "0", 0, 10);
                        goto case "900";

                    // The shared tail for every listed bank. Validation applies only when
                    // requested, and never to 900/950.
                    case "900":
                    case "950":
                        if (validarCampos && !dadosBoleto.cedBanco.PadLeft(3,'0').Equals("900") && !dadosBoleto.cedBanco.PadLeft(3, '0').Equals("950"))
                            ValidaDadosBoleto(dadosBoleto);

                        // gera digito verificador do banco
                        if (dadosBoleto.cedBanco.PadLeft(3, '0').Equals("748") || dadosBoleto.cedBanco.PadLeft(3, '0').Equals("099"))
                            dadosBoleto.cedDigitoBanco = "X";
                        else if (dadosBoleto.cedBanco.PadLeft(3, '0').Equals("085"))
                            dadosBoleto.cedDigitoBanco = "1";
                        else if (dadosBoleto.cedBanco.PadLeft(3, '0').Equals("098"))
                        {
                            // cedBanco itself changes here, so later code sees "097" for slips
                            // that arrived as "098".
                            dadosBoleto.cedBanco = "097";
                            dadosBoleto.cedDigitoBanco = "3";
                        }
                        else
                            dadosBoleto.cedDigitoBanco = geraDigitoBanco(dadosBoleto.cedBanco);

                        return dadosBoleto;

                    // Banks not listed get no formatting and no check digit, and are always
                    // validated, whatever the validarCampos flag.
                    default:
                        ValidaDadosBoleto(dadosBoleto);
                        return dadosBoleto;
                }
            }
            catch (Exception ex)
            {
                // The prefix and the inner message are joined with no separator.
                throw new Exception("retornaDadosDoBoleto" + ex.Message);
            }
        }

        /// <summary>
        /// Forces Texto to exactly Tamanho characters: it cuts longer text, pads with Caracter on
        /// the right when Direcao is 0 and on the left otherwise, and uppercases unless NaoUCASE.
        /// Example: ("123", "0", 1, 5) gives "00123".
        /// </summary>
        public static string AcertoDG(string Texto, string Caracter, byte Direcao, int Tamanho, bool NaoUCASE = false)
        {
            if (Texto.Length >= Tamanho)
                Texto = Texto.Substring(0, Tamanho);
            while (Texto.Length < Tamanho)
            {
                if (Direcao == 0) Texto = Texto + Caracter;
                else Texto = Caracter + Texto;
            }
            if (NaoUCASE) return Texto;
            return Texto.ToUpper();
        }

        /// <summary>
        /// Modulo-11 digit with weights 2 to 9 from the rightmost digit, cycling back to 2.
        /// Remainders 0 and 1 give 0. Example "341": 1×2 + 4×3 + 3×4 = 26, 26 mod 11 = 4, digit
        /// 11−4 = 7. For "001": total 2, giving 9.
        /// </summary>
        private static string geraDigitoBanco(string campo)
        {
            int nCont = campo.Length;
            int nVezes = 2;
            int nTotal = 0;
            while (nCont > 0)
            {
                nTotal = nTotal + ((Convert.ToInt16(campo.Substring(nCont - 1, 1))) * nVezes);
                nCont = nCont - 1;
                nVezes = nVezes + 1;
                if (nVezes == 10) nVezes = 2;
            }
            int nT = nTotal / 11;
            int nTT = nTotal - (nT * 11);
            int nDigito;
            if ((nTT == 0) || (nTT == 1))
            {
                nDigito = 0;
            }
            else
            {
                nDigito = 11 - nTT;
            }
            return nDigito.ToString();
        }

        /// <summary>
        /// The only check is that a linha digitável is already present. An empty value raises
        /// NullReferenceException with the note number.
        /// </summary>
        private static void ValidaDadosBoleto(Boleto dadosBoleto)
        {
            if (dadosBoleto.bolLinhaDigitavel.Equals(string.Empty))
                throw new NullReferenceException($"Não tem boleto gerado para essa nota {dadosBoleto.numeroNota}");
        }

        #endregion

        #region Metodos Auxiliares

        /// <summary>
        /// Decides whether an overdue slip really owes charges. The due date moves forward past
        /// holidays between it and today, and past weekend days while the remaining gap is under 7
        /// days, and charges apply only if today is still after that moved date.
        /// </summary>
        private static bool AdicionaAcrescimo(DateTime dataVencimento, DateTime dataAtual, int intervaloDiasVencimento)
        {
            try
            {
                List<DateTime> dataFechamentoPortal = new List<DateTime>();

                #region Consulta Dia de Fechamento no Portal

                using (SqlConnection cnFuncionario = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cnFuncionario.Open();

                    // Holidays are loaded for the full span from the due date to today and matched
                    // later by exact DateTime equality.
                    using (SqlCommand cmFuncionario = new SqlCommand("SELECT * FROM Feriados WHERE Data BETWEEN @dataInicial AND @dataFinal", cnFuncionario))
                    {
                        cmFuncionario.Parameters.Add("@dataInicial", SqlDbType.DateTime).Value = dataVencimento;
                        cmFuncionario.Parameters.Add("@dataFinal", SqlDbType.DateTime).Value = dataAtual;

                        using (SqlDataReader drFuncionario = cmFuncionario.ExecuteReader())
                        {
                            #region While
                            while (drFuncionario.Read())
                            {
                                dataFechamentoPortal.Add(Convert.ToDateTime(drFuncionario["Data"]));
                            }
                            #endregion
                        }

                        // Example: due on Saturday, checked on Monday with a gap of 2. Saturday
                        // moves to Sunday (gap 1), then Sunday moves to Monday (gap 0). If Monday
                        // is not a holiday, today is not after Monday, so the method returns false
                        // and nothing is charged.
                        while (((int)dataVencimento.DayOfWeek == 6 && intervaloDiasVencimento < 7) || ((int)dataVencimento.DayOfWeek == 0 && intervaloDiasVencimento < 7) || dataFechamentoPortal.Contains(dataVencimento))
                        {
                            dataVencimento = dataVencimento.AddDays(1);
                            intervaloDiasVencimento = (dataAtual - dataVencimento).Days;
                        }
                    }
                }
                #endregion

                // Strict comparison, so a due date that moves onto today means no charge.
                return dataAtual > dataVencimento;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Mutates bolValor in place: it adds late charges to overdue slips unless original is
        /// requested, then the tariff. Bank 900 slips that are not yet due, or original prints,
        /// only set vReimprimeInBoleto and return without the tariff.
        /// </summary>
        public void AtualizaBoletoVencido(int codBanco, Boolean original)
        {
            // Stores the pre-charge value in a static field of GerarBoletos. The field is shared
            // by every call, so concurrent requests overwrite each other's value.
            GerarBoletos.valorOriginal = this.bolValor;

            DateTime dataHoje = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

            if ((this.bolDataVencimento > dataHoje || original) && codBanco == 900)
            {
                vReimprimeInBoleto = true;
                return;
            }

            if (!original)
            {
                // The bank 900 check here ignores both the due date and bolNaoAtualizaPortal.
                // Every other bank needs a past due date with updating allowed.
                if ((this.bolDataVencimento < dataHoje && !this.bolNaoAtualizaPortal) || codBanco == 900)
                {
                    // For bank 237, a nonzero UsaMittu on the company/payment-form setup hands the
                    // update to Mittu.AtualizaBoletoMittu and returns, skipping the tariff step.
                    if (codBanco == 237
                        && Convert.ToInt32(Funcoes.Pesquisa("UsaMittu", "BancosEmpresa", 
                                                    "FormaPagamento = " + codFormaPagamento + " AND Empresa = " +
                                                    bolCodigoEmpresa, false)) != 0)
                    {
                        Models.Bancos.Mittu.AtualizaBoletoMittu(this);
                        return;
                    }
                    else
                    {
                        TimeSpan diferencaTotal = dataHoje - this.bolDataVencimento;

                        if (AdicionaAcrescimo(this.bolDataVencimento, dataHoje, diferencaTotal.Days))
                        {
                            int intervaloDiasVencimento = diferencaTotal.Days;

                            // Checked on a Sunday or Saturday, the counted days shrink by 2 or 1,
                            // and the stored due date is pushed forward.
                            if ((int)dataHoje.DayOfWeek == 0)
                            {
                                intervaloDiasVencimento = intervaloDiasVencimento - 2;
                                bolDataVencimento = bolDataVencimento.AddDays(1);
                            }
                            else if (dataHoje.DayOfWeek == DayOfWeek.Saturday)
                            {
                                intervaloDiasVencimento = intervaloDiasVencimento - 1;
                                bolDataVencimento = bolDataVencimento.AddDays(2);
                            }

                            // The fine is taken once and the daily interest is rounded before it
                            // is multiplied. Example: value 100.00, fine 2%, interest 0.033% per
                            // day, 10 days gives 2.00 + 0.03×10 = 2.30, and the new value is
                            // 102.30.
                            vValorJurosBoleto = Math.Round((this.bolValor * this.bolMulta) / 100, 2) + Math.Round((this.bolValor * this.bolJuros) / 100, 2) * intervaloDiasVencimento;
                            this.bolValor += vValorJurosBoleto;
                        }
                    }
                }
            }

            // The tariff is added after any charges, so it is never itself subject to interest.
            if (!this.bolTaxaBoleto)
            {
                this.bolValor += this.bolTarifa;
            }
        }

        
        /// <summary>
        /// Computes the same updated value as AtualizaBoletoVencido without a Boleto. Fine and
        /// interest come from the unit's duplicate settings, and nothing is stored.
        /// </summary>
        public static decimal RetornaValorAtualizado(DateTime vencimento, decimal valorOriginal, int unidade, bool taxaBoleto, decimal tarifa)
        {
            vencimento = Funcoes.TruncarDateTime(vencimento, true);
            DateTime hoje = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            decimal valorAtualizado = valorOriginal;
            if (vencimento < hoje)
            {
                decimal valorJurosBoleto = 0;
                TimeSpan diferencaTotal = hoje - vencimento;
                // Uses the same holiday/weekend rule, so a slip that was due on a weekend and is
                // paid on the next business day gets no charge.
                if (AdicionaAcrescimo(vencimento, hoje, diferencaTotal.Days))
                {
                    int intervaloDiasVencimento = diferencaTotal.Days;
                    if ((int)hoje.DayOfWeek == 0)
                        intervaloDiasVencimento = intervaloDiasVencimento - 2;
                    else if (hoje.DayOfWeek == DayOfWeek.Saturday) intervaloDiasVencimento = intervaloDiasVencimento - 1;
                    decimal multa = Models.V2.Unidade.BuscarMultaDuplicata(unidade);
                    decimal mora = Models.V2.Unidade.BuscarMoraDuplicata(unidade);
                    // Same formula as in AtualizaBoletoVencido: a one-time fine plus rounded daily
                    // interest multiplied by the adjusted day count.
                    valorJurosBoleto = Math.Round((valorOriginal * multa) / 100, 2) + Math.Round((valorOriginal * mora) / 100, 2) * intervaloDiasVencimento;
                    valorAtualizado += valorJurosBoleto;
                }
            }
            if (!taxaBoleto) valorAtualizado += tarifa;
            return valorAtualizado;
        }

        /// <summary>
        /// Builds the barcode digits as bank + currency digit "9" + due-date factor + 10-digit
        /// amount + free field, and inserts the check digit after the first four characters. With
        /// inputs of 3, 4, 10 and 25 characters, the result is 44 digits.
        /// </summary>
        private void MontaCodigoBarras(string banco, string campoLivre, string fatorVencimento, string valorFormatado)
        {
            try
            {
                string CodigoDeBarras = banco + "9" + fatorVencimento + valorFormatado + campoLivre;
                // The digit is computed over the 43 characters before it is inserted, so it covers
                // every other position.
                CodigoDeBarras = CodigoDeBarras.Substring(0, 4) + ModuloDVCodigoBarras(CodigoDeBarras) + CodigoDeBarras.Substring(4);
                bolCodigoDeBarras = CodigoDeBarras;
            }
            catch (Exception ex)
            {
                throw new Exception("Function: montaCodigoBarras." +
                                    "\nMessage: " + ex.Message +
                                    "\nSource: " + ex.Source);
            }
        }

        /// <summary>
        /// Modulo-11 with weights 2 to 9 from the right. Results of 0, 1, 10 or 11 become 1.
        /// Example: a sum of 22 gives remainder 0, then 11, then 1.
        /// </summary>
        public static int ModuloDVCodigoBarras(string campo)
        {
            try
            {
                int cProdutos = 0;
                int cMultiplicador = 2;
                int calculoDV;

                for (int i = campo.Length - 1; i >= 0; i--)
                {
                    cProdutos = cProdutos + (Convert.ToInt32(campo.Substring(i, 1)) * cMultiplicador);
                    cMultiplicador++;
                    if (cMultiplicador == 10) cMultiplicador = 2;
                }

                calculoDV = 11 - (Convert.ToInt32(cProdutos % 11));

                if (calculoDV == 0 || calculoDV == 1 || calculoDV > 9) calculoDV = 1;
                return calculoDV;
            }
            catch (Exception ex)
            {
                throw new Exception("\nFunction: modulo11T." +
                                    "\nMessage: " + ex.Message +
                                    "\nSource: " + ex.Source);
            }
        }

        /// <summary>
        /// Only bank code 104 builds a free field here; for any other code, vCampoLivre is left
        /// unchanged.
        /// </summary>
        public void GeraCampoLivre()
        {
            try
            {
                string codBanco = cedBanco.PadLeft(3, '0');
                if (codBanco == "104")
                {
                    if (cedConvenio == "1")
                    {
                        // Convênio "1" pads the number to 17 and interleaves it with the account:
                        // account(6) + account digit(1) + chars 2–4 + char 0 + chars 5–7 + char 1
                        // + chars 8–16 gives 24 digits, plus its check digit makes 25.
                        bolNossoNumero = bolNossoNumero.PadLeft(17, '0');
                        vCampoLivre = cedConta.PadLeft(6, '0') + cedContaDigitoCEF.PadLeft(1, '0') +
                                      bolNossoNumero.Substring(2, 3) + bolNossoNumero.Substring(0, 1) +
                                      bolNossoNumero.Substring(5, 3) + bolNossoNumero.Substring(1, 1) +
                                      bolNossoNumero.Substring(8, 9);
                        GeraDVCampoLivre();
                        vCampoLivre = vCampoLivre + vDVCampoLivre;
                    }
                    else
                    {
                        // Without convênio "1", this builds 10 digits of nosso número + agency(4)
                        // + cobradora(3) + account(8), which totals 25 digits with no check digit.
                        // It needs at least 10 characters in bolNossoNumero.
                        vCampoLivre = bolNossoNumero.Substring(0, 10) + cedAgencia.PadLeft(4, '0') +
                                      cedCobradora.PadLeft(3, '0') + cedConta.PadLeft(8, '0');
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("\nFunction: montaCampoLivre." +
                                    "\nMessage: " + ex.Message +
                                    "\nSource: " + ex.Source);
            }
        }

        /// <summary>
        /// Modulo-11 over vCampoLivre with weights 2 to 9 from the right. Results above 9 become 0.
        /// Examples: sum 5 gives 6, and sum 22 gives 11, which becomes 0.
        /// </summary>
        public void GeraDVCampoLivre()
        {
            try
            {
                int cont1 = 2;
                int cont2 = 0;
                int cont3 = 0;
                for (int i = vCampoLivre.Length - 1; i >= 0; i--)
                {
                    cont2 = cont2 + (Convert.ToInt32(vCampoLivre.Substring(i, 1)) * cont1);
                    cont1 = cont1 + 1;
                    if (cont1 == 10) cont1 = 2;
                }
                if (cont2 < 11)
                    cont3 = 11 - cont2;
                else
                    cont3 = 11 - (cont2 % 11);

                if (cont3 > 9) cont3 = 0;
                vDVCampoLivre = cont3.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("\nFunction: geraDVCampoLivre." +
                                    "\nMessage: " + ex.Message +
                                    "\nSource: " + ex.Source);
            }
        }
        
        /// <summary>
        /// Counts whole days from a fixed base date to the due date. Past 9999, the value wraps
        /// into 1000–9999 via (d−1000) mod 9000 + 1000, so day 10000 gives 1000 and 10001 gives
        /// 1001.
        /// </summary>
        public void GeraFatorVencimento()
        {
            try
            {
                var difData = (this.bolDataVencimento - Convert.ToDateTime("07/10/1997"));
                vFatorVencimento = Convert.ToString(difData.TotalDays > 9999 ? (difData.TotalDays - 1000) % 9000 + 1000 : difData.TotalDays);
            }
            catch (Exception ex)
            {
                throw new Exception("\nFunction: geraFatorVencimento." +
                                    "\nMessage: " + ex.Message +
                                    "\nSource: " + ex.Source);
            }
        }
     
        /// <summary>
        /// The same modulo-11 rule as ModuloDVCodigoBarras, returned as text; results of 0, 1 or
        /// above 9 become "1".
        /// </summary>
        public string Modulo11(string campo)
        {
            try
            {
                int cont1 = 2;
                int cont2 = 0;
                int cont3;

                for (int i = campo.Length - 1; i >= 0; i--)
                {
                    cont2 = cont2 + (Convert.ToInt32(campo.Substring(i, 1)) * cont1);
                    cont1 = cont1 + 1;
                    if (cont1 == 10) cont1 = 2;
                }

                cont3 = 11 - (cont2 % 11);

                if (cont3 == 0 || cont3 == 1 || cont3 > 9) cont3 = 1;
                return cont3.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("\nFunction: modulo11." +
                                    "\nMessage: " + ex.Message +
                                    "\nSource: " + ex.Source);
            }
        }

        /// <summary>
        /// Modulo-10 with alternating weights 2 and 1 from the right. Two-digit products are summed
        /// digit by digit. Example "47": 7×2 = 14 gives 1+4 = 5, plus 4×1 = 4, a sum of 9, so the
        /// digit is 10−9 = 1. A sum ending in 0 gives 0.
        /// </summary>
        public string Modulo10(string campo)
        {
            try
            {
                int cont1 = 2;
                int cont2 = 0;
                int cont3 = 0;
                Int32 prod;

                for (int i = campo.Length - 1; i >= 0; i--)
                {
                    prod = (Convert.ToInt32(campo.Substring(i, 1)) * cont1);
                    if (prod.ToString().Length == 2)
                    {
                        prod = (Convert.ToInt32(prod.ToString().Substring(0, 1)) + Convert.ToInt32(prod.ToString().Substring(1, 1)));
                    }
                    cont2 = cont2 + prod;
                    if (cont1 == 2)
                        cont1 = 1;
                    else
                        cont1 = 2;
                }

                cont3 = 10 - (cont2 % 10);
                if ((cont2 % 10) == 0) cont3 = 0;
                return cont3.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("\nFunction: modulo10." +
                                    "\nMessage: " + ex.Message +
                                    "\nSource: " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the stored slip link for a nosso número, client and bank, or an empty string
        /// when nothing matches or the link is empty.
        /// </summary>
        public static async Task<string> RetornaLinkBoletoAsync(string nossoNumero, int codCliente, int codBanco)
        {
            try
            {
                string linkBoleto = string.Empty;

                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    await con.OpenAsync();

                    // BancosEmpresa is joined on company only, unlike SCRIPT_CONSULTA, so any of
                    // the company's bank setups with this code can match. Only the first row is
                    // read.
                    string script = @"SELECT c.LinkBoleto 
                                        FROM ContasReceber c
                                        INNER JOIN BancosEmpresa be ON (c.Empresa = be.Empresa) 
                                        WHERE NossoNumero = @NossoNumero AND c.Cliente = @Cliente AND be.CodBanco = @CodBanco";

                    using (SqlCommand cmd = new SqlCommand(script, con))
                    {
                        cmd.Parameters.Add("@NossoNumero", SqlDbType.Char).Value = nossoNumero;
                        cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = codCliente;
                        cmd.Parameters.Add("@CodBanco", SqlDbType.Char).Value = Convert.ToString(codBanco).PadLeft(3, '0');

                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {

                            // With no matching row, the empty string is returned, not an error.
                            if (!dr.HasRows || !await dr.ReadAsync())
                                return linkBoleto;

                            linkBoleto = Convert.ToString(Funcoes.DbNull(dr, "LinkBoleto")).Trim();

                            // A relative link gets the fixed host. Every non-empty link then gets
                            // a fixed query parameter appended with '&'.
                            linkBoleto = string.IsNullOrEmpty(linkBoleto) ? linkBoleto : (linkBoleto.IndexOf("http") != -1 ? linkBoleto : "https://contaderecebimento.com.br" + linkBoleto) + "&nunca_atualizar_boleto=1";

                            return linkBoleto;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are rewrapped under the label listaLinkBoleto with the original message
                // and source.
                throw new Exception("\nFunction: listaLinkBoleto." +
                                    "\nMessage: " + ex.Message +
                                    "\nSource: " + ex.Source);
            }
        }
        #endregion
        
    }
}
