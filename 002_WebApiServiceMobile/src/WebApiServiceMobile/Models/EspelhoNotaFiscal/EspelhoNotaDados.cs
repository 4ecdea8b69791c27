/*
 * Builds one printable view of a service invoice and its electronic counterpart, reading a single
 * row that joins the outgoing invoice, its RPS record, the issuing company, the client and the lot
 * submission, then filling an EspelhoNotaDados from it. ListarEspelhoNotaDados is the entry point.
 * It reads the row, derives retained and net amounts, chooses the tax incidence place and nature
 * of operation through fallback chains, and then runs further lookups on the same open connection:
 * municipal tax code, IBGE codes, descriptions, the tax transparency message and the list of
 * installments. The private helpers turn stored codes into fixed Portuguese descriptions.
 * TansparenciaTributaria reads a unit setting. BuscaCodMunicipioIBGE converts a city and state to
 * an IBGE code, or an IBGE code back to "CITY/UF".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.EspelhoNotaFiscal
{
    /// <summary>
    /// Carries every value shown on the invoice view, both as read from the database and as
    /// derived. Instances are normally created only by ListarEspelhoNotaDados, which also fills the
    /// private transparency fields that no other member exposes.
    /// </summary>
    public class EspelhoNotaDados
    {
        #region Propriedades
        public int Sequencia { get; set; }
        public string EmpresaRazaoSocial { get; set; }
        public string EmpresaFantasia { get; set; }
        public string EmpresaCodigo { get; set; }
        public string ClienteEmailCobranca { get; set; }
        /// <summary>
        /// Starts as an empty string instead of null, and the loader never assigns it.
        /// </summary>
        public string NumeroOS { get; set; } = "";
        public string EmpresaCNPJ { get; set; }
        public string EmpresaEndereco { get; set; }
        public string EmpresaEstado { get; set; }
        public string EmpresaCidade { get; set; }
        public string EmpresaCEP { get; set; }
        public string EmpresaBairro { get; set; }
        public string EmpresaTelefone { get; set; }
        public string EmpresaUnidade { get; set; }
        public string EmpresaInscricaoMunicipal { get; set; }
        public string EmpresaInscricaoEstadual { get; set; }
        public string EmpresaEmail { get; set; }
        public string ClienteEmailNotaDigital { get; set; }
        public string ClienteEmailDadosGerais { get; set; }
        public string ClienteCodigo { get; set; }
        public string ClienteNomeFantasia { get; set; }
        public string ClienteInscricaoMunicipal { get; set; }
        public string ClienteEndereco { get; set; }
        public string ClienteCidade { get; set; }
        public string ClienteEstado { get; set; }
        public string ClienteBairro { get; set; }
        public string ClienteCep { get; set; }
        public string ClienteEnderecoNumero { get; set; }
        public string ClienteComplemento { get; set; }
        public string ClienteComplementoNotaFiscal { get; set; }
        public string ClienteComplementoEnderecoCobranca { get; set; }
        public string ClienteInscricaoEstadual { get; set; }
        public bool ClienteEnviaBoleto { get; set; }
        public string NotaPersonalizada { get; set; }
        public string PTXT1 { get; set; }
        public string PTXT2 { get; set; }
        public string PTXT3 { get; set; }
        public string PTXT4 { get; set; }
        public string PTXT5 { get; set; }
        public string PTXT6 { get; set; }
        public string PTXT7 { get; set; }
        public string PTXT8 { get; set; }
        public string PTXT9 { get; set; }
        public string PTXT10 { get; set; }
        public string ClienteTipoISS { get; set; }
        public string Operacao { get; set; }
        public string ItemListaServico { get; set; }
        /// <summary>
        /// Keeps its empty default unless the company's tax-code list has an entry whose
        /// ItemlistaServico equals this invoice's ItemListaServico.
        /// </summary>
        public string ItemListaServicoPersonalizado { get; set; } = "";
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public DateTime DataEmissao { get; set; }
        public DateTime DataMovimento { get; set; }
        public string ClienteRazao { get; set; }
        /// <summary>
        /// Kept as text, not a DateTime. When the invoice has no due date, the query supplies the
        /// earliest ContasReceber due date for the same Planílha.
        /// </summary>
        public string VencimentoNota { get; set; }
        public string NotaCGCCPF { get; set; }
        public string NotaInscricaoMunicipal { get; set; }
        public string NotaEndereco { get; set; }
        public string NotaEstado { get; set; }
        public string NotaBairro { get; set; }
        public string NotaCidade { get; set; }
        public string NotaCEP { get; set; }
        public string NotaEnderecoNumero { get; set; }
        public string NotaEnderecoLogradouroNumero { get; set; }
        public string NotaTelefone { get; set; }
        public decimal ValorBaseISS { get; set; }
        public decimal Locacao { get; set; }
        public string TextoReciboLocacaoNota { get; set; }
        public string TextoReciboLocacaoCliente { get; set; }
        /// <summary>
        /// The only one of the three receipt-text properties that the loader fills, taken from the
        /// invoice's TextoReciboLocação column.
        /// </summary>
        public string TextoReciboLocação { get; set; }
        public string NumeroReciboLocacao { get; set; }
        /// <summary>
        /// Each Percentual* tax property holds a fraction, not a percentage: a stored 5.00 becomes
        /// 0.05 because the loader divides by 100.
        /// </summary>
        public decimal PercentualISS { get; set; }
        public decimal ValorISS { get; set; }
        /// <summary>
        /// Equals ValorISS when DeduzISS is set, and zero otherwise.
        /// </summary>
        public decimal ValorISSRetido { get; set; }
        /// <summary>
        /// The sum of the tax values whose Deduz* flag is set, plus ValorOutrasRetencoes, which is
        /// always added. ValorTotalLiquido is derived from it.
        /// </summary>
        public decimal ValorDeducaoTotal { get; set; }
        public bool DeduzISS { get; set; }
        /// <summary>
        /// The "Sim"/"Não" text form of DeduzISS, for display.
        /// </summary>
        public string DeduzIssEscrito { get; set; }
        public decimal PercentualPIS { get; set; }
        public decimal ValorPIS { get; set; }
        public bool DeduzPIS { get; set; }
        public decimal PercentualCOFINS { get; set; }
        public decimal ValorCOFINS { get; set; }
        public bool DeduzCOFINS { get; set; }
        public decimal PercentualCSLL { get; set; }
        public decimal ValorCSLL { get; set; }
        public bool DeduzCSLL { get; set; }
        public decimal PercentualINSS { get; set; }
        public decimal ValorINSS { get; set; }
        public bool DeduzINSS { get; set; }
        public decimal PercentualIRPF { get; set; }
        /// <summary>
        /// Reset to zero after the totals are computed whenever DeduzIRPF is false, so the
        /// displayed IRPF can differ from the amount that entered ValorDeducaoTotal.
        /// </summary>
        public decimal ValorIRPF { get; set; }
        public bool DeduzIRPF { get; set; }
        public decimal ValorTotalNota { get; set; }
        /// <summary>
        /// Computed as ValorTotalNota minus ValorDeducaoTotal rather than read from the
        /// TotalLiquido column the query selects.
        /// </summary>
        public decimal ValorTotalLiquido { get; set; }
        public string Planilha { get; set; }
        public string NotaTipoISS { get; set; }
        public string CodInterno { get; set; }
        public string Observ1 { get; set; }
        public string Observ2 { get; set; }
        public string Observ3 { get; set; }
        public string Observ4 { get; set; }
        public string Observ5 { get; set; }
        public string TextoNF1 { get; set; }
        public string TextoNF2 { get; set; }
        public string TextoNF3 { get; set; }
        public string TextoNF4 { get; set; }
        public string TextoNF5 { get; set; }
        public string TextoNF6 { get; set; }
        public string TextoNF7 { get; set; }
        public string TextoNF8 { get; set; }
        public string TextoNF9 { get; set; }
        public string TextoNF10 { get; set; }
        public string NumeroRPS { get; set; }
        public string SerieRPS { get; set; }
        public string CodigoVerificacao { get; set; }
        public string NumeroNFSe { get; set; }
        public DateTime DataEmissaoNFSe { get; set; }
        public string NumeroLote { get; set; }
        public string StatusRps { get; set; }
        public string XmlNfse { get; set; }
        public string XmlNfsePrefZip { get; set; }
        public string UrlNFSe { get; set; }
        public string NFSeSubstituida { get; set; }
        public string ClienteEnderecoNotaFiscal { get; set; }
        public string ClienteCidadeNotaFiscal { get; set; }
        public string ClienteEstadoNotaFiscal { get; set; }
        public string ClienteBairroNotaFiscal { get; set; }
        public string ClienteCepNotaFiscal { get; set; }
        public string ClienteEnderecoNumeroNotaFiscal { get; set; }
        public string ClienteEnderecoNumeroDadosGerais { get; set; }
        public string ClienteBairroDadosGerais { get; set; }
        public string ClienteCEPDadosGerais { get; set; }
        public string DiscriminacaoServicos { get; set; }
        /// <summary>
        /// A copy of DiscriminacaoServicos taken before the transparency message is appended.
        /// </summary>
        public string DiscriminacaoServicosSemTributacao { get; set; }
        public string MensagemTransparenciaFiscal { get; set; }
        public string MunicipioIncidencia { get; set; }
        public string EstadoIncidencia { get; set; }
        public string MunicipioPrestacao { get; set; }
        public string EstadoPrestacao { get; set; }
        public string NaturezaOperacao { get; set; }
        public string NaturezaOperacaoTributacao { get; set; }
        /// <summary>
        /// Both this and NaturezaOperacaoTributacao come from the same NaturezaOperacao code, but
        /// through different tables, so one code gives two unrelated texts.
        /// </summary>
        public string NaturezaOperacaoExigibilidade { get; set; }
        public string ItemListaServicoDescricao { get; set; }
        public string Protocolo { get; set; }
        public string CodigoTributacaoMunicipio { get; set; }
        public string CodigoTributacaoMunicipioDescricao { get; set; }
        /// <summary>
        /// A seven-character IBGE code built by BuscaCodMunicipioIBGE from the incidence city and
        /// state. It is empty when the city is blank or not found.
        /// </summary>
        public string IbgeIncidencia { get; set; }
        public string NotaIbge { get; set; }
        public string IbgeLocalPrestacaoServico { get; set; } = "";
        public string MunicipioPrestacaoServico { get; set; } = "";
        public string EstadoPrestacaoServico { get; set; } = "";
        /// <summary>
        /// One line listing every installment as "number - due date - R$ amount", separated by
        /// single spaces.
        /// </summary>
        public string FaturasDescritas { get; set; }
        public string ObservacaoReciboLocacao { get; set; }
        /// <summary>
        /// The three "outras retenções" values are doubles, unlike the decimal tax fields, and are
        /// parsed with the invariant culture.
        /// </summary>
        public double BaseOutrasRetencoes { get; set; }
        public double ValorOutrasRetencoes { get; set; }
        public double AliquotaOutrasRetencoes { get; set; }
        /// <summary>
        /// Set to the second character of the unit's transparency code, or to empty when
        /// transparency is off.
        /// </summary>
        private string UsaTransparenciaImpostos;
        /// <summary>
        /// Set to the third character of the unit's transparency code. The value "0" selects the
        /// transparency message that shows the entity 227 rate.
        /// </summary>
        private string TipoIndiceUtilizado;
        /// <summary>
        /// The company's tax-code entries, as returned by
        /// EspelhoDadosEmpresa.listarCodigosTributacao. Only the first entry that matches the
        /// service item is used.
        /// </summary>
        private List<EspelhoDadosEmpresa> listaCodigoTributacao;
        /// <summary>
        /// Starts as the raw percentage text read from entity 227. When transparency is on, it
        /// becomes the tax amount formatted with two decimals.
        /// </summary>
        private string PercentualPadrao;
        /// <summary>
        /// A working copy of PercentualPadrao. The '|' branch of the message builder may cut it
        /// down to the amount that follows a prefix.
        /// </summary>
        private string PercentualServico;
        /// <summary>
        /// Stays null when no invoice row is found, because the installment lookup runs only in the
        /// found branch.
        /// </summary>
        public List<EspelhoFaturasNota> ListaFaturas { get; set; }
        public string CodigoCnae { get; set; }
        public bool boolEmailEnviado { get; set; }
        public string ChaveSigma { get; set; }
        public DateTime DataEmissaoDuplicata { get; set; }
        private string TextoIbpt;
        public string ObservacoesServico { get; set; }
        /// <summary>
        /// Taken from the matching tax-code entry's Nbs, then overwritten with the part after the
        /// hyphen when CodigoTributacaoMunicipio has the form "code-code".
        /// </summary>
        private string CodigoNomencBrasServicos;
        public string DataVencimento { get; set; }
        public double ValorServicos { get; set; }
        public double ValorLiquido { get; set; }
        public double TotalAcrescimo { get; set; }
        public string DSFDescricaoRPS { get; set; }
        public string DSFTributacao { get; set; }
        public string DSFDescricaoTributacao { get; set; }
        public string ClienteCodTOMNota { get; set; }
        /// <summary>
        /// Not assigned by the loader, so ValorBruto equals the invoice total unless a caller sets
        /// this later and recomputes.
        /// </summary>
        public double ValorDesconto { get; set; }
        public double ValorBruto { get; set; }
        #endregion

        /// <summary>
        /// Loads the invoice identified by company, RPS number, RPS series and production flag. It
        /// returns a filled instance, or a blank new instance when no row matches, so callers must
        /// check fields such as NumeroRPS rather than test for null. dadosConfigurador supplies the
        /// default service item, and codUnidade selects the unit-level settings. Any exception
        /// inside is logged and rethrown as a plain Exception whose message carries the function
        /// name, the original message and the source.
        /// </summary>
        public static EspelhoNotaDados ListarEspelhoNotaDados(int codEmpresa, int codUnidade, int numeroRPS, string serieRps, bool producao, EspelhoConfiguracaoEmpresa dadosConfigurador)
        {
            try
            {
                // Stays null until a row is read. The branch taken after the reader closes depends
                // on this.
                EspelhoNotaDados espelhoNotaDados = null;
                // One connection stays open for the whole method. The entity 192 and entity 181
                // lookups receive it, but the other helpers open their own.
                using (SqlConnection conn = new SqlConnection(Models.Funcoes.ConnString(false)))
                {
                    conn.Open();
                    // The four inner joins mean a row comes back only when the RPS, company,
                    // client and lot submission all exist and agree on company, lot number,
                    // submission id and production flag. Client columns that share a name with
                    // invoice columns are aliased (EnderecoCli, CidadeCli and so on), so the
                    // unaliased names read later belong to the invoice. ORDER BY does not matter
                    // much because only the first row is read.
                    string sql = @"
                        SELECT 
                            Emp.RazãoSocial, 
                            Emp.Fantasia,
                            Emp.CodEmpresa,  
                            Emp.CGC,  
                            Emp.Endereço AS EnderecoEmp,  
                            Emp.Uf AS EstadoEmp,  
                            Emp.Município AS CidadeEmp,  
                            Emp.CEP AS CEPEmp,  
                            Emp.Bairro AS BairroEmp,  
                            Emp.Telefone AS FoneEmp,  
                            Emp.Unidade as unidade,  
                            Emp.InscriçãoMunicipal as IM,  
                            Emp.InscriçãoEstadual as EmpInscriçãoEstadual, 
							Emp.Email AS EmailEmp,

                            Cli.EmailNotaDigital,  
                            Cli.Email,

                            Cli.EmailCobrança,
                            Cli.CodCliente,  
                            Cli.Nome,
							Cli.InscriçãoMunicipal,  
							Cli.Endereço AS EnderecoCli,  
							CLI.Cidade AS CidadeCli,  
							CLI.Estado AS EstadoCli,  
                            Cli.EndereçoNF AS EnderecoCliNf,  
							CLI.CidadeNF AS CidadeCliNf,
                            Cli.NumCasa AS NumCasaCli,
                            Cli.Bairro AS BairroCli,
                            Cli.CEP AS CepCli,
							CLI.EstadoNF AS EstadoCliNf, 
							CLI.BairroNF AS BairroCliNf, 
							CLI.CEPNF AS CepCliNf, 
							CLI.NumCasaNF AS NumCasaCliNf, 
							CLI.ComplementoNF AS ComplementoCliNf, 
							Cli.NotaPersonalizada,  
							CLI.textoNF1 AS PTXT1, 
                            CLI.textoNF2 AS PTXT2, 
                            CLI.textoNF3 AS PTXT3, 
                            CLI.textoNF4 AS PTXT4, 
                            CLI.textoNF5 AS PTXT5, 
                            CLI.textoNF6 AS PTXT6, 
                            CLI.textoNF7 AS PTXT7, 
                            CLI.textoNF8 AS PTXT8, 
                            CLI.textoNF9 AS PTXT9, 
                            CLI.textoNF10 AS PTXT10,  
							Cli.TpISS,
                            Cli.MunicípioISS,
                            Cli.EstadoISS,
                            Cli.InscriçãoEstadual as InscricaoEstadualCliente,

                            NFS.Operação,  
							NFS.CodTipoServiço,
                            NFS.NúmeroNota,  
                            NFS.Série,  
                            NFS.DataEmissão,  
                            NFS.NomeCliente,  
                            Isnull(VencimentoNota, (Select Min(Vencimento) From ContasReceber Where Planílha=NFS.Planílha)) As VencimentoNota, 
                            NFS.CGCCPF,  
                            NFS.Inscrição, 
                            NFS.Endereço,  
                            NFS.Estado,  
                            NFS.Bairro,  
                            NFS.Cidade,  
                            NFS.CEP,  
                            NFS.Número,  
                            NFS.Fone,  
                            NFS.BaseISS,
                            NFS.Locação,  
                            NFS.TextoReciboLocação,  
                            NFS.NúmeroReciboLocação,  
                            NFS.ISS, 
                            NFS.VISS, 
                            NFS.DISS,  
                            NFS.PIS, 
                            NFS.VPIS, 
                            NFS.DPIS,  
                            NFS.COFINS,
                            NFS.VCOFINS, 
                            NFS.DCOFINS,  
                            NFS.CSLL, 
                            NFS.VCSLL, 
                            NFS.DCSLL,  
                            NFS.INSS, 
                            NFS.VINSS, 
                            NFS.DINSS,  
                            NFS.IRPF, 
                            NFS.VIRPF, 
                            NFS.DIRPF,  
                            NFS.ValorNF AS TotalNota,  
                            NFS.ValorNota AS TotalLiquido,  
                            NFS.TotalAcrescimo,
                            NFS.Planílha,
                            NFS.MunicípioIncidênciaISS,
                            NFS.EstadoIncidênciaISS,
							NFS.TipoISS,
                            NFS.CodInterno,  
							NFS.Observ1, 
                            NFS.Observ2, 
                            NFS.Observ3, 
                            NFS.Observ4, 
                            NFS.Observ5, 
                            NFS.TextoNF1, 
                            NFS.TextoNF2, 
                            NFS.TextoNF3, 
                            NFS.TextoNF4, 
                            NFS.TextoNF5, 
                            NFS.TextoNF6, 
                            NFS.TextoNF7, 
                            NFS.TextoNF8, 
                            NFS.TextoNF9,
                            NFS.TextoNF10,  
                            NFS.BOUTROS, 
                            NFS.VOUTROS, 
                            NFS.OUTROS,
                            R.NumeroRPS,  
                            R.SerieRPS,  
                            R.CodigoVerificacao,  
                            R.NumeroNFSe,  
                            R.DataEmissaoNFSe,  
                            R.NumeroLote,  
							R.StatusRps, 
                            R.XmlNfse,  
                            R.UrlNFSe,
							R.NFSeSubstituida,
                            E.Protocolo
						FROM NotasFiscaisSaída AS NFS WITH (NOLOCK)
						INNER JOIN RPS AS R WITH (NOLOCK) ON (R.NumeroRPS = NFS.NúmeroNota AND R.SerieRPS = NFS.Série AND R.CodEmpresa = NFS.Empresa)   
                        INNER JOIN Empresas AS Emp WITH (NOLOCK) ON (NFS.Empresa = Emp.CodEmpresa)
                        INNER JOIN Clientes AS Cli WITH (NOLOCK) ON (Cli.CodCliente = NFS.Cliente)
                        INNER JOIN EnviosLoteRPS E WITH (NOLOCK) ON (E.CodEmpresa=R.CodEmpresa And E.NumeroLote=R.NumeroLote AND E.CodEnvioLoteRPS=R.CodEnvioLoteRPS And E.LoteProducao=R.RPSProducao)
                        WHERE
                            R.CodEmpresa = @codEmpresa AND
                            R.NumeroRPS = @numeroRPS AND
                            R.SerieRPS = @serieRPS AND
                            R.RPSProducao = @producao
                        ORDER BY CAST(NFS.NúmeroNota AS Numeric(18, 0))";
                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        // Allows the joined query up to 120 seconds.
                        cmd.CommandTimeout = 120;
                        cmd.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = codEmpresa;
                        cmd.Parameters.Add("@numeroRPS", SqlDbType.Int).Value = numeroRPS;
                        // A null series is sent as DBNull. The SQL equality R.SerieRPS = NULL is
                        // never true, so a null serieRps finds no row and the method returns a
                        // blank instance.
                        cmd.Parameters.Add("@serieRPS", SqlDbType.NVarChar).Value = (object)serieRps ?? DBNull.Value;
                        // The production flag must match both RPSProducao and, through the join,
                        // the lot's LoteProducao.
                        cmd.Parameters.Add("@producao", SqlDbType.Bit).Value = producao;

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Reads only the first row. Any more rows for the same RPS are
                            // ignored.
                            if (dr.HasRows && dr.Read())
                            {
                                espelhoNotaDados = new EspelhoNotaDados();
                                // Each column goes through DbNull and then Nz with a fallback: an
                                // empty string for text, "0" for numbers, "False" for the ISS
                                // flag.
                                espelhoNotaDados.EmpresaRazaoSocial = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "RazãoSocial"), string.Empty));
                                espelhoNotaDados.EmpresaFantasia = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Fantasia"), string.Empty));
                                espelhoNotaDados.EmpresaCodigo = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CodEmpresa"), string.Empty));
                                espelhoNotaDados.EmpresaCNPJ = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CGC"), string.Empty));
                                espelhoNotaDados.EmpresaEndereco = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EnderecoEmp"), string.Empty));
                                espelhoNotaDados.EmpresaEstado = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EstadoEmp"), string.Empty));
                                espelhoNotaDados.EmpresaCidade = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CidadeEmp"), string.Empty));
                                espelhoNotaDados.EmpresaCEP = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CEPEmp"), string.Empty));
                                espelhoNotaDados.EmpresaBairro = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "BairroEmp"), string.Empty));
                                espelhoNotaDados.EmpresaTelefone = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "FoneEmp"), string.Empty));
                                espelhoNotaDados.EmpresaUnidade = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "unidade"), string.Empty));
                                espelhoNotaDados.EmpresaInscricaoMunicipal = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "IM"), string.Empty));
                                espelhoNotaDados.EmpresaInscricaoEstadual = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EmpInscriçãoEstadual"), string.Empty));
                                espelhoNotaDados.EmpresaEmail = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EmailEmp"), string.Empty));
                                espelhoNotaDados.ClienteEmailNotaDigital = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EmailNotaDigital"), string.Empty));
                                espelhoNotaDados.ClienteEmailCobranca = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EmailCobrança"), string.Empty));
                                espelhoNotaDados.ClienteEmailDadosGerais = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Email"), string.Empty));
                                espelhoNotaDados.ClienteCodigo = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CodCliente"), string.Empty));
                                espelhoNotaDados.ClienteNomeFantasia = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Nome"), string.Empty));
                                espelhoNotaDados.ClienteInscricaoMunicipal = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "InscriçãoMunicipal"), string.Empty));
                                espelhoNotaDados.ClienteEndereco = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EnderecoCli"), string.Empty));
                                espelhoNotaDados.ClienteCidade = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CidadeCli"), string.Empty));
                                espelhoNotaDados.ClienteEstado = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EstadoCli"), string.Empty));
                                espelhoNotaDados.ClienteEnderecoNumeroDadosGerais = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "NumCasaCli"), string.Empty));
                                espelhoNotaDados.ClienteBairroDadosGerais = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "BairroCli"), string.Empty));
                                espelhoNotaDados.ClienteCEPDadosGerais = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CepCli"), string.Empty));
                                // Unlike the other text columns, this one falls back to a row of
                                // asterisks instead of an empty string.
                                espelhoNotaDados.ClienteInscricaoEstadual = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "InscricaoEstadualCliente"), "**********"));
                                espelhoNotaDados.NotaPersonalizada = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "NotaPersonalizada"), string.Empty));
                                espelhoNotaDados.PTXT1 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PTXT1"), string.Empty));
                                espelhoNotaDados.PTXT2 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PTXT2"), string.Empty));
                                espelhoNotaDados.PTXT3 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PTXT3"), string.Empty));
                                espelhoNotaDados.PTXT4 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PTXT4"), string.Empty));
                                espelhoNotaDados.PTXT5 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PTXT5"), string.Empty));
                                espelhoNotaDados.PTXT6 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PTXT6"), string.Empty));
                                espelhoNotaDados.PTXT7 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PTXT7"), string.Empty));
                                espelhoNotaDados.PTXT8 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PTXT8"), string.Empty));
                                espelhoNotaDados.PTXT9 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PTXT9"), string.Empty));
                                espelhoNotaDados.PTXT10 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PTXT10"), string.Empty));
                                espelhoNotaDados.ClienteTipoISS = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TpISS"), string.Empty));
                                espelhoNotaDados.Operacao = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Operação"), string.Empty));
                                espelhoNotaDados.ItemListaServico = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CodTipoServiço"), string.Empty));
                                // When the invoice has no service item code, the configurator's
                                // ItemListaServico is used. dadosConfigurador is only dereferenced
                                // in that case.
                                espelhoNotaDados.ItemListaServico = string.IsNullOrWhiteSpace(espelhoNotaDados.ItemListaServico) ? dadosConfigurador.ItemListaServico : espelhoNotaDados.ItemListaServico;
                                espelhoNotaDados.NumeroNota = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "NúmeroNota"), string.Empty));
                                espelhoNotaDados.Serie = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Série"), string.Empty));
                                // Read without the Nz fallback used for the text columns. The same
                                // pattern is used for DataEmissaoNFSe below.
                                espelhoNotaDados.DataEmissao = Convert.ToDateTime(Models.Funcoes.DbNull(dr, "DataEmissão"));
                                espelhoNotaDados.ClienteRazao = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "NomeCliente"), string.Empty));
                                espelhoNotaDados.VencimentoNota = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "VencimentoNota"), string.Empty));
                                espelhoNotaDados.NotaCGCCPF = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CGCCPF"), string.Empty));
                                // The only selected column named InscriçãoMunicipal is the
                                // client's, so this property holds the same value as
                                // ClienteInscricaoMunicipal. The invoice's NFS.Inscrição column is
                                // not read.
                                espelhoNotaDados.NotaInscricaoMunicipal = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "InscriçãoMunicipal"), string.Empty));
                                // These unaliased names (Endereço, Estado, Bairro, Cidade, CEP,
                                // Número) are the invoice's own address columns, because the
                                // company and client versions were aliased in the query.
                                espelhoNotaDados.NotaEndereco = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Endereço"), string.Empty));
                                espelhoNotaDados.NotaEstado = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Estado"), string.Empty));
                                espelhoNotaDados.NotaBairro = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Bairro"), string.Empty));
                                espelhoNotaDados.NotaCidade = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Cidade"), string.Empty));
                                espelhoNotaDados.NotaCEP = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CEP"), string.Empty));
                                espelhoNotaDados.NotaEnderecoNumero = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Número"), string.Empty));
                                // Joins street and number with a comma: "Rua A" and "100" give
                                // "Rua A, 100". When the number is empty the result still ends in
                                // ", ".
                                espelhoNotaDados.NotaEnderecoLogradouroNumero = espelhoNotaDados.NotaEndereco + ", " +
                                    espelhoNotaDados.NotaEnderecoNumero;
                                espelhoNotaDados.NotaTelefone = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Fone"), string.Empty));
                                espelhoNotaDados.ValorBaseISS = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "BaseISS"), "0"));
                                espelhoNotaDados.Locacao = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Locação"), "0"));
                                espelhoNotaDados.TextoReciboLocação = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoReciboLocação"), string.Empty));
                                espelhoNotaDados.NumeroReciboLocacao = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "NúmeroReciboLocação"), string.Empty));
                                // The deduction flag is read before the ISS values so that
                                // ValorISSRetido can use it on the next lines.
                                espelhoNotaDados.DeduzISS = Convert.ToBoolean(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "DISS"), "False"));
                                // Divides the stored percentage by 100: a stored 2.5 becomes
                                // 0.025.
                                espelhoNotaDados.PercentualISS = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "ISS"), "0")) / 100;
                                espelhoNotaDados.ValorISS = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "VISS"), "0"));
                                espelhoNotaDados.ValorISSRetido = espelhoNotaDados.DeduzISS ? espelhoNotaDados.ValorISS : 0;
                                espelhoNotaDados.DeduzPIS = Convert.ToBoolean(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "DPIS"), "0"));
                                espelhoNotaDados.PercentualPIS = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "PIS"), "0")) / 100;
                                espelhoNotaDados.ValorPIS = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "VPIS"), "0"));
                                espelhoNotaDados.DeduzCOFINS = Convert.ToBoolean(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "DCOFINS"), "0"));
                                espelhoNotaDados.PercentualCOFINS = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "COFINS"), "0")) / 100;
                                espelhoNotaDados.ValorCOFINS = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "VCOFINS"), "0"));
                                espelhoNotaDados.DeduzCSLL = Convert.ToBoolean(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "DCSLL"), "0"));
                                espelhoNotaDados.PercentualCSLL = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CSLL"), "0")) / 100;
                                espelhoNotaDados.ValorCSLL = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "VCSLL"), "0"));
                                espelhoNotaDados.DeduzINSS = Convert.ToBoolean(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "DINSS"), "0"));
                                espelhoNotaDados.PercentualINSS = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "INSS"), "0")) / 100;
                                espelhoNotaDados.ValorINSS = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "VINSS"), "0"));
                                espelhoNotaDados.DeduzIRPF = Convert.ToBoolean(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "DIRPF"), "0"));
                                espelhoNotaDados.PercentualIRPF = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "IRPF"), "0")) / 100;
                                espelhoNotaDados.ValorIRPF = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "VIRPF"), "0"));
                                // Reads the ValorNF column, aliased TotalNota in the query. It is
                                // the gross base for both ValorTotalLiquido and ValorBruto.
                                espelhoNotaDados.ValorTotalNota = Convert.ToDecimal(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TotalNota"), "0"));
                                espelhoNotaDados.Planilha = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Planílha"), string.Empty));
                                espelhoNotaDados.NotaTipoISS = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TipoISS"), string.Empty));
                                espelhoNotaDados.CodInterno = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CodInterno"), string.Empty));
                                espelhoNotaDados.Observ1 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Observ1"), string.Empty));
                                espelhoNotaDados.Observ2 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Observ2"), string.Empty));
                                espelhoNotaDados.Observ3 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Observ3"), string.Empty));
                                espelhoNotaDados.Observ4 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Observ4"), string.Empty));
                                espelhoNotaDados.Observ5 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Observ5"), string.Empty));
                                espelhoNotaDados.TextoNF1 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoNF1"), string.Empty));
                                espelhoNotaDados.TextoNF2 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoNF2"), string.Empty));
                                espelhoNotaDados.TextoNF3 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoNF3"), string.Empty));
                                espelhoNotaDados.TextoNF4 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoNF4"), string.Empty));
                                espelhoNotaDados.TextoNF5 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoNF5"), string.Empty));
                                espelhoNotaDados.TextoNF6 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoNF6"), string.Empty));
                                espelhoNotaDados.TextoNF7 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoNF7"), string.Empty));
                                espelhoNotaDados.TextoNF8 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoNF8"), string.Empty));
                                espelhoNotaDados.TextoNF9 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoNF9"), string.Empty));
                                espelhoNotaDados.TextoNF10 = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TextoNF10"), string.Empty));
                                espelhoNotaDados.NumeroRPS = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "NumeroRPS"), string.Empty));
                                espelhoNotaDados.SerieRPS = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "SerieRPS"), string.Empty));
                                espelhoNotaDados.CodigoVerificacao = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CodigoVerificacao"), string.Empty));
                                espelhoNotaDados.NumeroNFSe = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "NumeroNFSe"), string.Empty));
                                espelhoNotaDados.DataEmissaoNFSe = Convert.ToDateTime(Models.Funcoes.DbNull(dr, "DataEmissaoNFSe"));
                                espelhoNotaDados.NumeroLote = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "NumeroLote"), string.Empty));
                                espelhoNotaDados.StatusRps = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "StatusRps"), string.Empty));
                                espelhoNotaDados.XmlNfse = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "XmlNfse"), string.Empty));
                                espelhoNotaDados.UrlNFSe = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "UrlNFSe"), string.Empty));
                                espelhoNotaDados.NFSeSubstituida = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "NFSeSubstituida"), string.Empty));
                                espelhoNotaDados.ClienteEnderecoNotaFiscal = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EnderecoCliNf"), string.Empty));
                                espelhoNotaDados.ClienteCidadeNotaFiscal = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CidadeCliNf"), string.Empty));
                                espelhoNotaDados.ClienteEstadoNotaFiscal = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EstadoCliNf"), string.Empty));
                                espelhoNotaDados.ClienteBairroNotaFiscal = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "BairroCliNf"), string.Empty));
                                espelhoNotaDados.ClienteCepNotaFiscal = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "CepCliNf"), string.Empty));
                                espelhoNotaDados.ClienteEnderecoNumeroNotaFiscal = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "NumCasaCliNf"), string.Empty));
                                espelhoNotaDados.ClienteComplementoNotaFiscal = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "ComplementoCliNf"), string.Empty));
                                // Trims each of the ten lines, joins them with single spaces,
                                // trims the result and upper-cases it with the current culture.
                                // Empty lines between filled ones leave extra spaces: "A", "", "B"
                                // with the rest empty gives "A  B", while trailing empty lines
                                // disappear in the outer Trim.
                                espelhoNotaDados.DiscriminacaoServicos = string.Format(
                                    "{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
                                    espelhoNotaDados.TextoNF1.Trim(),
                                    espelhoNotaDados.TextoNF2.Trim(),
                                    espelhoNotaDados.TextoNF3.Trim(),
                                    espelhoNotaDados.TextoNF4.Trim(),
                                    espelhoNotaDados.TextoNF5.Trim(),
                                    espelhoNotaDados.TextoNF6.Trim(),
                                    espelhoNotaDados.TextoNF7.Trim(),
                                    espelhoNotaDados.TextoNF8.Trim(),
                                    espelhoNotaDados.TextoNF9.Trim(),
                                    espelhoNotaDados.TextoNF10.Trim()).Trim().ToUpper();
                                espelhoNotaDados.DeduzIssEscrito = espelhoNotaDados.DeduzISS ? "Sim" : "Não";
                                espelhoNotaDados.Protocolo = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Protocolo"), string.Empty));
                                // Copied now, before the transparency message is appended further
                                // down, so this version keeps only the invoice text.
                                espelhoNotaDados.DiscriminacaoServicosSemTributacao = espelhoNotaDados.DiscriminacaoServicos;

                                // Incidence municipality fallback: the invoice value, then the
                                // client's MunicípioISS, then the invoice city. The first test
                                // uses IsNullOrEmpty and the second IsNullOrWhiteSpace, so a
                                // whitespace-only invoice value skips the client value and falls
                                // straight to the invoice city.
                                var municipioIncidencia = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "MunicípioIncidênciaISS"), string.Empty));
                                espelhoNotaDados.MunicipioIncidencia = !string.IsNullOrEmpty(municipioIncidencia) ? municipioIncidencia : Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "MunicípioISS"), string.Empty));
                                espelhoNotaDados.MunicipioIncidencia = string.IsNullOrWhiteSpace(espelhoNotaDados.MunicipioIncidencia) ? espelhoNotaDados.NotaCidade : espelhoNotaDados.MunicipioIncidencia;

                                // The same three-step fallback applied to the state: invoice,
                                // client's EstadoISS, invoice state.
                                var estadoIncidencia = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EstadoIncidênciaISS"), string.Empty));
                                espelhoNotaDados.EstadoIncidencia = !string.IsNullOrEmpty(estadoIncidencia) ? estadoIncidencia : Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "EstadoISS"), string.Empty));
                                espelhoNotaDados.EstadoIncidencia = string.IsNullOrWhiteSpace(espelhoNotaDados.EstadoIncidencia) ? espelhoNotaDados.NotaEstado : espelhoNotaDados.EstadoIncidencia;

                                // The nature code is the invoice's TipoISS, or the client's TpISS
                                // when that is empty. It is trimmed, so the lookups below never
                                // receive null or padded text.
                                var naturezaOperacao = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TipoISS"), string.Empty));
                                espelhoNotaDados.NaturezaOperacao = (!string.IsNullOrEmpty(naturezaOperacao) ? naturezaOperacao : Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "TpISS"), string.Empty))).Trim();


                                espelhoNotaDados.NaturezaOperacaoTributacao = RetornaNaturezaTributacao(espelhoNotaDados.NaturezaOperacao);
                                espelhoNotaDados.NaturezaOperacaoExigibilidade = RetornaNaturezaExigibilidade(espelhoNotaDados.NaturezaOperacao);
                                // Parsed with the invariant culture. The "0" fallback gives zero,
                                // and the rate is divided by 100 like the other percentages.
                                espelhoNotaDados.BaseOutrasRetencoes = Convert.ToDouble(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "BOUTROS"), "0"), System.Globalization.CultureInfo.InvariantCulture);
                                espelhoNotaDados.ValorOutrasRetencoes = Convert.ToDouble(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "VOUTROS"), "0"), System.Globalization.CultureInfo.InvariantCulture);
                                espelhoNotaDados.AliquotaOutrasRetencoes = Convert.ToDouble(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "OUTROS"), "0"), System.Globalization.CultureInfo.InvariantCulture) / 100;
                                // Adds each tax only when its Deduz flag is set, then adds the
                                // other retentions with no flag. For example, a total of 1000 with
                                // ISS 50 deducted, PIS 6.50 not deducted and other retentions of
                                // 10 gives a deduction of 60 and a net of 940.
                                espelhoNotaDados.ValorDeducaoTotal = (espelhoNotaDados.DeduzCOFINS ? espelhoNotaDados.ValorCOFINS : 0) +
                                    (espelhoNotaDados.DeduzCSLL ? espelhoNotaDados.ValorCSLL : 0) +
                                    (espelhoNotaDados.DeduzINSS ? espelhoNotaDados.ValorINSS : 0) +
                                    (espelhoNotaDados.DeduzIRPF ? espelhoNotaDados.ValorIRPF : 0) +
                                    (espelhoNotaDados.DeduzISS ? espelhoNotaDados.ValorISS : 0) +
                                    (espelhoNotaDados.DeduzPIS ? espelhoNotaDados.ValorPIS : 0) + Convert.ToDecimal(espelhoNotaDados.ValorOutrasRetencoes);
                                espelhoNotaDados.ValorTotalLiquido = espelhoNotaDados.ValorTotalNota - espelhoNotaDados.ValorDeducaoTotal;
                            }
                        }

                        // No matching row: an empty instance is returned. Its strings are null
                        // except those with initializers, its dates are DateTime.MinValue, and
                        // ListaFaturas is null.
                        if (espelhoNotaDados == null)
                        {
                            espelhoNotaDados = new EspelhoNotaDados();
                        }
                        else
                        {
                            // Reads the entity 192 description for this unit and service item.
                            // Apostrophes in the item are doubled because the filter is built as
                            // text. Only the part before the first hyphen is kept: "1234-5678"
                            // becomes "1234", and text without a hyphen is kept whole.
                            espelhoNotaDados.CodigoTributacaoMunicipio = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=192 AND Unidade=" + codUnidade + " AND Codigo='" + (espelhoNotaDados.ItemListaServico ?? string.Empty).Replace("'", "''") + "'", conn), string.Empty)).Split('-')[0];
                            // The company list is loaded every time. A matching entry overrides
                            // the entity 192 value read just above.
                            espelhoNotaDados.listaCodigoTributacao = EspelhoDadosEmpresa.listarCodigosTributacao(codEmpresa);

                            // Exact, case-sensitive string match on the service item. The first
                            // matching entry wins.
                            var codigoTributacaoEmpresa = espelhoNotaDados.listaCodigoTributacao.Where(codigoTributacao => codigoTributacao.ItemlistaServico.Equals(espelhoNotaDados.ItemListaServico)).FirstOrDefault();

                            if (codigoTributacaoEmpresa != null)
                            {
                                // The entry's municipal code, CNAE, NBS and custom item replace
                                // the earlier values, even when they are empty.
                                espelhoNotaDados.CodigoTributacaoMunicipio = codigoTributacaoEmpresa.CodigoTributacaoMunicipio;
                                espelhoNotaDados.CodigoCnae = codigoTributacaoEmpresa.Cnae;
                                espelhoNotaDados.CodigoNomencBrasServicos = codigoTributacaoEmpresa.Nbs;
                                espelhoNotaDados.ItemListaServicoPersonalizado = codigoTributacaoEmpresa.ItemListaServicoPersonalizado;
                            }

                            // The description is taken from the municipal code when there is one,
                            // otherwise from the CNAE. RetornaDescricaoCnae recognises only a
                            // handful of codes and returns empty for the rest.
                            if (!string.IsNullOrWhiteSpace(espelhoNotaDados.CodigoTributacaoMunicipio))
                            {
                                espelhoNotaDados.CodigoTributacaoMunicipioDescricao = RetornaDescricaoCnae(espelhoNotaDados.CodigoTributacaoMunicipio);
                            }
                            else if(!string.IsNullOrWhiteSpace(espelhoNotaDados.CodigoCnae))
                            {
                                espelhoNotaDados.CodigoTributacaoMunicipioDescricao = RetornaDescricaoCnae(espelhoNotaDados.CodigoCnae);
                            }
                            else
                            {
                                espelhoNotaDados.CodigoTributacaoMunicipioDescricao = string.Empty;
                            }
                            

                            // The IBGE lookup runs only for a non-blank city.
                            // BuscaCodMunicipioIBGE trims the city, so a blank or null city must
                            // not reach it.
                            if (!string.IsNullOrWhiteSpace(espelhoNotaDados.MunicipioIncidencia))
                            {
                                espelhoNotaDados.IbgeIncidencia = BuscaCodMunicipioIBGE(espelhoNotaDados.MunicipioIncidencia, espelhoNotaDados.EstadoIncidencia);
                            }
                            else
                            {
                                espelhoNotaDados.IbgeIncidencia = string.Empty;
                            }

                            // The same lookup for the invoice's own city and state. The result is
                            // empty when the state abbreviation is unknown or no municipality
                            // matches.
                            if (!string.IsNullOrWhiteSpace(espelhoNotaDados.NotaCidade))
                            {
                                espelhoNotaDados.NotaIbge = BuscaCodMunicipioIBGE(espelhoNotaDados.NotaCidade, espelhoNotaDados.NotaEstado);
                            }
                            else
                            {
                                espelhoNotaDados.NotaIbge = string.Empty;
                            }


                            // The receipt observation from entity 181 for the unit is fetched only
                            // when the invoice has a rental receipt number.
                            if (!string.IsNullOrWhiteSpace(espelhoNotaDados.NumeroReciboLocacao))
                            {
                                espelhoNotaDados.ObservacaoReciboLocacao = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=181 AND Unidade=" + codUnidade, conn), string.Empty));
                            }

                            // Resolved from ItemListaServico after any fallback to the
                            // configurator value, so the configurator's item is described too.
                            espelhoNotaDados.ItemListaServicoDescricao = RetornarDescricaoServico(espelhoNotaDados.ItemListaServico);

                            // Splits again on '-' only when the code has exactly one hyphen.
                            // "1234-5678" gives code "1234" and NBS "5678", overriding the NBS
                            // from the list. Codes with no hyphen or with more than one stay as
                            // they are.
                            var partesCodigoTributacao = espelhoNotaDados.CodigoTributacaoMunicipio.Split('-');
                            if (partesCodigoTributacao.Length == 2)
                            {
                                espelhoNotaDados.CodigoTributacaoMunicipio = partesCodigoTributacao[0].ToString();
                                espelhoNotaDados.CodigoNomencBrasServicos = partesCodigoTributacao[1].ToString();
                            }

                            // Runs after ValorDeducaoTotal and ValorTotalLiquido were computed, so
                            // zeroing the displayed IRPF does not change the totals.
                            espelhoNotaDados.ValorIRPF = espelhoNotaDados.DeduzIRPF ? espelhoNotaDados.ValorIRPF : 0;

                            // Reads the entity 227 description for this company as text. Here the
                            // lookup receives false instead of the open connection.
                            espelhoNotaDados.PercentualPadrao = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.Pesquisa("Descreve", "DadosEntidades",
                            "CodEntidade='227' AND Codigo='" + codEmpresa + "'", false), ""));

                            // Returns the unit's trimmed entity 225 code. Any failure gives an
                            // empty string, which turns transparency off.
                            var transparenciaTributaria = TansparenciaTributaria(codUnidade);

                            // Transparency is on only when the code has at least one character
                            // other than '0': "000" is off and "011" is on. Reading the characters
                            // at positions 1 and 2 needs a code at least three characters long. A
                            // shorter non-zero code such as "1" throws, and the outer catch
                            // rethrows it.
                            if (!string.IsNullOrEmpty(transparenciaTributaria) && transparenciaTributaria.Replace("0","").Length > 0)
                            {
                                espelhoNotaDados.UsaTransparenciaImpostos = transparenciaTributaria.Substring(1, 1);
                                espelhoNotaDados.TipoIndiceUtilizado = transparenciaTributaria.Substring(2, 1);

                                // Swaps the dot for a comma before Convert.ToDecimal, which parses
                                // with the current culture. The conversion therefore assumes a
                                // culture with a comma decimal separator.
                                espelhoNotaDados.PercentualPadrao = espelhoNotaDados.PercentualPadrao.Replace(".", ",");

                                if (string.IsNullOrEmpty(espelhoNotaDados.PercentualPadrao))
                                {
                                    espelhoNotaDados.PercentualPadrao = "0,00";
                                }
                                else
                                {
                                    // Turns the percentage into an amount on the ISS base. For
                                    // example, "4.5" becomes "4,5", and 4.5 / 100 × 2000 = 90,
                                    // formatted as "90,00" under a comma-decimal culture.
                                    espelhoNotaDados.PercentualPadrao = (Convert.ToDecimal(espelhoNotaDados.PercentualPadrao) / 100 * espelhoNotaDados.ValorBaseISS).ToString("#,##0.00");
                                }
                            }
                            else
                            {
                                // Both fields are set to empty, never left null, so the
                                // Equals("0") test below is safe to call and is false.
                                espelhoNotaDados.UsaTransparenciaImpostos = string.Empty;
                                espelhoNotaDados.TipoIndiceUtilizado = string.Empty;
                            }

                            // When transparency is off, PercentualServico and PercentualPadrao
                            // still hold the raw entity 227 text, not an amount.
                            espelhoNotaDados.PercentualServico = espelhoNotaDados.PercentualPadrao;

                            // Normalises null to empty so that the Contains("|") test below can
                            // run.
                            if (string.IsNullOrEmpty(espelhoNotaDados.PercentualServico))
                            {
                                espelhoNotaDados.PercentualServico = string.Empty;
                            }

                            // Exactly one of the three branches below fills this text.
                            string textoTransparencia = string.Empty;

                            // Index "0": shows the computed amount next to the entity 227 rate.
                            // That rate is read again and formatted to two decimals, or shown as
                            // "0.00" when blank.
                            if (espelhoNotaDados.TipoIndiceUtilizado.Equals("0"))
                            {
                                string aliqCFOP = Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.Pesquisa("Descreve", "DadosEntidades",
                                "CodEntidade='227' AND Codigo='" + codEmpresa + "'", false), string.Empty));

                                // The rate conversion depends on the current culture in the same
                                // way as the conversion at 593.
                                aliqCFOP = string.IsNullOrWhiteSpace(aliqCFOP) ? "0.00" : Convert.ToDecimal(aliqCFOP.Replace(".", ",")).ToString("0.00");

                                textoTransparencia = " Valor aproximado dos tributos R$ " + espelhoNotaDados.PercentualPadrao.ToString() + " (" + aliqCFOP + "%) - Lei N. 12.741/2012";
                            }
                            else if (espelhoNotaDados.PercentualServico.Contains("|"))
                            {
                                var percentualTributo = espelhoNotaDados.PercentualServico.ToString().Substring(1, 5);
                                espelhoNotaDados.PercentualServico = espelhoNotaDados.PercentualServico.Substring(7);
                                textoTransparencia = " Valor aproximado dos tributos R$ " + espelhoNotaDados.PercentualServico.ToString() + " (" + percentualTributo + "%) - Lei N. 12.741/2012 - Fonte IBPT";
                            }
                            else
                            {
                                // Fallback message with just the amount text. When transparency
                                // was off, this shows the raw entity 227 text.
                                textoTransparencia = " Valor aproximado dos tributos R$ " + espelhoNotaDados.PercentualServico + " Fonte IBPT";
                            }

                            // Appended on a new line. The message itself starts with a space, so
                            // the new line begins with one.
                            espelhoNotaDados.DiscriminacaoServicos += Environment.NewLine + textoTransparencia;
                            espelhoNotaDados.MensagemTransparenciaFiscal = textoTransparencia;
                            // Installments are looked up by company, RPS number and the invoice
                            // series (Serie), not SerieRPS.
                            espelhoNotaDados.ListaFaturas = EspelhoFaturasNota.ListaEspelhoFaturasNota(codEmpresa, espelhoNotaDados.NumeroRPS, espelhoNotaDados.Serie);
                            // Each installment is rendered as number, due date as dd/MM/yyyy and
                            // value with two decimals in the current culture, and they are joined
                            // with single spaces.
                            espelhoNotaDados.FaturasDescritas = string.Join(" ", espelhoNotaDados.ListaFaturas?.Select(y => string.Format("{0} - {1} - R$ {2}", y.Numero, y.Vencimento.ToString("dd/MM/yyyy"), y.Valor.ToString("N2"))));
                            // The gross value is the invoice total, converted to double, plus
                            // ValorDesconto. That is zero at this point, because nothing in the
                            // method sets it.
                            espelhoNotaDados.ValorBruto = Convert.ToDouble(espelhoNotaDados.ValorTotalNota) + espelhoNotaDados.ValorDesconto;
                        }
                    }
                }

                return espelhoNotaDados;
            }
            catch (Exception ex)
            {
                // The error is logged with the method and class names before being wrapped. The
                // new exception carries only the text, not the original exception or its stack
                // trace.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(string.Format("Function: {1}{0}Message: {2}{0}Source: {3}", Environment.NewLine, "ListarEspelhoNotaDados", ex.Message, ex.Source));
            }
        }

        /// <summary>
        /// Maps the nature code to its tax-treatment text: "1" or blank means inside the
        /// municipality, "2" to "6" have fixed texts, and any other code gives empty. Equals runs
        /// before the blank test, so a null argument would throw. The caller always passes a
        /// trimmed, non-null string.
        /// </summary>
        private static string RetornaNaturezaTributacao(string natureza)
        {
            if (natureza.Equals("1") || string.IsNullOrWhiteSpace(natureza))
            {
                return "Tributação no município";
            }
            else if (natureza.Equals("2"))
            {
                return "Tributação fora do município";
            }
            else if (natureza.Equals("3"))
            {
                return "Isenção";
            }
            else if (natureza.Equals("4"))
            {
                return "Imune";
            }
            else if (natureza.Equals("5"))
            {
                return "Exigibilidade suspensa por decisão judicial";
            }
            else if (natureza.Equals("6"))
            {
                return "Exigibilidade suspensa por procedimento administrativo";
            }

            return string.Empty;
        }

        /// <summary>
        /// The same code mapped to exigibility, with seven codes instead of six. The numbering
        /// differs from RetornaNaturezaTributacao: "2" here is "Não incidência", while it means
        /// outside the municipality there. "1" or blank gives "Exigível".
        /// </summary>
        private static string RetornaNaturezaExigibilidade(string natureza)
        {
            if (natureza.Equals("1") || string.IsNullOrWhiteSpace(natureza))
            {
                return "Exigível";
            }
            else if (natureza.Equals("2"))
            {
                return "Não incidência";
            }
            else if (natureza.Equals("3"))
            {
                return "Isenção";
            }
            else if (natureza.Equals("4"))
            {
                return "Exportação";
            }
            else if (natureza.Equals("5"))
            {
                return "Imunidade";
            }
            else if (natureza.Equals("6"))
            {
                return "Exigibilidade suspensa por decisão judicial";
            }
            else if (natureza.Equals("7"))
            {
                return "Exigibilidade suspensa por procedimento administrativo";
            }

            return string.Empty;
        }

        /// <summary>
        /// Normalises the code to exactly seven characters. Shorter codes are left-padded with
        /// zeros and longer ones are cut: "80200001" becomes "8020000", and "802000" becomes
        /// "0802000", which matches nothing. Only five codes have descriptions, and any other code
        /// gives empty. Callers pass either a CNAE or a municipal tax code. A null code throws.
        /// </summary>
        private static string RetornaDescricaoCnae(string codigoCnae)
        {
            codigoCnae = Strings.Left(codigoCnae.PadLeft(7, '0'), 7);

            if (codigoCnae.Equals("8020000"))
            {
                return "Atividades de monitoramento de sistemas de segurança";
            }
            else if (codigoCnae.Equals("8020001"))
            {
                return "Atividades de monitoramento de sistemas de segurança eletrônico";
            }
            else if (codigoCnae.Equals("4321500"))
            {
                return "Instalação e manutenção elétrica";
            }
            else if (codigoCnae.Equals("8020002"))
            {
                return "Outras atividades de serviços de segurança";
            }
            else if (codigoCnae.Equals("8211300"))
            {
                return "Serviços combinados de escritório e apoio administrativo";
            }

            return string.Empty;
        }

        /// <summary>
        /// Dots are removed before the switch, so "11.02" and "1102" both give the fixed
        /// security-services text. Other codes are looked up in TipoServiços only if the original
        /// text parses as a plain number. "7.02" is queried as Código = 7.02, while "7.02.01" or
        /// letters return empty without a query.
        /// </summary>
        public static string RetornarDescricaoServico(string codigo)
        {
            if (string.IsNullOrEmpty(codigo))
            {
                return string.Empty;
            }

            // The four fixed cases are answered without touching the database.
            switch (codigo.Replace(".", ""))
            {
                case "1102":
                    return "Vigilância, segurança ou monitoramento de bens e pessoas";
                case "1009":
                    return "Representação de qualquer natureza, inclusive comercial";
                case "2801":
                    return "Serviços de avaliação de bens e serviços de qualquer natureza";
                case "1401":
                    return "Lubrificação, limpeza, lustração, revisão, carga e recarga, conserto, restauração, blindagem, manutenção e conservação de máquinas, veículos, aparelhos, equipamentos, motores, elevadores ou de qualquer objeto (exceto peças e partes empregadas, que ficam sujeitas ao ICMS)";
                default:
                    decimal codigoNumerico;
                    // Only leading and trailing white space and one decimal point are allowed,
                    // with the invariant culture. Signs, thousands separators and commas fail, so
                    // only plain numeric text reaches the concatenated filter.
                    if (!decimal.TryParse(codigo,
                        System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowDecimalPoint,
                        System.Globalization.CultureInfo.InvariantCulture, out codigoNumerico))
                    {
                        return string.Empty;
                    }
                    // Returns the first matching description. The lookup runs without the caller's
                    // connection, and Convert.ToString turns a null result into an empty string.
                    return Convert.ToString(Models.Funcoes.Pesquisa("TOP 1 Descrição", "TipoServiços", "Código = " + codigo.Trim(), false));
            }
        }

        /// <summary>
        /// Reads the Codigo of the entity 225 row for the given unit. The caller treats it as a
        /// flags string whose characters at positions 1 and 2 carry settings.
        /// </summary>
        public static string TansparenciaTributaria(int unidade)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Models.Funcoes.ConnString(false)))
                {
                    conn.Open();

                    string sql = @"
                        SELECT Codigo 
                        FROM DadosEntidades WITH (NOLOCK) 
                        WHERE CodEntidade = 225 
                            AND Unidade = @unidade";

                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = unidade;

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Only the first row is used when the unit has several entity 225
                            // rows.
                            if (dr.HasRows && dr.Read())
                            {
                                return Convert.ToString(Models.Funcoes.Nz(Models.Funcoes.DbNull(dr, "Codigo"), string.Empty)).Trim();
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any error, including connection failure, gives empty. The caller reads that as
                // transparency off, so failures here are silent.
                return string.Empty;
            }
        }

        /// <summary>
        /// Works in two modes. With no codIbge it turns a city name and state abbreviation into an
        /// IBGE code, for example state code "35" plus municipal code "12345" gives "3512345". With
        /// codIbge it returns "CITY NAME/UF" for that code. Errors are logged and rethrown as a
        /// plain Exception.
        /// </summary>
        public static string BuscaCodMunicipioIBGE(string Cidade, string Estado, string codIbge = "")
        {
            try
            {
                // Zero marks an unknown state and ends the name lookup early.
                int uf = 0;

                if (string.IsNullOrEmpty(codIbge))
                {
                    // Maps the abbreviation to the two-digit IBGE state code. The match is
                    // case-sensitive, so "sp" or " SP" gives 0 and an empty result.
                    switch (Estado)
                    {
                        case "RO":
                            uf = 11;
                            break;
                        case "AC":
                            uf = 12;
                            break;
                        case "AM":
                            uf = 13;
                            break;
                        case "RR":
                            uf = 14;
                            break;
                        case "PA":
                            uf = 15;
                            break;
                        case "AP":
                            uf = 16;
                            break;
                        case "TO":
                            uf = 17;
                            break;
                        case "MA":
                            uf = 21;
                            break;
                        case "PI":
                            uf = 22;
                            break;
                        case "CE":
                            uf = 23;
                            break;
                        case "RN":
                            uf = 24;
                            break;
                        case "PB":
                            uf = 25;
                            break;
                        case "PE":
                            uf = 26;
                            break;
                        case "AL":
                            uf = 27;
                            break;
                        case "SE":
                            uf = 28;
                            break;
                        case "BA":
                            uf = 29;
                            break;
                        case "MG":
                            uf = 31;
                            break;
                        case "ES":
                            uf = 32;
                            break;
                        case "RJ":
                            uf = 33;
                            break;
                        case "SP":
                            uf = 35;
                            break;
                        case "PR":
                            uf = 41;
                            break;
                        case "SC":
                            uf = 42;
                            break;
                        case "RS":
                            uf = 43;
                            break;
                        case "MS":
                            uf = 50;
                            break;
                        case "MT":
                            uf = 51;
                            break;
                        case "GO":
                            uf = 52;
                            break;
                        case "DF":
                            uf = 53;
                            break;
                        default:
                            uf = 0;
                            break;
                    }
                    // Returns empty for an unknown state without opening a connection.
                    if (uf == 0) return string.Empty;
                    using (SqlConnection conn = new SqlConnection(Models.Funcoes.ConnString(false)))
                    {
                        conn.Open();

                        // Matches either the municipality name or the district name. LIKE is used
                        // without added wildcards, so the match is on the whole trimmed name, and
                        // it depends on the column's collation for case and accents. Ordering by
                        // Distr makes the row returned for a name deterministic.
                        string sql = @"
                            SELECT * 
                            FROM MunicípiosIBGE WITH (NOLOCK) 
                            WHERE UF=@uf
                                AND (LTRIM(RTRIM(NomeMunic)) LIKE @nome OR LTRIM(RTRIM(NomeDistr)) LIKE @nome)
                            ORDER BY Distr";

                        using (SqlCommand cmd = new SqlCommand(sql, conn))
                        {
                            // The integer state code is sent as text to match the UF column.
                            cmd.Parameters.Add("@uf", SqlDbType.NVarChar).Value = uf;
                            // Accents are removed from the trimmed city before matching. Cidade
                            // must not be null, which the callers ensure by testing for blank
                            // first.
                            cmd.Parameters.Add("@nome", SqlDbType.NVarChar).Value = Models.Funcoes.removeAcentos(Cidade.Trim());
                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                if (dr.HasRows && dr.Read())
                                {
                                    // Joins the UF and Munic columns trimmed, giving the
                                    // seven-character code only when the table stores two and five
                                    // digits.
                                    return Convert.ToString(Models.Funcoes.DbNull(dr, "UF")).Trim() + Convert.ToString(Models.Funcoes.DbNull(dr, "Munic")).Trim();
                                }
                                else
                                {
                                    return string.Empty;
                                }
                            }
                        }
                    }
                }
                else
                {
                    using (SqlConnection conn = new SqlConnection(Models.Funcoes.ConnString(false)))
                    {
                        conn.Open();

                        string sql = @"
                            SELECT * 
                            FROM MunicípiosIBGE WITH (NOLOCK) 
                            WHERE UF=@uf 
                                AND Munic=@munic
                            ORDER BY Distr";

                        using (SqlCommand cmd = new SqlCommand(sql, conn))
                        {
                            // Splits the code into its first two characters (the state) and its
                            // last five (the municipality). For "3512345" that gives "35" and
                            // "12345". A code of another length gives overlapping or shortened
                            // parts.
                            cmd.Parameters.Add("@uf", SqlDbType.NVarChar).Value = Strings.Left(codIbge, 2);
                            cmd.Parameters.Add("@munic", SqlDbType.NVarChar).Value = Strings.Right(codIbge, 5);
                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                if (dr.HasRows && dr.Read())
                                {
                                    string UF;
                                    // Turns the stored state name into an abbreviation after
                                    // cleaning it and removing accents and case, so "São Paulo"
                                    // matches "sao paulo".
                                    switch (Models.Funcoes.removeAcentos(Models.Funcoes.limpaLetras(Convert.ToString(Models.Funcoes.DbNull(dr, "NomeUF")))).ToLower())
                                    {
                                        case "rondonia":
                                            UF = "RO";
                                            break;
                                        case "acre":
                                            UF = "AC";
                                            break;
                                        case "amazonas":
                                            UF = "AM";
                                            break;
                                        case "roraima":
                                            UF = "RR";
                                            break;
                                        case "para":
                                            UF = "PA";
                                            break;
                                        case "amapa":
                                            UF = "AP";
                                            break;
                                        case "tocantins":
                                            UF = "TO";
                                            break;
                                        case "maranhao":
                                            UF = "MA";
                                            break;
                                        case "piaui":
                                            UF = "PI";
                                            break;
                                        case "ceara":
                                            UF = "CE";
                                            break;
                                        case "rio grande do norte":
                                            UF = "RN";
                                            break;
                                        case "paraiba":
                                            UF = "PB";
                                            break;
                                        case "pernambuco":
                                            UF = "PE";
                                            break;
                                        case "alagoas":
                                            UF = "AL";
                                            break;
                                        case "sergipe":
                                            UF = "SE";
                                            break;
                                        case "bahia":
                                            UF = "BA";
                                            break;
                                        case "minas gerais":
                                            UF = "MG";
                                            break;
                                        case "espirito santo":
                                            UF = "ES";
                                            break;
                                        case "rio de janeiro":
                                            UF = "RJ";
                                            break;
                                        case "sao paulo":
                                            UF = "SP";
                                            break;
                                        case "parana":
                                            UF = "PR";
                                            break;
                                        case "santa catarina":
                                            UF = "SC";
                                            break;
                                        case "rio grande do sul":
                                            UF = "RS";
                                            break;
                                        case "mato grosso do sul":
                                            UF = "MS";
                                            break;
                                        case "mato grosso":
                                            UF = "MT";
                                            break;
                                        case "goias":
                                            UF = "GO";
                                            break;
                                        case "distrito federal":
                                            UF = "DF";
                                            break;
                                        default:
                                            // An unrecognised state name gives an empty
                                            // abbreviation, so the result ends in "/".
                                            UF = "";
                                            break;
                                    }
                                    // The municipality name is trimmed and upper-cased, so the
                                    // result looks like "CITY NAME/SP".
                                    return (Convert.ToString(Models.Funcoes.DbNull(dr, "NomeMunic")).Trim().ToUpper()) + "/" + UF;
                                }
                                else
                                {
                                    return string.Empty;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the failure with method and class names, then rethrows a new Exception that
                // carries only the message text and source.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(string.Format("Function: {1}{0}Message: {2}{0}Source: {3}", Environment.NewLine, "BuscaCodMunicipioIBGE", ex.Message, ex.Source));
            }
        }
    }
}
