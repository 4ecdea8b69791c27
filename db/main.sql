-- Schema of the main database (Funcoes.ConnString: Web.config "servidor" = App_Data/main.db), for the
-- SQL Server stand-in stubs/SqlClient (SQLite underneath). start.sh makes .run/www/App_Data/main.db from
-- this file when that file is missing: delete it to rebuild it after changing this file.
--
-- How to add a table (when a job needs it; only the tables and columns the code reads or writes):
--  * One CREATE TABLE per table, in plain SQL that the sqlite3 shell accepts (no GO, no dbo., no IDENTITY(1,1),
--    no (MAX): write nvarchar), names exactly as the code spells them, accents included, quoted "Usuário".
--  * SQL Server type names, as the real table has them: int, bigint, smallint, tinyint, bit, decimal(p,s) /
--    numeric(p,s), money, float, real, datetime, smalldatetime, date, time, char(n), varchar(n), nchar(n),
--    nvarchar(n), text, ntext, uniqueidentifier, varbinary(n). The stand-in gives the code the values in the
--    CLR type SqlClient would (int -> Int32, bit -> Boolean, money/decimal(p,s) -> Decimal with that scale,
--    datetime/date -> DateTime, time -> TimeSpan), from these declared names.
--  * The identity column: INTEGER PRIMARY KEY AUTOINCREMENT (SQLite numbers it and, as IDENTITY, never gives a deleted
--    id again; it reads back as Int32; SCOPE_IDENTITY() works).
--  * Every text column: COLLATE NOCASE, because SQL Server compares text without case (the stand-in makes
--    NOCASE Unicode-aware and blind to trailing spaces, as SQL Server's default collation).
--  * Defaults: DEFAULT 0, DEFAULT '', and for GETDATE(): DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')).
--  * Values in INSERTs here: dates as 'yyyy-MM-dd HH:mm:ss.fff' (the stored form), bit as 0/1. Rows only for
--    settings; tests put their own data in.
--  * Foreign keys (col int REFERENCES Parent (Key)) are enforced by the stand-in as SQL Server enforces them, with its
--    error text (547: table and column): declare the ones the code relies on, with the parent table here too.

-- Users of the back office and the mobile apps (Usuario.ValidarUsuario, ValidarInativacao, ValidarExpediente*).
CREATE TABLE Senhas (
    "IDUsuário" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    EmailCadastro nvarchar(100) COLLATE NOCASE,
    SenhaSis nvarchar(50) COLLATE NOCASE,
    "UsuárioInativo" bit DEFAULT 0,
    LimitaAcesso bit DEFAULT 0,
    TrabalhaFeriados bit DEFAULT 0,
    ConfiguraPortal bit DEFAULT 0,
    "Funcionário" int,
    "NívelLiberação" int DEFAULT 0,
    Empresa int,
    FeedbackUsuario bit,
    "DataDesativação" datetime,
    EscondeTelefoneOS bit DEFAULT 0,
    ControlaRastreabilidade bit DEFAULT 0,
    OSMobileAlteraEtapa bit DEFAULT 0,
    OSMobileNaoEnviaCritica bit DEFAULT 0,
    Email nvarchar(100) COLLATE NOCASE,
    CopiaEmail bit DEFAULT 0,
    "NãoListarTarefas" bit DEFAULT 0,
    GruposProdBloqueados nvarchar(200) COLLATE NOCASE,
    AllFinanceiro bit DEFAULT 0,
    AllLiberacao bit DEFAULT 0,
    AllTecnica bit DEFAULT 0,
    AllVendas bit DEFAULT 0,
    VisualizaVendedores bit DEFAULT 0,
    VisualizaTecnico bit DEFAULT 0,
    VisualizaOs bit DEFAULT 0,
    AcessaHorus bit DEFAULT 0,
    AcessaRoteirizacaoOs bit DEFAULT 0,
    HorusOcultaValores bit DEFAULT 0,
    Nome nvarchar(100) COLLATE NOCASE,
    MobileCtrlEstTec bit DEFAULT 0,
    MobileLibEstTec bit DEFAULT 0,
    "ExcluiOrçamento" bit DEFAULT 0,
    "EmailCópias" nvarchar(500) COLLATE NOCASE,
    CriaEditaRelGerador bit DEFAULT 0,
    ControlaAcessoGerador bit DEFAULT 0
);

-- Working hours of the users whose LimitaAcesso is set (Dia: 1 = Sunday, as DATEPART(WEEKDAY)).
CREATE TABLE SenhasHorarios (
    "IDUsuArio" int,
    Dia int,
    IniciaManha datetime,
    FimManha datetime,
    InicioTarde datetime,
    FimTarde datetime
);

CREATE TABLE Feriados (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Data datetime
);

-- Appointments of users and prospects' contacts (Models/V2/Agenda.cs, AgendaController).
CREATE TABLE Agenda (
    CodAtividade INTEGER PRIMARY KEY AUTOINCREMENT,
    Atividade nvarchar(1) COLLATE NOCASE,
    Data datetime,
    Hora datetime,
    "Duração" datetime,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Empresa nvarchar(100) COLLATE NOCASE,
    Contato nvarchar(100) COLLATE NOCASE,
    Telefone nvarchar(50) COLLATE NOCASE,
    Status nvarchar(1) COLLATE NOCASE,
    Detalhes ntext COLLATE NOCASE,
    CodContato int,
    Fim datetime,
    Local nvarchar(100) COLLATE NOCASE,
    CodCancelamento int,
    "UsuárioCadastro" nvarchar(50) COLLATE NOCASE
);

CREATE TABLE ProspectsContatos (
    CodContato INTEGER PRIMARY KEY AUTOINCREMENT,
    CodProspect int,
    Nome nvarchar(100) COLLATE NOCASE,
    Fone1 nvarchar(20) COLLATE NOCASE,
    Fone2 nvarchar(20) COLLATE NOCASE,
    Celular nvarchar(20) COLLATE NOCASE,
    Fax nvarchar(20) COLLATE NOCASE,
    Email nvarchar(100) COLLATE NOCASE,
    Skype nvarchar(50) COLLATE NOCASE,
    MSN nvarchar(50) COLLATE NOCASE,
    Outros nvarchar(100) COLLATE NOCASE,
    Nascimento datetime,
    Setor nvarchar(50) COLLATE NOCASE,
    "Função" nvarchar(50) COLLATE NOCASE,
    "Observações" ntext COLLATE NOCASE,
    Origem int,
    CodCliente int,
    Inativo bit DEFAULT 0
);

CREATE TABLE "ProspectsAçãoVendas" (
    "CodAção" INTEGER PRIMARY KEY AUTOINCREMENT,
    Data datetime,
    Hora datetime,
    CodProspect int,
    Interesse int,
    Vendedor int,
    Contato int,
    Probabilidade int,
    "Duração" datetime,
    ProxContato datetime,
    ProxContatoHora datetime,
    "Descrição" ntext COLLATE NOCASE,
    "Ação" int,
    Latitude decimal(18,8),
    Longitude decimal(18,8),
    codAtividade int REFERENCES Agenda (CodAtividade)
);

-- Where each unit's Sigma monitoring database is (Funcoes.connStringSigma, ConexaoSigma.cs): Servidor is the
-- "Data Source" of the Sigma connection, here the stand-in's second file.
CREATE TABLE "ConexãoSigma" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Unidade int,
    IDSigma int,
    IDGrupoSigma int,
    QtDigitosSigma int,
    "TipoConexão" int DEFAULT 0,
    Servidor nvarchar(100) COLLATE NOCASE,
    Banco nvarchar(100) COLLATE NOCASE,
    BancoCorporativo nvarchar(100) COLLATE NOCASE,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Senha nvarchar(50) COLLATE NOCASE,
    ServidorIris nvarchar(100) COLLATE NOCASE,
    BancoIris nvarchar(100) COLLATE NOCASE,
    UsuarioIris nvarchar(50) COLLATE NOCASE,
    SenhaIris nvarchar(50) COLLATE NOCASE,
    BancoMDBIris nvarchar(200) COLLATE NOCASE,
    ChaveInicial nvarchar(50) COLLATE NOCASE,
    SenhaIrisMDB nvarchar(50) COLLATE NOCASE,
    "IdentificaçãoServidor" nvarchar(100) COLLATE NOCASE,
    EventosIgnorar nvarchar(500) COLLATE NOCASE,
    ParceiraIris nvarchar(50) COLLATE NOCASE,
    TokenSigmaCloud nvarchar(500) COLLATE NOCASE,
    "VersãoNova" bit DEFAULT 0,
    PesquisaChaveGeral bit DEFAULT 0,
    "ConexãoPadrão" bit DEFAULT 0,
    "NovaVersãoIris" bit DEFAULT 0,
    Inativo bit DEFAULT 0
);
INSERT INTO "ConexãoSigma" (Unidade, IDSigma, "TipoConexão", Servidor, Banco, "Usuário", Senha, "ConexãoPadrão")
VALUES (1, 1, 0, 'App_Data/sigma.db', 'sigma', 'sa', 'senha', 1);

-- Customers (Portal.ValidarClientesPortal: the portal's sign-in by code, e-mail or CPF/CNPJ; SenhaOnline is the
-- portal password, stored as Funcoes.CriptografaSenha gives it).
CREATE TABLE Clientes (
    CodCliente INTEGER PRIMARY KEY AUTOINCREMENT,
    Nome nvarchar(100) COLLATE NOCASE,
    Unidade int,
    CGCCPF nvarchar(20) COLLATE NOCASE,
    Email nvarchar(100) COLLATE NOCASE,
    SenhaOnline nvarchar(50) COLLATE NOCASE,
    Inativo bit DEFAULT 0,
    Fantasia nvarchar(100) COLLATE NOCASE,
    "Endereço" nvarchar(100) COLLATE NOCASE,
    NumCasa nvarchar(10) COLLATE NOCASE,
    "ComplEndereço" nvarchar(50) COLLATE NOCASE,
    Bairro nvarchar(50) COLLATE NOCASE,
    Cidade nvarchar(50) COLLATE NOCASE,
    Estado nvarchar(2) COLLATE NOCASE,
    Latitude float,
    Longitude float,
    Fone1 nvarchar(20) COLLATE NOCASE,
    Fone2 nvarchar(20) COLLATE NOCASE,
    Celular nvarchar(20) COLLATE NOCASE,
    CelularOS nvarchar(20) COLLATE NOCASE,
    "ReferênciaSigma" nvarchar(50) COLLATE NOCASE,
    AceitandoOS bit DEFAULT 0,
    Empresa int,
    Tipo nchar(1) COLLATE NOCASE,
    Cep nvarchar(10) COLLATE NOCASE,
    FaturaLote bit DEFAULT 0,
    SigmaBloqueado bit DEFAULT 0,
    SigmaBloqueioData datetime,
    ValorME money,
    "EndereçoCobrança" nvarchar(100) COLLATE NOCASE,
    "NumCasaCobrança" nvarchar(10) COLLATE NOCASE,
    "BairroCobrança" nvarchar(50) COLLATE NOCASE,
    "Praça" nvarchar(50) COLLATE NOCASE,
    "EstadoCobrança" nvarchar(2) COLLATE NOCASE,
    "ComplementoEndCobrança" nvarchar(50) COLLATE NOCASE,
    "CEPCobrança" nvarchar(10) COLLATE NOCASE,
    TaxaBoletos bit DEFAULT 0,
    "InscriçãoEstadual" nvarchar(20) COLLATE NOCASE,
    Consumidor bit DEFAULT 0,
    ListaChaves nvarchar(500) COLLATE NOCASE,
    ValorNF money,
    DiaVencimento int,
    ValorComodato money,
    PrimeiroFaturamento datetime,
    TipoFaturamento int,
    ClienteMestre int,
    Cancelamento datetime,
    Modalidade nvarchar(1) COLLATE NOCASE,
    DataCadastro datetime,
    AlteroSenhaPadrao bit,
    MotivoCancelamento nvarchar(200) COLLATE NOCASE,
    RG nvarchar(20) COLLATE NOCASE,
    "OrgãoEmissorRG" nvarchar(20) COLLATE NOCASE,
    EstadoNaturalidade nvarchar(2) COLLATE NOCASE,
    "DataEmissãoRG" datetime,
    Naturalidade nvarchar(50) COLLATE NOCASE,
    Pai nvarchar(100) COLLATE NOCASE,
    "Mãe" nvarchar(100) COLLATE NOCASE,
    Nascimento datetime,
    "Gênero" nvarchar(1) COLLATE NOCASE,
    Representante nvarchar(100) COLLATE NOCASE,
    RgRepresentante nvarchar(20) COLLATE NOCASE,
    CPFRepresentante nvarchar(20) COLLATE NOCASE,
    RepresentanteDataNascimento datetime,
    "EndereçoRepresentante" nvarchar(100) COLLATE NOCASE,
    NumRepesentante nvarchar(10) COLLATE NOCASE,
    FoneRepresentante nvarchar(20) COLLATE NOCASE,
    CelularRepresentante nvarchar(20) COLLATE NOCASE,
    CidadeRepresentante nvarchar(50) COLLATE NOCASE,
    EstadoRepresentante nvarchar(2) COLLATE NOCASE,
    ContatoRepresentante nvarchar(50) COLLATE NOCASE,
    CepRepresentante nvarchar(10) COLLATE NOCASE,
    EmailRepresentante nvarchar(100) COLLATE NOCASE,
    FaxRepresentante nvarchar(20) COLLATE NOCASE,
    "EmailCobrança" nvarchar(100) COLLATE NOCASE,
    "TelefoneCobrança" nvarchar(20) COLLATE NOCASE,
    "EndereçoNF" nvarchar(100) COLLATE NOCASE,
    NumCasaNF nvarchar(10) COLLATE NOCASE,
    BairroNF nvarchar(50) COLLATE NOCASE,
    CidadeNF nvarchar(50) COLLATE NOCASE,
    EstadoNF nvarchar(2) COLLATE NOCASE,
    CEPNF nvarchar(10) COLLATE NOCASE,
    ComplementoNF nvarchar(50) COLLATE NOCASE,
    EmailNotaDigital nvarchar(100) COLLATE NOCASE,
    "Técnico" int,
    "BrasPagNomeCartão" nvarchar(50) COLLATE NOCASE,
    "BrasPagNúmeroCartão" nvarchar(50) COLLATE NOCASE,
    BrasPagExpiracao nvarchar(10) COLLATE NOCASE,
    BrasPagCCV nvarchar(10) COLLATE NOCASE,
    InCardToken nvarchar(100) COLLATE NOCASE,
    Gecom int,
    "OrçamentoOrigem" int,
    Fax nvarchar(20) COLLATE NOCASE,
    "CodTabelaPreçosVinculada" int,
    "Área" int,
    "SubÁrea" int,
    SigmaLocalizaPainel nvarchar(200) COLLATE NOCASE,
    CodigoSigma int,
    IdColaboradorSigma int,
    NaoExibeMySecurity bit DEFAULT 0,
    Foto ntext COLLATE NOCASE,
    FormaPagamento int,
    IncardTokenInside nvarchar(100) COLLATE NOCASE,
    "CodSituação" int,
    "CodOcupação" int,
    Contato1 nvarchar(50) COLLATE NOCASE,
    "InscriçãoMunicipal" nvarchar(20) COLLATE NOCASE,
    NotaPersonalizada bit DEFAULT 0,
    textoNF1 nvarchar(200) COLLATE NOCASE,
    textoNF2 nvarchar(200) COLLATE NOCASE,
    textoNF3 nvarchar(200) COLLATE NOCASE,
    textoNF4 nvarchar(200) COLLATE NOCASE,
    textoNF5 nvarchar(200) COLLATE NOCASE,
    textoNF6 nvarchar(200) COLLATE NOCASE,
    textoNF7 nvarchar(200) COLLATE NOCASE,
    textoNF8 nvarchar(200) COLLATE NOCASE,
    textoNF9 nvarchar(200) COLLATE NOCASE,
    textoNF10 nvarchar(200) COLLATE NOCASE,
    TpISS nvarchar(2) COLLATE NOCASE,
    "MunicípioISS" nvarchar(50) COLLATE NOCASE,
    EstadoISS nvarchar(2) COLLATE NOCASE,
    SemDescontoBoleto bit DEFAULT 0,
    PercDescontoBoleto money
);

-- The customer portal's settings per unit (a unit without a row has no portal).
CREATE TABLE ConfiguracoesPortal (
    ConPor_Codigo INTEGER PRIMARY KEY AUTOINCREMENT,
    CodInterno int,
    Uni_Codigo int,
    ConfigPortalBloqueiaInativos bit NOT NULL DEFAULT 0,
    ConPor_Servidor nvarchar(300) COLLATE NOCASE,
    ConPor_Email nvarchar(300) COLLATE NOCASE,
    ConPor_Nome nvarchar(300) COLLATE NOCASE,
    ConPor_Autentica bit,
    ConPor_Usuario nvarchar(50) COLLATE NOCASE,
    ConPor_Senha nvarchar(50) COLLATE NOCASE,
    ConPor_Porta nvarchar(10) COLLATE NOCASE,
    ConPor_SSL int,
    ConPor_Leitura bit,
    ConPor_Copia bit,
    ConPor_EnviaEmailViagem bit,
    ConPor_EmailViagem nvarchar(300) COLLATE NOCASE,
    ConPor_LimitaOs bit,
    ConPor_BolEntradaConfirmada bit,
    ConPor_NfsOcultarInfos bit,
    ConPor_NfsOcultarLink bit,
    ConPor_BolExibeOriginal bit,
    ConPor_StyleExibeAbertura bit,
    ConPor_StyleExibeAviso bit,
    ConPor_ExibeAlteracaoCadastro bit,
    ConPor_EmailAlteracaoCadastro nvarchar(1000) COLLATE NOCASE,
    ConPor_EmailSac nvarchar(1000) COLLATE NOCASE,
    ConPor_ExibeAlteracaoCartao bit,
    ConPor_EmailAlteracaoCartao nvarchar(1000) COLLATE NOCASE,
    ConPor_ExibeChavesAvisoViagem bit,
    ConPor_EnviarAvisoAberturaOs bit,
    ConPor_EmailOs nvarchar(1000) COLLATE NOCASE,
    ConPor_ExibirOsFechadas bit,
    ConPor_AbrirOsSemFaturamento bit,
    ComPor_OsSemTecnico int,
    ComPor_BolOcultaFormasPgto bit,
    ComPor_OSEmpresaPadrao nvarchar(4) COLLATE NOCASE,
    ComPor_BolAtualizaBoletos bit,
    ComPor_EmpresaPadraoOS bit,
    ComPor_PagamentoCartaoAtivo bit,
    ConPor_ExibeMensagemAberturaOS bit,
    ConPor_MensagemAberturaOS nvarchar(1000) COLLATE NOCASE,
    ConPor_AlteraFormaPgtoAutomatico bit,
    ConPor_ChaveResidenciaViagem bit,
    ConPor_MensagemSMSConfirmacaoPgto nvarchar(600) COLLATE NOCASE,
    ConPor_AssuntoEmailConfirmacaoPgto nvarchar(600) COLLATE NOCASE,
    ConPor_MensagemEmailConfirmacaoPgto nvarchar(600) COLLATE NOCASE,
    ConfigPortalAceite char(1) COLLATE NOCASE,
    ConfigPortalOS char(1) COLLATE NOCASE,
    ConfigPortalSAC char(1) COLLATE NOCASE,
    ConfigPortalNFE char(1) COLLATE NOCASE,
    ConfigPortalContrato char(1) COLLATE NOCASE,
    ConfigPortalBoleto char(1) COLLATE NOCASE,
    ConfigPortalEventos char(1) COLLATE NOCASE,
    ConfigPortalRastreamento char(1) COLLATE NOCASE,
    ConfigPortalDadosConta char(1) COLLATE NOCASE,
    ConfigPortalCartaoCredito char(1) COLLATE NOCASE,
    ConfigPortalFoneUtil char(1) COLLATE NOCASE,
    ConfigPortalDocumentoUtil char(1) COLLATE NOCASE,
    ConfigPortalViagem char(1) COLLATE NOCASE,
    VisualizaDetalhesContrato char(1) COLLATE NOCASE,
    LimiteDiasVisualizaCritica int NOT NULL DEFAULT 0,
    ConfigPortalListaChave bit NOT NULL DEFAULT 0,
    ConfigPortalValidaCartaoCredito bit NOT NULL DEFAULT 1,
    ConfigPortalVisualizaFaturaCartaoVencida bit NOT NULL DEFAULT 0,
    ConfigPortalTema text COLLATE NOCASE,
    LimiteDataRetroativa datetime,
    ConfigBoletosAssessoria bit NOT NULL DEFAULT 0
);

-- Units (branches). ModLib: the mask of the modules enabled for the unit (position 10 'A' = customer portal).
CREATE TABLE Unidades (
    CodUnidade INTEGER PRIMARY KEY AUTOINCREMENT,
    Unidade nvarchar(100) COLLATE NOCASE,
    ModLib nvarchar(50) COLLATE NOCASE,
    "EndereçoExternoIntegra" nvarchar(200) COLLATE NOCASE,
    "EndereçoInternoIntegra" nvarchar(200) COLLATE NOCASE,
    TituloEmailMBX nvarchar(200) COLLATE NOCASE,
    CorpoEmailMBX ntext COLLATE NOCASE,
    LibValorMinimo money,
    BoletosMascararCPFCNPJ bit DEFAULT 0,
    EnviaSMSDeslocamentoOS bit DEFAULT 0,
    "TextoSMSDeslocamento" nvarchar(500) COLLATE NOCASE,
    TipoEnvioWhats int,
    UsaServidorWhats bit DEFAULT 0,
    S3Ativo bit DEFAULT 0,
    OrcDll bit DEFAULT 0,
    OSsOcultarProdEstZero bit DEFAULT 0,
    "OcultaDadosZeradosOrçamento" bit DEFAULT 0,
    UsaDescAlterOrc bit DEFAULT 0,
    "UsaIndicaçãoCliente" bit DEFAULT 0,
    DocumentIDFirebase nvarchar(50) COLLATE NOCASE,
    "BloquearProdutosSemAtualização" int,
    "BloquearProdutosSemAtualizaçãoTipo" int,
    "DiasSemAtualização" int,
    OrcOcultarProdEstZero bit DEFAULT 0,
    "DecompoeKitOrçamento" bit DEFAULT 0,
    Ent275Custo bit DEFAULT 0,
    UsaDescAlterMobile bit DEFAULT 0,
    "OSMobileEmailAlteraçãoCentral" nvarchar(200) COLLATE NOCASE,
    TempoBloqueioCentralSigma real,
    SyvaniaApi nvarchar(200) COLLATE NOCASE,
    SyvaniaApiKey nvarchar(200) COLLATE NOCASE,
    SyvaniaChannelReturn nvarchar(100) COLLATE NOCASE,
    SyvaniaVersion int,
    SyvaniaLogin nvarchar(100) COLLATE NOCASE,
    SyvaniaPass nvarchar(100) COLLATE NOCASE,
    SyvaniaCloseSession decimal(18,2),
    SyvaniaEnviaTemplate bit,
    UrlAmbienteS3 nvarchar(200) COLLATE NOCASE,
    ChaveAcessoS3 nvarchar(100) COLLATE NOCASE,
    ChaveSecretS3 nvarchar(100) COLLATE NOCASE,
    OSSupervisorOSM bit DEFAULT 0,
    OSSupervisorOSV bit DEFAULT 0,
    OSSupervisorOSP bit DEFAULT 0,
    OSSupervisorOSA bit DEFAULT 0,
    OSSupervisorOSR bit DEFAULT 0,
    OSSupervisorOSI bit DEFAULT 0,
    "NãoListarOSAtendidaParaAvaliação" bit DEFAULT 0,
    ExibeApoliceMoninfo bit DEFAULT 0,
    UsaAceite bit DEFAULT 0,
    OSSolicitaMotivoAgenda bit DEFAULT 0,
    UsaServerEmailsAceite bit DEFAULT 0,
    "NãoSolicitarRepresentanteContratos" bit DEFAULT 0
);

-- The units each user may reach (Unidade.BuscarUnidades).
CREATE TABLE SenhasUnidades (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Unidade int
);

-- Companies of the group, each in a unit (Widgets, Funcoes.retornaConciliadas).
CREATE TABLE Empresas (
    CodEmpresa INTEGER PRIMARY KEY AUTOINCREMENT,
    Unidade int,
    Fantasia nvarchar(100) COLLATE NOCASE,
    CGC nvarchar(20) COLLATE NOCASE,
    ChaveBearerSecreJalralix nvarchar(200) COLLATE NOCASE,
    "RazãoSocial" nvarchar(100) COLLATE NOCASE,
    "Endereço" nvarchar(100) COLLATE NOCASE,
    Bairro nvarchar(50) COLLATE NOCASE,
    "Município" nvarchar(50) COLLATE NOCASE,
    Uf nvarchar(2) COLLATE NOCASE,
    Telefone nvarchar(20) COLLATE NOCASE,
    CEP nvarchar(10) COLLATE NOCASE,
    Logo varbinary(8000),
    "InscriçãoMunicipal" nvarchar(20) COLLATE NOCASE,
    "LocaçãoUsaContador" bit DEFAULT 0,
    Conciliadora int,
    "BloquearProdutosSemAtualização" int,
    "BloquearProdutosSemAtualizaçãoTipo" int,
    "DiasSemAtualização" int,
    SerasaProducao bit DEFAULT 0,
    "SerasaUsuário" nvarchar(50) COLLATE NOCASE,
    SerasaSenha nvarchar(50) COLLATE NOCASE,
    SerasaScore bit DEFAULT 0,
    SerasaTipoConsulta nvarchar(1) COLLATE NOCASE,
    SyvaniaChannel nvarchar(100) COLLATE NOCASE,
    SyvaniaAgent nvarchar(100) COLLATE NOCASE,
    ChaveConSecreJalralix nvarchar(200) COLLATE NOCASE,
    "LogoOrçamentos" varbinary(8000),
    LinkConsultaNotaPortal nvarchar(500) COLLATE NOCASE,
    "InscriçãoEstadual" nvarchar(20) COLLATE NOCASE,
    "NomenclaturaNotaCobrança" bit DEFAULT 0,
    AceiteDigitalComFoto bit DEFAULT 0,
    AceiteFotoOpcional bit DEFAULT 0,
    CertificadoAceiteEnvolvidos bit DEFAULT 0,
    Gerente nvarchar(50) COLLATE NOCASE,
    Email nvarchar(100) COLLATE NOCASE
);

-- Quotes (sales); Widgets sums them by month of Fechamento (or of Liberação). CodInterno is the identity;
-- Planílha, the number that ties the quote to its items, comes from Funcoes.addPlanilha.
CREATE TABLE "Orçamentos" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    Empresa int,
    Vendedor int,
    Status nvarchar(1) COLLATE NOCASE,
    Fechamento datetime,
    "Liberação" datetime,
    TotalProdutos money,
    "TotalServiços" money,
    ValorCrea money,
    ValorMonitoramento money,
    ValorComodato money,
    Cliente int,
    "Emissão" datetime,
    "NumOrçamento" int,
    ClienteNome nvarchar(100) COLLATE NOCASE,
    ClienteNovo int,
    Gecom int,
    FormaPagto int,
    "CondiçãoPagto" int,
    "PréOrçamento" int,
    Observ ntext COLLATE NOCASE,
    Desconto money,
    Prospect int,
    CodContato int,
    "DescontoServiços" money,
    "PDescontoServiços" real,
    "VeículosSeguro" money,
    "VeículosAssistência" money,
    valorEntrada float,
    CGCCPF nvarchar(100) COLLATE NOCASE,
    "Inscrição" nvarchar(100) COLLATE NOCASE,
    "Endereço" nvarchar(100) COLLATE NOCASE,
    "Número" nvarchar(100) COLLATE NOCASE,
    Bairro nvarchar(100) COLLATE NOCASE,
    Cidade nvarchar(100) COLLATE NOCASE,
    UF nvarchar(100) COLLATE NOCASE,
    Fone nvarchar(100) COLLATE NOCASE,
    Fax nvarchar(100) COLLATE NOCASE,
    Celular nvarchar(100) COLLATE NOCASE,
    CEP nvarchar(100) COLLATE NOCASE,
    Validade datetime,
    "OrgãoEmissorRG" nvarchar(100) COLLATE NOCASE,
    "MesesRetornoLocação" int,
    Titulo nvarchar(100) COLLATE NOCASE,
    "TipoServiço" int,
    Fantasia nvarchar(100) COLLATE NOCASE,
    "InscriçãoMunicipal" nvarchar(100) COLLATE NOCASE,
    "ComplEndereço" nvarchar(100) COLLATE NOCASE,
    Email nvarchar(100) COLLATE NOCASE,
    "EndereçoCobrança" nvarchar(100) COLLATE NOCASE,
    "NumCasaCobrança" nvarchar(100) COLLATE NOCASE,
    "BairroCobrança" nvarchar(100) COLLATE NOCASE,
    "TelefoneCobrança" nvarchar(100) COLLATE NOCASE,
    "CidadeCobrança" nvarchar(100) COLLATE NOCASE,
    "EstadoCobrança" nvarchar(100) COLLATE NOCASE,
    "CEPCobrança" nvarchar(100) COLLATE NOCASE,
    "EmailCobrança" nvarchar(100) COLLATE NOCASE,
    "EndereçoNF" nvarchar(100) COLLATE NOCASE,
    NumCasaNF nvarchar(100) COLLATE NOCASE,
    BairroNF nvarchar(100) COLLATE NOCASE,
    CidadeNF nvarchar(100) COLLATE NOCASE,
    EstadoNF nvarchar(100) COLLATE NOCASE,
    CEPNF nvarchar(100) COLLATE NOCASE,
    EmailNotaDigital nvarchar(100) COLLATE NOCASE,
    Representante nvarchar(100) COLLATE NOCASE,
    "EndereçoRepresentante" nvarchar(100) COLLATE NOCASE,
    NumRepresentante nvarchar(100) COLLATE NOCASE,
    BairroRepresentante nvarchar(100) COLLATE NOCASE,
    CidadeRepresentante nvarchar(100) COLLATE NOCASE,
    EstadoRepresentante nvarchar(100) COLLATE NOCASE,
    RGRepresentante nvarchar(100) COLLATE NOCASE,
    CPFRepresentante nvarchar(100) COLLATE NOCASE,
    CepRepresentante nvarchar(100) COLLATE NOCASE,
    Telefone bit,
    GPRS bit,
    Radio bit,
    Internet bit,
    HoraTeste nvarchar(100) COLLATE NOCASE,
    TesteRadio int,
    TipoInternet nvarchar(100) COLLATE NOCASE,
    Area nvarchar(100) COLLATE NOCASE,
    FPgto nvarchar(100) COLLATE NOCASE,
    estadoCivil nvarchar(100) COLLATE NOCASE,
    naturalidade nvarchar(100) COLLATE NOCASE,
    "Gênero" nvarchar(100) COLLATE NOCASE,
    nascimento datetime,
    pai nvarchar(100) COLLATE NOCASE,
    "mãe" nvarchar(100) COLLATE NOCASE,
    EstadoNaturalidade nvarchar(100) COLLATE NOCASE,
    CodTabela int,
    VeiculosMensal money,
    "VeículosComodato" money,
    "ContatoJurídica1" nvarchar(100) COLLATE NOCASE,
    VencimentoPor int,
    NParcelas int,
    VencInt int,
    VencDias int,
    Modalidade nvarchar(1) COLLATE NOCASE,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    "UsuárioAbertura" nvarchar(50) COLLATE NOCASE,
    VeiculosQuantidade int,
    PDesconto real,
    "Comissão" money,
    "HoraEmissão" datetime,
    "EventosOrçamento" ntext COLLATE NOCASE,
    ObsCancelamentos nvarchar(200) COLLATE NOCASE,
    "DataEmissãoRG" datetime,
    RGCliente nvarchar(20) COLLATE NOCASE,
    "Observações" ntext COLLATE NOCASE,
    DiaVcto int,
    Financiado bit DEFAULT 0,
    "BrasPagNomeCartão" nvarchar(100) COLLATE NOCASE,
    "BrasPagNúmeroCartão" nvarchar(200) COLLATE NOCASE,
    BrasPagCCV nvarchar(100) COLLATE NOCASE,
    BrasPagExpiracao nvarchar(10) COLLATE NOCASE,
    EmiteVenda bit DEFAULT 0,
    EmiteMonitoramento bit DEFAULT 0,
    ComplementoNF nvarchar(100) COLLATE NOCASE,
    "ComplementoEndCobrança" nvarchar(100) COLLATE NOCASE,
    FaturarVendaDireta bit DEFAULT 0,
    idAceite int,
    emailRepresentante nvarchar(200) COLLATE NOCASE
);

-- Sales targets per salesperson and month (Widgets: the "meta").
CREATE TABLE "PrevisãoVendas" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Vendedor int,
    "Mês" int,
    Ano int,
    Vendas money,
    Monitoramento money
);

-- Lists of codes kept per entity (CodEntidade; 117 = SAC ticket types, TiposAtendimentoSAC).
CREATE TABLE DadosEntidades (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodEntidade int,
    Codigo nvarchar(10) COLLATE NOCASE,
    Descreve nvarchar(100) COLLATE NOCASE,
    Unidade int,
    Inativa bit DEFAULT 0
);

-- Customer service tickets (Reclamacoes.gravarReclamacao: AllManagerSAC, SAC).
CREATE TABLE "SACReclamações" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Data datetime,
    Hora datetime,
    Cliente int,
    Contato nvarchar(50) COLLATE NOCASE,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    "Reclamação" ntext COLLATE NOCASE,
    Origem nchar(1) COLLATE NOCASE,
    "Ação" nchar(1) COLLATE NOCASE,
    Status nchar(1) COLLATE NOCASE,
    Tipo nchar(3) COLLATE NOCASE,
    Setor int,
    Portal bit,
    "PrazoAçãoImediata" datetime,
    "AçãoImediata" ntext COLLATE NOCASE,
    "ResponsávelAçãoImediata" nvarchar(50) COLLATE NOCASE,
    "AçãoImediataRealizado" datetime,
    "PrazoAçãoCorretiva" datetime,
    "AçãoCorretiva" ntext COLLATE NOCASE,
    "ResponsávelAçãoCorretiva" nvarchar(50) COLLATE NOCASE,
    "AçãoCorretivaRealizado" datetime,
    "PlanoAçãoPrevisto" datetime,
    Procedente bit
);

-- Positions of the field staff (technicians, salesmen) sent by the mobile apps (Geolocalizacao.registraGeocoder,
-- VendasMobile.registraGeocoder); CodCliente is the person's code (a Clientes row). Evento: 'S' a plain position.
CREATE TABLE "GeoLocalização" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    DataEvento datetime,
    Latitude float,
    Longitude float,
    Atividade int,
    "Precisão" float,
    Evento char(1) COLLATE NOCASE,
    CodRota int,
    InfoBateria nvarchar(30) COLLATE NOCASE
);

-- Service orders (OS). Planílha is the order's sheet number that the other OS tables (OSAtendimentos, OSProdutos,
-- OSServiços, ...) point at; Ordem the number the customer sees. Status: A open, P pending, B closed, F billed,
-- C cancelled. DataAgenda holds the day, HoraAgenda the time on 1899-12-30 (DataAgenda+HoraAgenda+2 = the moment).
CREATE TABLE OSs (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    Ordem int,
    Empresa int,
    Cliente int,
    "CodEndereço" int,
    "Técnico" int,
    Getec int,
    Vendedor int,
    Status nchar(1) COLLATE NOCASE,
    Tipo nchar(1) COLLATE NOCASE,
    Modalidade nchar(1) COLLATE NOCASE,
    Prioridade nchar(1) COLLATE NOCASE,
    Solicitante nvarchar(50) COLLATE NOCASE,
    "Observações" ntext COLLATE NOCASE,
    DataAbertura datetime,
    DataEntrega datetime,
    Agendada bit DEFAULT 0,
    DataAgenda datetime,
    HoraAgenda datetime,
    "DuraçãoAgenda" datetime,
    FimAgenda datetime,
    DataFechamento datetime,
    HoraFechamento datetime,
    DataReabertura datetime,
    "ObservaçõesFechamento" ntext COLLATE NOCASE,
    ObservacoesInternas ntext COLLATE NOCASE,
    EncodeAssinatura ntext COLLATE NOCASE,
    MobileEncerrada bit DEFAULT 0,
    MobileEncerramento datetime,
    CodCausa int,
    "CodSolução" int,
    CodCheckList int,
    Garantia bit DEFAULT 0,
    FaturaCROS bit DEFAULT 0,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    OrigemOS nvarchar(50) COLLATE NOCASE,
    Token nvarchar(100) COLLATE NOCASE,
    EmpresaSigma int,
    OSSigma int,
    CentralSigma nvarchar(20) COLLATE NOCASE,
    "Partição" nvarchar(10) COLLATE NOCASE,
    DefeitoSigma nvarchar(200) COLLATE NOCASE,
    IDDefeitoSigma int,
    "TotalServiços" money,
    TotalProdutos money,
    Gecom int,
    EventosOs ntext COLLATE NOCASE,
    EvbetorPK nvarchar(50) COLLATE NOCASE,
    DataCancelamento datetime,
    "PDescontoServiços" float,
    PlaService int,
    "FaturadoCRServiços" bit DEFAULT 0,
    ValorCREA money,
    "PlanílhaAntecipação" int,
    PDesconto float,
    Desconto money,
    "Orçamento" int,
    DataFaturamento datetime,
    "UsuárioFechamento" nvarchar(50) COLLATE NOCASE,
    "UsuárioReabertura" nvarchar(50) COLLATE NOCASE,
    Etapa int,
    MotivoReabertura nvarchar(500) COLLATE NOCASE
);

-- ---------------------------------------------------------------- Remoting: field service (OS/Sigma classes)

-- Service requests offered to a technician (OSRequisicoes): he sees (Visto), accepts (Aceito) or refuses (Cancelado)
-- one; once the office confirms it (OSConfirmada) the OS comes from its Vigzul start-up (CodStartup).
CREATE TABLE "OSRequisições" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Técnico" int,
    Visto bit DEFAULT 0,
    Aceito bit DEFAULT 0,
    Cancelado bit DEFAULT 0,
    "OSConfirmada" bit DEFAULT 0,
    CodStartup int
);

-- Installations of the Vigzul start-up process and the OS each one opened.
CREATE TABLE VigzulStartup (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "PlanílhaOS" int
);

-- Calls (dispatches) per monitored key and day, brought from the monitoring centre (ParetoDeslocamento).
CREATE TABLE Chamados (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Unidade int,
    EmpresaSigma int,
    Chave nvarchar(20) COLLATE NOCASE,
    "Partição" nvarchar(10) COLLATE NOCASE,
    Data datetime,
    Quantidade int
);

-- ---------------------------------------------------------------- Customer portal

-- The portal's social-media links: one row per unit, and the default row (Unidade null) that the
-- table's creation (AtualizaBancoScripts.AdicionarTabelaLinksRedesSociaisPortal) seeds.
CREATE TABLE ConfiguracoesPortalLinksRedesSociais (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    ConPorLinkFacebook nvarchar(200) COLLATE NOCASE,
    ConPorLinkWhatsapp nvarchar(200) COLLATE NOCASE,
    ConPorLinkInstagram nvarchar(200) COLLATE NOCASE,
    ConPorLinkTelegram nvarchar(200) COLLATE NOCASE,
    ConPorLinkLinkedin nvarchar(200) COLLATE NOCASE,
    ConPorLinkTiktok nvarchar(200) COLLATE NOCASE,
    ConPorLinkYoutube nvarchar(200) COLLATE NOCASE,
    ConPorPhone nvarchar(200) COLLATE NOCASE,
    Unidade int
);
INSERT INTO ConfiguracoesPortalLinksRedesSociais (ConPorLinkFacebook, ConPorLinkWhatsapp, ConPorLinkInstagram, ConPorLinkTelegram,
    ConPorLinkLinkedin, ConPorLinkTiktok, ConPorLinkYoutube, ConPorPhone) VALUES ('', '', '', '', '', '', '', '');

-- Receivables (duplicatas): the portal's slips, PIX and card payments (DuplicatasCliente, Boleto, URA, Syvania).
-- Saldo is what is still owed (0 = paid); Debito what was paid. FormaPagamento points at FormasPagto and, with Empresa,
-- at the bank account of BancosEmpresa that issues the slip.
CREATE TABLE ContasReceber (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    CentroResultados int,
    Remessa bit DEFAULT 0,
    Cliente int,
    Empresa int,
    "Número" int,
    Letra nvarchar(2) COLLATE NOCASE,
    "Série" nvarchar(5) COLLATE NOCASE,
    NotaFiscal int,
    "DataEmissão" datetime,
    Vencimento datetime,
    VencimentoOriginal datetime,
    DataPagamento datetime,
    ValorDuplicata money,
    Saldo money,
    Debito money,
    JurosBoleto money,
    FormaPagamento int,
    NossoNumero nvarchar(30) COLLATE NOCASE,
    BoletoLinhaDigitavel nvarchar(100) COLLATE NOCASE,
    BoletoCodigoBarras nvarchar(100) COLLATE NOCASE,
    LinkBoleto nvarchar(500) COLLATE NOCASE,
    IdInBoleto nvarchar(100) COLLATE NOCASE,
    IDUnicoPJ nvarchar(100) COLLATE NOCASE,
    PixURL nvarchar(500) COLLATE NOCASE,
    PixEmv nvarchar(500) COLLATE NOCASE,
    Assessoria bit DEFAULT 0,
    BoletoProtestado bit DEFAULT 0,
    EntradaConfirmada datetime,
    "Operação" nvarchar(10) COLLATE NOCASE,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Pago bit DEFAULT 0,
    EventosDuplicata ntext COLLATE NOCASE,
    Protesto bit DEFAULT 0
);

-- Receivables taken out (cancelled or replaced), with the original's key (CodInternoOriginal); the Mittu slip update
-- keeps the old number here before it moves the receivable to the new one.
CREATE TABLE ContasReceberEliminadas (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    DataCancelamento datetime,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    MotivoCancelamento nvarchar(200) COLLATE NOCASE,
    "Número" int,
    Letra nvarchar(2) COLLATE NOCASE,
    "Emissão" datetime,
    Vencimento datetime,
    Cliente int,
    NomeCliente nvarchar(100) COLLATE NOCASE,
    Empresa int,
    ValorDuplicata money,
    "NossoNúmero" nvarchar(30) COLLATE NOCASE,
    EventosDuplicata ntext COLLATE NOCASE,
    CodInternoOriginal int,
    CentroResultados int,
    Remessa bit DEFAULT 0,
    FormaPagamento int
);

-- Finance: the chart of accounts (CentroResultados: R revenue / D expense, grouped by Tipo; SubContas are the
-- accounts that payables, receivables and cash movements name in their CentroResultados column) and its monthly
-- budget; cheques issued; the cash entries of receivables and payables (ContasMovimento); receivables replaced by
-- a new slip (ContasReceberEliminadas); collection contacts (Cobrança). Read by the remoting dashboards
-- (ContasPagar, PlanoContas, AnaliseOrcamentaria, DisponibilidadesFinanceiras, Cobranca) and Mittu.
CREATE TABLE CentroResultados (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Descrição" nvarchar(100) COLLATE NOCASE,
    ReceitaDespesa nchar(1) COLLATE NOCASE,
    Tipo nvarchar(50) COLLATE NOCASE,
    Ordem int DEFAULT 0,
    Rateia bit DEFAULT 0,
    TpRateio int DEFAULT 0
);

CREATE TABLE SubContas (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CentroResultados int,
    "Descrição" nvarchar(100) COLLATE NOCASE
);

CREATE TABLE "CentroResultadosPrevisõesMensais" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CentroResultados int,
    Empresa int,
    "Mês" int,
    Ano int,
    Previsto money
);

CREATE TABLE ChequesEmitidos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Empresa int,
    ContaCaixa int,
    ValorCheque money,
    Emitido datetime,
    CompensaEm datetime,
    Status nchar(1) COLLATE NOCASE
);

CREATE TABLE ContasMovimento (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Duplicata int,
    RecPag nchar(1) COLLATE NOCASE,
    Juros money DEFAULT 0,
    "PlanílhaCaixa" int
);

CREATE TABLE "Cobrança" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Cliente int,
    "Cobrança" datetime
);

-- Customers' billing: the billing types (Clientes.TipoFaturamento), billing stopped for a customer (Motivo 'I':
-- default; Reativação set when it resumes) and the contract addenda (TipoAditivo V/S/R/E/T/A), read by the
-- remoting lists ClientesIniciarFaturamento, ClientesSemFaturamento, ClientesSemContrato and ClientesStress.
CREATE TABLE TiposFaturamento (
    CodTipoFaturamento INTEGER PRIMARY KEY AUTOINCREMENT,
    TipoFaturamento nvarchar(50) COLLATE NOCASE
);

CREATE TABLE "FaturamentoDesativação" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Cliente int,
    Motivo nchar(1) COLLATE NOCASE,
    "Reativação" datetime
);

CREATE TABLE ClientesAditivos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    "PlaOrçamento" int,
    TipoAditivo nchar(1) COLLATE NOCASE,
    DataAditivo datetime,
    "DataImpressão" datetime,
    DataAssinatura datetime,
    Impresso bit DEFAULT 0,
    Assinado bit DEFAULT 0,
    Cancelado bit DEFAULT 0
);

-- Payment methods; Bloqueto is the bank code of the slip it issues (900/950: slips issued outside).
CREATE TABLE FormasPagto (
    CodFormaPagto INTEGER PRIMARY KEY AUTOINCREMENT,
    FormaPagto nvarchar(50) COLLATE NOCASE,
    Bloqueto nvarchar(3) COLLATE NOCASE,
    "CartãoCrédito" bit DEFAULT 0,
    Inativa bit DEFAULT 0,
    LimiteDesconto decimal(18,2),
    LimiteDescontoServ decimal(18,2),
    "MínimoEntrada" decimal(18,2),
    "Orçamento" bit DEFAULT 0,
    EmpresasLiberadas nvarchar(500) COLLATE NOCASE
);

-- The bank accounts of each company, per payment method: the slip's layout data.
CREATE TABLE BancosEmpresa (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Empresa int,
    FormaPagamento int,
    CodBanco nvarchar(3) COLLATE NOCASE,
    "DígitoGeral" nvarchar(1) COLLATE NOCASE,
    "Agência" nvarchar(10) COLLATE NOCASE,
    "DígitoAgência" nvarchar(2) COLLATE NOCASE,
    Conta nvarchar(20) COLLATE NOCASE,
    "DígitoConta" nvarchar(2) COLLATE NOCASE,
    Digito nvarchar(2) COLLATE NOCASE,
    "TipoCobrança" nvarchar(10) COLLATE NOCASE,
    "TipoConvênio" nvarchar(20) COLLATE NOCASE,
    "ConvênioDébito" nvarchar(20) COLLATE NOCASE,
    "CódigoEmpresa" nvarchar(20) COLLATE NOCASE,
    Modalidade nvarchar(10) COLLATE NOCASE,
    Cobradora nvarchar(50) COLLATE NOCASE,
    Pagavel nvarchar(200) COLLATE NOCASE,
    Aceite nvarchar(1) COLLATE NOCASE,
    Multa money,
    Mora money,
    Tarifa money,
    MensagemProtesto nvarchar(200) COLLATE NOCASE,
    MensagemLivre nvarchar(200) COLLATE NOCASE,
    TipoBoleto nvarchar(20) COLLATE NOCASE,
    CrediCacoal bit DEFAULT 0,
    "NãoAtualizaPortal" bit DEFAULT 0,
    CorrespondenteSicoob bit DEFAULT 0,
    TempoExibirPortal int DEFAULT 0,
    Credencial nvarchar(100) COLLATE NOCASE,
    Chave nvarchar(100) COLLATE NOCASE,
    UsaMittu bit DEFAULT 0,
    "MittuEndereço" nvarchar(200) COLLATE NOCASE,
    MittuUser nvarchar(100) COLLATE NOCASE,
    MittuPass nvarchar(100) COLLATE NOCASE,
    MittuID nvarchar(100) COLLATE NOCASE,
    MittuSecret nvarchar(200) COLLATE NOCASE,
    MittuContrato int,
    MittuIDProduto int,
    MittuCDProduto int,
    MittuCDEspecie int,
    ProtestoAuto bit DEFAULT 0,
    Protesto nvarchar(10) COLLATE NOCASE,
    PercentualDesconto money
);

-- Invoices issued (NFS-e/NF-e) and the temporary ones, by sheet (Planílha) of the receivable or the OS.
CREATE TABLE "NotasFiscaisSaída" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    Empresa int,
    Cliente int,
    "NúmeroNota" int,
    "Série" nvarchar(5) COLLATE NOCASE,
    Status nchar(1) COLLATE NOCASE,
    "DataEmissão" datetime,
    ValorNota money,
    "Locação" money,
    "NúmeroReciboLocação" int,
    TextoNF1 nvarchar(200) COLLATE NOCASE, TextoNF2 nvarchar(200) COLLATE NOCASE, TextoNF3 nvarchar(200) COLLATE NOCASE,
    TextoNF4 nvarchar(200) COLLATE NOCASE, TextoNF5 nvarchar(200) COLLATE NOCASE, TextoNF6 nvarchar(200) COLLATE NOCASE,
    TextoNF7 nvarchar(200) COLLATE NOCASE, TextoNF8 nvarchar(200) COLLATE NOCASE, TextoNF9 nvarchar(200) COLLATE NOCASE,
    TextoNF10 nvarchar(200) COLLATE NOCASE,
    ValorNF money,
    ProcNFE ntext COLLATE NOCASE,
    "DataSaída" datetime,
    VencimentoNota datetime,
    "TextoReciboLocação" ntext COLLATE NOCASE,
    NomeCliente nvarchar(100) COLLATE NOCASE,
    CGCCPF nvarchar(20) COLLATE NOCASE,
    "Inscrição" nvarchar(20) COLLATE NOCASE,
    "Endereço" nvarchar(100) COLLATE NOCASE,
    "Número" nvarchar(10) COLLATE NOCASE,
    Bairro nvarchar(50) COLLATE NOCASE,
    Cidade nvarchar(50) COLLATE NOCASE,
    Estado nvarchar(2) COLLATE NOCASE,
    CEP nvarchar(10) COLLATE NOCASE,
    Fone nvarchar(20) COLLATE NOCASE,
    "Operação" nvarchar(100) COLLATE NOCASE,
    "CodTipoServiço" nvarchar(10) COLLATE NOCASE,
    BaseISS money,
    ISS float,
    VISS money,
    DISS bit DEFAULT 0,
    PIS float,
    VPIS money,
    DPIS bit DEFAULT 0,
    COFINS float,
    VCOFINS money,
    DCOFINS bit DEFAULT 0,
    CSLL float,
    VCSLL money,
    DCSLL bit DEFAULT 0,
    INSS float,
    VINSS money,
    DINSS bit DEFAULT 0,
    IRPF float,
    VIRPF money,
    DIRPF bit DEFAULT 0,
    TotalAcrescimo money,
    "MunicípioIncidênciaISS" nvarchar(50) COLLATE NOCASE,
    "EstadoIncidênciaISS" nvarchar(2) COLLATE NOCASE,
    TipoISS nvarchar(2) COLLATE NOCASE,
    Observ1 nvarchar(200) COLLATE NOCASE,
    Observ2 nvarchar(200) COLLATE NOCASE,
    Observ3 nvarchar(200) COLLATE NOCASE,
    Observ4 nvarchar(200) COLLATE NOCASE,
    Observ5 nvarchar(200) COLLATE NOCASE,
    BOUTROS money,
    VOUTROS money,
    OUTROS float
);

CREATE TABLE "NotasFiscaisSaídaTemp" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    Empresa int,
    Status nchar(1) COLLATE NOCASE,
    ValorNota money,
    "Locação" money,
    TextoNF1 nvarchar(200) COLLATE NOCASE, TextoNF2 nvarchar(200) COLLATE NOCASE, TextoNF3 nvarchar(200) COLLATE NOCASE,
    TextoNF4 nvarchar(200) COLLATE NOCASE, TextoNF5 nvarchar(200) COLLATE NOCASE, TextoNF6 nvarchar(200) COLLATE NOCASE,
    TextoNF7 nvarchar(200) COLLATE NOCASE, TextoNF8 nvarchar(200) COLLATE NOCASE, TextoNF9 nvarchar(200) COLLATE NOCASE,
    TextoNF10 nvarchar(200) COLLATE NOCASE
);

-- Service invoices' RPS and the NFS-e number the city gave them.
CREATE TABLE RPS (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodEmpresa int,
    NumeroRPS int,
    SerieRPS nvarchar(5) COLLATE NOCASE,
    StatusRPS nchar(1) COLLATE NOCASE,
    NumeroNFSe nvarchar(20) COLLATE NOCASE,
    NumeroLote int,
    DataEmissaoNFSe datetime,
    CodigoVerificacao nvarchar(50) COLLATE NOCASE,
    URLNFSe nvarchar(500) COLLATE NOCASE,
    RPSProducao bit DEFAULT 0,
    XmlNfse ntext COLLATE NOCASE,
    NFSeSubstituida nvarchar(20) COLLATE NOCASE,
    CodEnvioLoteRPS int
);

-- Deliveries of an OS (each billed with its own invoice sheet) and receivables grouped into one.
CREATE TABLE OSEntregas (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "PlanílhaOS" int,
    "PlanílhaEntrega" int,
    Tipo nchar(1) COLLATE NOCASE,
    CodProduto int,
    DescreveProduto nvarchar(200) COLLATE NOCASE,
    Entregando real,
    DataEntrega datetime,
    AutorizadoApp bit,
    AssinaMobile bit,
    "MotivoNãoAutoriza" nvarchar(500) COLLATE NOCASE
);

CREATE TABLE ContasReceberAgrupadas (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    DuplAgrupada int,
    Empresa int,
    "DataEmissão" datetime,
    ValorDuplicata money,
    Cliente int,
    VencimentoOriginal datetime,
    "Número" int,
    "Operação" nvarchar(10) COLLATE NOCASE
);

-- Portal payment settings per unit: the payment methods hidden from the portal, and those whose slips it does not update.
CREATE TABLE ConfiguracoesPortalFormasPagto (
    CodFormaPagto numeric(18,0),
    Unidade numeric(18,0)
);

CREATE TABLE ConfiguracoesPortalFormasPagtoNaoAtualiza (
    CodFormaPagto numeric(18,0),
    Unidade numeric(18,0)
);

-- Receivables paid by card through the portal (PJBank), and the customers' stored cards.
CREATE TABLE PagamentoCartaoPortal (
    CodCliente numeric(18,0),
    CodDuplicata numeric(18,0),
    TokenCartao nvarchar(40) COLLATE NOCASE,
    Chave nvarchar(40) COLLATE NOCASE,
    Credencial nvarchar(40) COLLATE NOCASE,
    Tid nvarchar(30) COLLATE NOCASE,
    PrevisaoCredito datetime,
    Autorizacao nvarchar(30) COLLATE NOCASE,
    Autorizada bit,
    CodigoToken nvarchar(40) COLLATE NOCASE,
    DataHoraTransacao datetime,
    Tarifa numeric(18,2),
    TarifaAntecipacao numeric(18,2),
    TarifaTransacao numeric(18,2),
    Taxa numeric(18,2),
    TidConciliacao nvarchar(40) COLLATE NOCASE,
    Valor numeric(18,2),
    ValorLiquido numeric(18,2),
    Baixada bit
);

CREATE TABLE CartaoCliente (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente numeric(18,0),
    Nome nvarchar(50) COLLATE NOCASE,
    Vencimento char(7) COLLATE NOCASE,
    Numero nvarchar(50) COLLATE NOCASE,
    CCV nvarchar(10) COLLATE NOCASE,
    Documento nvarchar(25) COLLATE NOCASE,
    Telefone nvarchar(25) COLLATE NOCASE,
    Token nvarchar(40) COLLATE NOCASE,
    Email nvarchar(150) COLLATE NOCASE
);

CREATE TABLE LogCartaoCreditoPortal (
    CodCliente numeric(18,0),
    Log nvarchar(200) COLLATE NOCASE,
    DataHora datetime
);

-- Satisfaction surveys: the questions (general ones have no unit) and the answers, one row per survey with a column
-- P<ordem> per question (SACPesquisas.GravarPesquisaOs). Tipo: M maintenance/I installation OS, R complaint, P periodic.
CREATE TABLE "SacQuestões" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Unidade int,
    "TipoAvaliação" nchar(1) COLLATE NOCASE,
    Ordem int,
    "Questão" nvarchar(200) COLLATE NOCASE,
    "tpSimNão" bit DEFAULT 0
);

CREATE TABLE SACPesquisas (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    Tipo nchar(1) COLLATE NOCASE,
    Data datetime,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Contato nvarchar(50) COLLATE NOCASE,
    "Sugestão" ntext COLLATE NOCASE,
    CodOS int,
    "NãoOpinou" bit DEFAULT 0,
    NPS int,
    P1 int, P2 int, P3 int, P4 int, P5 int, P6 int, P7 int, P8 int, P9 int, P10 int,
    P11 int, P12 int, P13 int, P14 int, P15 int, P16 int, P17 int, P18 int, P19 int, P20 int,
    "SugestãoP1" nvarchar(500) COLLATE NOCASE,
    "SugestãoP2" nvarchar(500) COLLATE NOCASE,
    "SugestãoP3" nvarchar(500) COLLATE NOCASE,
    "SugestãoP4" nvarchar(500) COLLATE NOCASE,
    "SugestãoP5" nvarchar(500) COLLATE NOCASE,
    "SugestãoP6" nvarchar(500) COLLATE NOCASE,
    "SugestãoP7" nvarchar(500) COLLATE NOCASE,
    "SugestãoP8" nvarchar(500) COLLATE NOCASE,
    "SugestãoP9" nvarchar(500) COLLATE NOCASE,
    "SugestãoP10" nvarchar(500) COLLATE NOCASE,
    "SugestãoP11" nvarchar(500) COLLATE NOCASE,
    "SugestãoP12" nvarchar(500) COLLATE NOCASE,
    "SugestãoP13" nvarchar(500) COLLATE NOCASE,
    "SugestãoP14" nvarchar(500) COLLATE NOCASE,
    "SugestãoP15" nvarchar(500) COLLATE NOCASE,
    "SugestãoP16" nvarchar(500) COLLATE NOCASE,
    "SugestãoP17" nvarchar(500) COLLATE NOCASE,
    "SugestãoP18" nvarchar(500) COLLATE NOCASE,
    "SugestãoP19" nvarchar(500) COLLATE NOCASE,
    "SugestãoP20" nvarchar(500) COLLATE NOCASE
);

-- The portal's sign-ins (Portal.gravarLogLogin), read by the admin's access statistics.
CREATE TABLE LogAcessoPortal (
    Cliente numeric(18,0),
    DataLogin datetime
);

-- Useful phone numbers that the portal shows (Unidade null: all units).
CREATE TABLE TelefonesUteisPortal (
    Descricao nvarchar(50) COLLATE NOCASE,
    Telefone nvarchar(15) COLLATE NOCASE,
    Unidade int
);

-- The portal's lead-capture form (PortalProspect): on/off and its text, and per unit the areas of interest offered
-- (ConPorProUni_CodInteresse: a DadosEntidades row of entity 68) with the e-mail that receives the new leads.
CREATE TABLE ConfiguracoesPortalProspect (
    ConPorPro_Descricao nvarchar(50) COLLATE NOCASE,
    ConPorPro_Ativo bit
);

CREATE TABLE ConfiguracoesPortalProspectUnidade (
    ConPorProUni_CodInteresse numeric(18,0),
    ConPorProUni_Descricao nvarchar(50) COLLATE NOCASE,
    ConPorProUni_Email nvarchar(50) COLLATE NOCASE,
    ConPorProUni_Unidade numeric(18,0)
);

-- The customer's contract (portal "Meu contrato").
CREATE TABLE ClientesContratos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    NumContrato nvarchar(30) COLLATE NOCASE,
    "Impressão" datetime,
    Assinatura datetime,
    Assinado bit DEFAULT 0,
    DiaVcto int,
    Liberado bit DEFAULT 0,
    "TérminoContrato" datetime
);

-- The portal's contacts: people who sign in to the portal (e-mail and password) for one or more customers, with
-- what each customer lets them see (PortalContatosLiberacao).
CREATE TABLE PortalContatos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    NomeContato varchar(200) COLLATE NOCASE NOT NULL,
    ContatoCPF varchar(11) COLLATE NOCASE NOT NULL,
    Email varchar(200) COLLATE NOCASE NOT NULL,
    SenhaPortal varchar(8000) COLLATE NOCASE NOT NULL,
    Celular varchar(11) COLLATE NOCASE NOT NULL,
    Funcao varchar(100) COLLATE NOCASE,
    Observacoes nvarchar(4000) COLLATE NOCASE,
    StatusContato bit NOT NULL DEFAULT 1,
    Unidade numeric(18,0)
);

CREATE TABLE PortalContatosLiberacao (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodContato int,
    CodCliente int,
    LiberaAceiteDigital bit,
    LiberaAvisoViagem bit,
    LiberaCartao bit,
    LiberaFinanceiro bit,
    LiberaMeuContrato bit,
    LiberaMonitoramento bit,
    LiberaOrdensServico bit,
    LiberaNotasFiscais bit,
    LiberaRastreamento bit,
    LiberaSAC bit
);

-- Batches of RPS sent to the city (Status 'NFS-e Gerada' once the city issued the NFS-e).
CREATE TABLE EnviosLoteRPS (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodEmpresa int,
    NumeroLote int,
    Status nvarchar(50) COLLATE NOCASE,
    Protocolo nvarchar(50) COLLATE NOCASE,
    CodEnvioLoteRPS int,
    LoteProducao bit DEFAULT 0
);

-- NFS-e settings per company: the city's provider, its authenticity-link template, the logo printed on the DANFE,
-- the company's DevExpress mirror layout (if any), and the folder of its stored NFS-e mirror PDFs (DiretorioNotasPdf).
CREATE TABLE ParametrosNFSe (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodEmpresa int,
    Prestadora nvarchar(100) COLLATE NOCASE,
    DiretorioNotasPdf nvarchar(500) COLLATE NOCASE,
    "URLAutenticidade" nvarchar(500) COLLATE NOCASE,
    UtilizarDevExpress bit DEFAULT 0,
    RelatorioDevExpressArray varbinary(8000),
    LogoEmpresa varbinary(8000)
);

-- The company's municipal tax codes per service-list item (the NFS-e mirror, EspelhoDadosEmpresa).
CREATE TABLE EmpresasCodigosTributacao (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodEmpresa int,
    ItemListaServico nvarchar(10) COLLATE NOCASE,
    CodigoTributacaoMunicipio nvarchar(20) COLLATE NOCASE,
    Cnae nvarchar(20) COLLATE NOCASE,
    Nbs nvarchar(20) COLLATE NOCASE,
    ItemListaServicoPersonalizado nvarchar(20) COLLATE NOCASE
);

-- IBGE's municipalities and districts (UF and Munic: the state's and the municipality's codes).
CREATE TABLE "MunicípiosIBGE" (
    UF nvarchar(2) COLLATE NOCASE,
    NomeUF nvarchar(50) COLLATE NOCASE,
    Munic nvarchar(5) COLLATE NOCASE,
    NomeMunic nvarchar(100) COLLATE NOCASE,
    Distr nvarchar(9) COLLATE NOCASE,
    NomeDistr nvarchar(100) COLLATE NOCASE
);

-- The service list (LC 116) items: Código as 11.02, and their description.
CREATE TABLE "TipoServiços" (
    "Código" decimal(5,2),
    "Descrição" nvarchar(500) COLLATE NOCASE
);

-- Bonuses granted to a customer (a month not charged); BonificaIntegral: the whole month.
CREATE TABLE "ClientesBonificações" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    Data datetime,
    Cancelado bit DEFAULT 0,
    Faturada bit DEFAULT 0,
    BonificaIntegral bit DEFAULT 0
);

-- Calls the program made to outside APIs (Funcoes.gravaEventoAPI), with what was sent and answered.
CREATE TABLE LogChamadasAPIs (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    DataEvento datetime,
    Integrador nvarchar(50) COLLATE NOCASE,
    "Método" nvarchar(10) COLLATE NOCASE,
    URL nvarchar(500) COLLATE NOCASE,
    Body ntext COLLATE NOCASE,
    headers ntext COLLATE NOCASE,
    erro ntext COLLATE NOCASE,
    retornostatus nvarchar(50) COLLATE NOCASE,
    Response ntext COLLATE NOCASE
);

-- PJBank's webhook: the changes of the card transactions (chargebacks, cancellations), per company.
CREATE TABLE WebHookTransacao (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    operacao varchar(50) COLLATE NOCASE,
    tipo varchar(50) COLLATE NOCASE,
    tid varchar(50) COLLATE NOCASE,
    valor varchar(20) COLLATE NOCASE,
    valor_liquido varchar(20) COLLATE NOCASE,
    pedido_numero varchar(50) COLLATE NOCASE,
    autorizada varchar(5) COLLATE NOCASE,
    cancelada varchar(5) COLLATE NOCASE,
    parcelas varchar(5) COLLATE NOCASE,
    parcela varchar(5) COLLATE NOCASE,
    tarifa varchar(20) COLLATE NOCASE,
    data_transacao varchar(30) COLLATE NOCASE,
    data_cancelamento varchar(30) COLLATE NOCASE,
    motivo_cancelamento varchar(200) COLLATE NOCASE,
    previsao_credito varchar(30) COLLATE NOCASE,
    convenio_proprio varchar(5) COLLATE NOCASE,
    tid_conciliacao varchar(50) COLLATE NOCASE,
    msg_erro varchar(200) COLLATE NOCASE,
    msg_erro_estorno varchar(200) COLLATE NOCASE,
    credencial varchar(100) COLLATE NOCASE,
    chave varchar(100) COLLATE NOCASE,
    empresa int
);

-- The customers' insurance policies (ApoliceSeguradora: quotes made through the insurer, monthly value and status).
CREATE TABLE ApoliceSeguradora (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCotacao int,
    CodCliente int,
    ValorApoliceServiceMensal float,
    DataCriacao datetime,
    DataCancelamento datetime,
    StatusApolice bit DEFAULT 0
);

-- Minimum and default price per vehicle type (DadosEntidades) and unit, for the vehicle-blocking service.
CREATE TABLE "GRVeículosValorMínimo" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "TipoVeículo" int,
    Unidade int,
    "ValorMínimo" money,
    "ValorPadrão" money,
    ExigePlaca bit DEFAULT 0
);

-- LGPD terms accepted by customers (CodCliente) or witnesses (CodTestemunha), per term and app ("termo-geral", "cookie-geral").
CREATE TABLE TermosAceiteLGPD (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente numeric(18,0),
    CodTestemunha numeric(18,0),
    DataAceite datetime,
    Aplicativo varchar(50) COLLATE NOCASE,
    IdTermo int
);

-- What the IVR (URA) sent: the customer's slips e-mailed on a phone request (S sent, E error), per option chosen.
CREATE TABLE UraHistorico (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Cliente int,
    Telefone nvarchar(20) COLLATE NOCASE,
    Documento nvarchar(20) COLLATE NOCASE,
    Status nvarchar(1) COLLATE NOCASE,
    Descricao nvarchar(500) COLLATE NOCASE,
    DataHoraEvento datetime,
    Email nvarchar(200) COLLATE NOCASE,
    Opcao nvarchar(5) COLLATE NOCASE
);

-- ---------------------------------------------------------------- (end of the customer portal tables)

-- What the technicians report from the mobile app about their day and each OS (OSEventosTecnico.gravaEvento):
-- TipoNotificação "In", "Out", "Em Deslocamento", "No Local", "Em Pausa", "Encerrada", "Cancelamento", ...
CREATE TABLE "OSNotificações" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Técnico" int,
    "TipoNotificação" nvarchar(30) COLLATE NOCASE,
    Data datetime,
    "PlanílhaOS" int,
    Latitude float,
    Longitude float,
    Supervisor bit DEFAULT 0,
    InfoBateria nvarchar(30) COLLATE NOCASE
);

-- Installations sold through the Dorbevio start-up process, followed by the technician's events (OSEventosTecnico).
CREATE TABLE DorbevioStartup (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "PlanílhaOS" int,
    Status nchar(1) COLLATE NOCASE,
    "StatusInstalação" nchar(1) COLLATE NOCASE,
    LogProcesso ntext COLLATE NOCASE,
    "DataFinalizaçãoTécnico" datetime,
    "UsuárioFinalizaçãoTécnico" nvarchar(50) COLLATE NOCASE
);

-- ---------------------------------------------------------------- Integrations

-- Calls of the MBX collection IVR: the customer each CallID came from (MBXController).
CREATE TABLE "OpensLigações" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CallID nvarchar(100) COLLATE NOCASE,
    Cliente int
);

-- E-mails queued for the mail job (Status 'P' pending), e.g. the MBX slips (DuplicatasBoleto: the receivables).
CREATE TABLE EmailsControle (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Para nvarchar(500) COLLATE NOCASE,
    Assunto nvarchar(200) COLLATE NOCASE,
    Mensagem ntext COLLATE NOCASE,
    CCO bit DEFAULT 0,
    "DataGeração" datetime,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Status nchar(1) COLLATE NOCASE,
    Cliente int,
    DuplicatasBoleto nvarchar(500) COLLATE NOCASE,
    Empresa int
);

-- Cheques received; Status 'D' returned, 'P' pending (the debt check of CriarOsIntegracao).
CREATE TABLE ChequesRecebidos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Cliente int,
    Empresa int,
    Recebido datetime,
    CompensaEm datetime,
    ValorCheque money,
    Status nchar(1) COLLATE NOCASE
);

-- The customers' alarm panels (keys) at the monitoring company (EmpresaSigma), with their partition.
CREATE TABLE Chaves (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    EmpresaSigma int,
    Chave nvarchar(20) COLLATE NOCASE,
    "Partição" nvarchar(10) COLLATE NOCASE,
    IDMonitoramento int
);

-- Other addresses of a customer (an OS may point at one with CodEndereço).
CREATE TABLE "ClientesEndereços" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    "Endereço" nvarchar(100) COLLATE NOCASE,
    NumCasa nvarchar(10) COLLATE NOCASE,
    Bairro nvarchar(50) COLLATE NOCASE,
    Cidade nvarchar(50) COLLATE NOCASE,
    Estado nvarchar(2) COLLATE NOCASE,
    Cep nvarchar(10) COLLATE NOCASE,
    Latitude float,
    Longitude float,
    Complemento nvarchar(50) COLLATE NOCASE,
    "Identificação" nvarchar(50) COLLATE NOCASE,
    "Padrão" bit DEFAULT 0,
    Inativo bit DEFAULT 0
);

-- Visits of an OS (by Planílha); the times on 1899-12-30.
CREATE TABLE OSAtendimentos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    Data datetime,
    HoraInicial datetime,
    HoraFinal datetime,
    "Técnico" int,
    "Observações" ntext COLLATE NOCASE,
    "MobileResponsável" nvarchar(50) COLLATE NOCASE,
    TipoAtendimento nvarchar(50) COLLATE NOCASE,
    Parecer nvarchar(200) COLLATE NOCASE,
    CodParecer int
);

-- Services, products used and products to take back of an OS (by Planílha).
CREATE TABLE "OSServiços" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    "CodServiço" int,
    "Descrição" nvarchar(200) COLLATE NOCASE,
    Quantidade decimal(18,4),
    "Unitário" money,
    Total money,
    CobraCliente bit DEFAULT 0,
    Custo money,
    CustoTotal money,
    Bruto money,
    TotalBruto money,
    "CustoTécnico" money,
    "CustoTécnicoTotal" money
);
CREATE TABLE OSProdutos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    CodProduto int,
    "Descrição" nvarchar(200) COLLATE NOCASE,
    Quantidade decimal(18,4),
    "Unitário" money,
    Total money,
    Motivo nvarchar(200) COLLATE NOCASE,
    Custo money,
    CobraCliente bit DEFAULT 0,
    Liquido money,
    TotalLiquido money,
    Entregue real DEFAULT 0
);
CREATE TABLE OSProdutosRetirar (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    CodProduto int,
    "Descrição" nvarchar(200) COLLATE NOCASE,
    Quantidade decimal(18,4),
    "Unitário" money,
    Total money,
    Motivo nvarchar(200) COLLATE NOCASE,
    Entregue decimal(18,4)
);

-- Sigma's own codes kept locally (Entidade 'D': defects), by their code in Sigma.
CREATE TABLE EntidadesSigma (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Entidade nchar(1) COLLATE NOCASE,
    CodSigma int,
    DescricaoSigma nvarchar(200) COLLATE NOCASE,
    Ativo bit DEFAULT 1,
    Unidade int
);

-- The Sigma event types the customer portal shows (EventosSigma: the portal's "eventos exibidos").
CREATE TABLE EventosSigmaOcultaPortal (
    ID_EVENTO nvarchar(10) COLLATE NOCASE,
    DESCRICAO nvarchar(100) COLLATE NOCASE
);

-- Stored procedures: SQLite has none, so the SQL Server stand-in (stubs/SqlClient, SqlCommand.Procedimento) runs a
-- CommandType.StoredProcedure command as the T-SQL Corpo of its row here (Nome without [dbo]. and brackets); its
-- output parameters take the columns of the same name of the body's first row.
CREATE TABLE "StandIn.Procedimentos" (
    Nome nvarchar(128) PRIMARY KEY COLLATE NOCASE,
    Corpo ntext
);
-- fn_AddPlanilha (@pla OUTPUT; AbrirOrdemServicoIntegracaoCommandHandler): the next sheet number (Planílha), the
-- counter of entity 16 in DadosEntidades, as Funcoes.AddPlanilha takes it.
INSERT INTO "StandIn.Procedimentos" (Nome, Corpo) VALUES ('fn_AddPlanilha',
    'UPDATE DadosEntidades SET Codigo = CAST(Codigo AS int) + 1 WHERE CodEntidade = 16;
     SELECT CAST(Codigo AS bigint) AS pla FROM DadosEntidades WHERE CodEntidade = 16');

-- The technicians' trips to an OS (DeslocamentoMobile) and the positions sent along each trip (EventoDeslocamento).
CREATE TABLE Deslocamento (
    Codigo INTEGER PRIMARY KEY AUTOINCREMENT,
    PlanilhaOs int,
    CodTecnico int,
    DataInicio datetime,
    DataFinal datetime
);
CREATE TABLE EventoDeslocamento (
    Codigo INTEGER PRIMARY KEY AUTOINCREMENT,
    CodigoDeslocamento int,
    Latitude float,
    Longitude float,
    Precisao int,
    DataMobile datetime,
    DataGravacao datetime,
    Checkin bit DEFAULT 0
);

-- Requests for a manager's approval (Liberacoes, LiberacaoGerencial): pending while Ok = 0; approved when
-- LiberadoPor is set, denied when BloqueadoPor is set.
CREATE TABLE "Liberações" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Data datetime,
    Mensagem nvarchar(500) COLLATE NOCASE,
    "Nível" int,
    Ok bit DEFAULT 0,
    MensagemL nvarchar(500) COLLATE NOCASE,
    LiberadoPor nvarchar(50) COLLATE NOCASE,
    BloqueadoPor nvarchar(50) COLLATE NOCASE,
    "DataLiberação" datetime,
    Unidade int
);

-- Companies a user may not reach (Empresa.BuscarEmpresas).
CREATE TABLE EmpresasRestritas (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Empresa int,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Unidade int
);

-- Payment plans of each method: the entry and the days of up to 12 instalments (FormaPagamento).
CREATE TABLE "CondiçõesPagto" (
    "CodCondição" INTEGER PRIMARY KEY AUTOINCREMENT,
    CodFormaPagto int,
    Entrada nvarchar(10) COLLATE NOCASE,
    Data1 int,
    Data2 int,
    Data3 int,
    Data4 int,
    Data5 int,
    Data6 int,
    Data7 int,
    Data8 int,
    Data9 int,
    Data10 int,
    Data11 int,
    Data12 int,
    "JuroDiário" decimal(18,4) DEFAULT 0,
    CondInativa bit DEFAULT 0
);

-- ---------------------------------------------------------------- Sales app

-- The mobile apps' devices: one app (IDPacote) on one phone (GUID) of one user (Login.LoginUsuarioMobile,
-- LogoffUsuarioMobile, ValidaUsuarioVersao: the highest VersãoApp of a package is the current one).
CREATE TABLE DispositivosMobile (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "IDUsuário" int,
    GUID nvarchar(100) COLLATE NOCASE,
    IDFcm nvarchar(500) COLLATE NOCASE,
    IDPacote nvarchar(100) COLLATE NOCASE,
    Habilitado bit DEFAULT 0,
    UltimoAcesso datetime,
    UsuarioLogado bit,
    "VersãoApp" nvarchar(20) COLLATE NOCASE
);

-- Credit checks at Serasa (Serasa.efetuarPesquisa): each answer is kept, and one younger than the unit's validity
-- (DadosEntidades 240, Descreve in days) is reused; the prospect's timeline lists those of its CodProspect.
CREATE TABLE ConsultasSPC (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    CodProspect int,
    Consulta datetime,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Documento nvarchar(20) COLLATE NOCASE,
    TipoConsulta nvarchar(20) COLLATE NOCASE,
    "ComRestrição" bit DEFAULT 0,
    XMLRetorno ntext COLLATE NOCASE,
    HTMLRetorno ntext COLLATE NOCASE,
    Nome nvarchar(100) COLLATE NOCASE,
    Fantasia nvarchar(100) COLLATE NOCASE,
    "Endereço" nvarchar(100) COLLATE NOCASE,
    NumCasa nvarchar(10) COLLATE NOCASE,
    Bairro nvarchar(50) COLLATE NOCASE,
    Cidade nvarchar(50) COLLATE NOCASE,
    Estado nvarchar(2) COLLATE NOCASE,
    CEP nvarchar(10) COLLATE NOCASE,
    RG nvarchar(20) COLLATE NOCASE,
    "Inscrição" nvarchar(20) COLLATE NOCASE,
    Email nvarchar(100) COLLATE NOCASE,
    Telefone nvarchar(20) COLLATE NOCASE,
    Celular nvarchar(20) COLLATE NOCASE,
    Fax nvarchar(20) COLLATE NOCASE,
    Complemento nvarchar(50) COLLATE NOCASE,
    Unidade int
);

-- Prospects (sales leads) of the mobile seller app; Ficha: the registration sheet (FichaTecnica). Interesse, Atividade,
-- Origem and inativoMotivo point at DadosEntidades (68, 6, 69, 245); CodCliente is the customer it became.
CREATE TABLE Prospects (
    CodProspect INTEGER PRIMARY KEY AUTOINCREMENT,
    Ficha ntext COLLATE NOCASE,
    CodCliente int,
    Vendedor int,
    DataCadastro datetime,
    Unidade int,
    Nome nvarchar(100) COLLATE NOCASE,
    "Endereço" nvarchar(100) COLLATE NOCASE,
    NumCasa nvarchar(10) COLLATE NOCASE,
    Complemento nvarchar(50) COLLATE NOCASE,
    Bairro nvarchar(50) COLLATE NOCASE,
    Cidade nvarchar(50) COLLATE NOCASE,
    Estado nvarchar(2) COLLATE NOCASE,
    CEP nvarchar(10) COLLATE NOCASE,
    Latitude float,
    Longitude float,
    Fone1 nvarchar(20) COLLATE NOCASE,
    Fax nvarchar(20) COLLATE NOCASE,
    Email nvarchar(100) COLLATE NOCASE,
    CPF nvarchar(20) COLLATE NOCASE,
    Interesse int DEFAULT 0,
    Atividade int DEFAULT 0,
    Origem int DEFAULT 0,
    Status nvarchar(1) COLLATE NOCASE,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    OrigemMobile bit DEFAULT 0,
    OrigemSistema char(1) COLLATE NOCASE,
    Indicante int,
    Repassado bit DEFAULT 0,
    Inativo bit DEFAULT 0,
    inativoData datetime,
    inativoPor nvarchar(50) COLLATE NOCASE,
    inativoMotivo int,
    inativadoMotivoDescreve nvarchar(200) COLLATE NOCASE
);

-- Tasks (Tarefa.gravaTarefa): Descrição as HTML, DescriçãoTXT as typed; Tempo a time on 1899-12-30.
CREATE TABLE Tarefas (
    CodTarefa INTEGER PRIMARY KEY AUTOINCREMENT,
    "Descrição" ntext COLLATE NOCASE,
    Status nvarchar(20) COLLATE NOCASE,
    "Responsável" nvarchar(50) COLLATE NOCASE,
    "DataGeração" datetime,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    "PrevisãoEncerramento" datetime,
    "LogAlterações" ntext COLLATE NOCASE,
    Colaboradores nvarchar(500) COLLATE NOCASE,
    Predecessora int,
    "DescriçãoTXT" ntext COLLATE NOCASE,
    Prioridade nvarchar(20) COLLATE NOCASE,
    ClienteVinculado int,
    Tempo datetime
);

-- Forms a user may not open (FormuláriosRestritos: e.g. 'HistóricoFinanceiro', Cliente.AcessaDadosFinanceirosCliente).
CREATE TABLE "FormuláriosRestritos" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    "Formulário" nvarchar(100) COLLATE NOCASE
);

-- Additional services (monthly extras) offered in quotes and contracted by customers.
CREATE TABLE "ServiçosAdicionais" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Descrição" nvarchar(100) COLLATE NOCASE,
    CodPlanoSeguradora int,
    Inativo bit DEFAULT 0
);

-- The additional services each customer contracted, with their monthly value (ServicoCliente).
CREATE TABLE "ClientesServiçosAdicionais" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    "CodServiço" int,
    "ValorServiço" money,
    Quantidade int,
    DataCadastro datetime
);

-- Corrections of the rented equipment of a customer (Cliente.ConsultaCliente).
CREATE TABLE CorrigeLocados (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    CodProduto int,
    Quantidade decimal(18,4),
    Data datetime
);

-- The products of each customer as last computed, per type ('Locado', 'Vendido'), with their cost.
CREATE TABLE TempProdutosCliente (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Cliente int,
    CodProduto int,
    Custo money,
    "Descrição" nvarchar(100) COLLATE NOCASE,
    Tipo nvarchar(20) COLLATE NOCASE
);

-- Vehicles of the tracking customers (Veiculo: after-sales, quotes' vehicles).
CREATE TABLE "Veículos" (
    "CodVeículo" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Veículo" nvarchar(100) COLLATE NOCASE,
    Placa nvarchar(10) COLLATE NOCASE,
    Ativo bit DEFAULT 1,
    Unidade int
);

-- After-sales contacts with a customer (PosVenda): Data the day, Hora the time on 1899-12-30.
CREATE TABLE "PósVenda" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    Data datetime,
    Hora datetime,
    "Título" nvarchar(100) COLLATE NOCASE,
    "Descrição" ntext COLLATE NOCASE,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Contato nvarchar(100) COLLATE NOCASE,
    Executor int,
    "codVeículo" int
);

-- The vehicles of a tracking quote (Orcamento, Veiculo.listaVeiculosEmInstalacao).
CREATE TABLE "OrçamentosVeículos" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    Placa nvarchar(10) COLLATE NOCASE,
    "Observações" nvarchar(500) COLLATE NOCASE,
    Modelo nvarchar(100) COLLATE NOCASE,
    "Combustível" nvarchar(20) COLLATE NOCASE,
    Ano nvarchar(10) COLLATE NOCASE,
    Cor nvarchar(30) COLLATE NOCASE,
    Renavam nvarchar(20) COLLATE NOCASE,
    Chassis nvarchar(30) COLLATE NOCASE,
    Bloqueio nvarchar(10) COLLATE NOCASE,
    Panico bit DEFAULT 0,
    DataVencimentoContrato datetime,
    Seguro bit DEFAULT 0,
    ValorSeguro money,
    "Assistência" bit DEFAULT 0,
    "ValorAssistência" money,
    UsaBloqueio bit DEFAULT 0,
    ValorBloqueio money,
    ReleInvertido bit DEFAULT 0,
    ValorRastreamento money,
    "ValorLocação" money,
    Voltagem nvarchar(10) COLLATE NOCASE,
    "TipoVeículo" int,
    seguroCodPlano int,
    seguroNomeSegurado nvarchar(100) COLLATE NOCASE,
    seguroCPFSegurado nvarchar(20) COLLATE NOCASE,
    seguroNascimentoSegurado datetime,
    "SeguroInícioVigência" datetime,
    "SeguroFimVigência" datetime
);

-- Cash movements and cash/bank accounts (EmpresaAllManager: balances per company).
CREATE TABLE MovimentoCaixa (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Empresa int,
    Caixa int,
    "Planílha" int,
    CentroResultados int,
    Movimento datetime,
    Origem nvarchar(2) COLLATE NOCASE,
    Entrada money DEFAULT 0,
    "Saída" money DEFAULT 0,
    Compensado bit DEFAULT 0,
    Eliminado bit DEFAULT 0
);

CREATE TABLE ContasCaixa (
    CodCaixa INTEGER PRIMARY KEY AUTOINCREMENT,
    Descreve nvarchar(50) COLLATE NOCASE,
    Unidade int DEFAULT 0,
    ContaCorrente int DEFAULT 0,
    "Aplicação" bit DEFAULT 0,
    Inativo bit DEFAULT 0
);

-- Payables (EmpresaAllManager: due buckets per company).
CREATE TABLE ContasPagar (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Empresa int,
    "DataEmissão" datetime,
    ValorDuplicata money,
    DataPagamento datetime,
    CentroResultados int,
    Vencimento datetime,
    Saldo money
);

-- Payables foreseen, not yet entered (AllManager.dadosFinanceiros: due buckets of those not Efetivado).
CREATE TABLE "ContasPagarPrevisão" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Empresa int,
    Vencimento datetime,
    ValorPrevisto money,
    Efetivado bit DEFAULT 0
);

-- Customers' cancellation requests (EmpresaAllManager: pending 'P' / in validation 'V').
CREATE TABLE ClientesCancelamentos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    "DataComunicação" datetime,
    StatusCancelamento nchar(1) COLLATE NOCASE,
    "Observações" ntext COLLATE NOCASE
);

-- Which OS a quote was turned into (EmpresaAllManager: sales by the OS's opening date).
CREATE TABLE "OSImportação" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "PlanílhaOrçamento" int,
    "PlanílhaOS" int
);

-- The portal app's devices (push tokens) per customer and the notifications sent to each customer
-- (NotificacoesPortal; AtualizaBancoScripts creates them as here when they are missing).
CREATE TABLE ClienteTokenNotificacaoPortal (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    TokenDispositivo nvarchar COLLATE NOCASE,
    CodCliente numeric(18,0),
    RecebeNotificacao bit,
    DataCadastro datetime
);
CREATE TABLE ClienteNotificacoesPortal (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Title nvarchar(50) COLLATE NOCASE,
    Body nvarchar COLLATE NOCASE,
    Screen nvarchar COLLATE NOCASE,
    CodCliente numeric(18,0),
    DataEnvio datetime
);

-- Technicians whose OSs another technician also sees in the mobile app (the pending OS list).
CREATE TABLE "TécnicosVinculados" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Técnico" int,
    Vinculado int
);

-- The OSs of each route (RoteirizacaoOS): Status 'A' open, Ordenacao the visiting order.
CREATE TABLE OSsRotas (
    CodOSRota INTEGER PRIMARY KEY AUTOINCREMENT,
    CodRota int,
    CodOS int,
    Status nchar(1) COLLATE NOCASE,
    Priorizada bit DEFAULT 0,
    KmRota float,
    Ordenacao int
);

-- The services that are sold and done (catalogue per unit).
CREATE TABLE "Serviços" (
    "CodServiço" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Descrição" nvarchar(200) COLLATE NOCASE,
    "Unitário" money,
    Custo money,
    Unidade int,
    "AlteraDescrição" bit DEFAULT 0,
    "ExigeCobrança" bit DEFAULT 0,
    CobraLocado bit DEFAULT 0,
    SomaPontos bit DEFAULT 0,
    "GrupoOrçamento" nvarchar(50) COLLATE NOCASE,
    Inativo bit DEFAULT 0,
    "CustoTécnico" money
);

-- Every sheet number (Planílha) in use (Funcoes.addPlanilha skips them when it takes the next one).
CREATE VIEW "ViewAgregaPlanílha" AS
    SELECT "Planílha" FROM OSs UNION SELECT "Planílha" FROM "Orçamentos" UNION SELECT "Planílha" FROM ContasReceber;
-- The counters kept in DadosEntidades: 16 = the last sheet number (Funcoes.addPlanilha).
INSERT INTO DadosEntidades (CodEntidade, Codigo) VALUES (16, '0');

-- Technical reports of an OS (laudos): a product to be changed, with its quantity; Status 'A' active, 'X' removed.
CREATE TABLE OSLaudos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    DataLaudo datetime,
    "UsuárioLaudo" nvarchar(50) COLLATE NOCASE,
    Laudo ntext COLLATE NOCASE,
    Produto int,
    Quantidade real,
    Status nchar(1) COLLATE NOCASE,
    Motivo nvarchar(100) COLLATE NOCASE
);

-- Problems found at an OS (Problema: a DadosEntidades row) and their pending action.
CREATE TABLE "OSProblemas" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "PlanílhaOS" int,
    DataInicial datetime,
    DataFinal datetime,
    Problema int,
    "Pendência" nvarchar(200) COLLATE NOCASE,
    Origem nvarchar(50) COLLATE NOCASE,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    DataCadastro datetime
);

-- Vehicles of an OS (tracking installations) and the customers' tracked vehicles (GRVeículos), with the chips and
-- trackers (GRChip, GRRastreador) in each; OSVeículosRetirar: the customer's vehicles an OS takes the equipment from.
CREATE TABLE "OSVeículos" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodVei int,
    "Planílha" int,
    Placa nvarchar(10) COLLATE NOCASE,
    Modelo nvarchar(50) COLLATE NOCASE,
    "Combustível" nvarchar(20) COLLATE NOCASE,
    Ano nvarchar(10) COLLATE NOCASE,
    Cor nvarchar(20) COLLATE NOCASE,
    Renavam nvarchar(20) COLLATE NOCASE,
    Chassis nvarchar(30) COLLATE NOCASE,
    "ObsVeículo" nvarchar(500) COLLATE NOCASE,
    Voltagem nvarchar(10) COLLATE NOCASE,
    "TipoVeículo" int,
    "LocalizaçãoMódulo" nvarchar(100) COLLATE NOCASE,
    LocalSirene nvarchar(100) COLLATE NOCASE,
    "LocalBotão" nvarchar(100) COLLATE NOCASE,
    Bloqueio int,
    Panico bit DEFAULT 0,
    ReleInvertido bit DEFAULT 0
);
CREATE TABLE "OSVeículosRetirar" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    "CodVeículo" int
);
CREATE TABLE "GRVeículos" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Cliente int,
    Placa nvarchar(10) COLLATE NOCASE,
    ID nvarchar(30) COLLATE NOCASE,
    Modelo nvarchar(50) COLLATE NOCASE,
    Ativo bit DEFAULT 1,
    "Combustível" nvarchar(20) COLLATE NOCASE,
    Ano nvarchar(10) COLLATE NOCASE,
    Cor nvarchar(20) COLLATE NOCASE
);
CREATE TABLE GRChip (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Serial nvarchar(30) COLLATE NOCASE,
    DDD int,
    Linha nvarchar(20) COLLATE NOCASE,
    Operadora int,
    Unidade int
);
CREATE TABLE GRRastreador (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    IdChip nvarchar(30) COLLATE NOCASE,
    "IdVersão" nvarchar(10) COLLATE NOCASE,
    Modelo nvarchar(50) COLLATE NOCASE,
    CodChip int,
    Unidade int
);
CREATE TABLE "GRVeículosChip" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "CodVeículo" int,
    CodChip int
);
CREATE TABLE "GRVeículosRastreador" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "CodVeículo" int,
    CodRastreador int
);
CREATE TABLE "OsVeículosChip" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "CodVeículo" int,
    CodChip int
);
CREATE TABLE "OsVeículosRastreador" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "CodVeículo" int,
    CodRastreador int
);

-- The vehicle questionnaire of tracking installations and the technicians' answers per OS and vehicle.
CREATE TABLE OsCheckListsVeiculosPerguntas (
    CodPergunta INTEGER PRIMARY KEY AUTOINCREMENT,
    Descricao nvarchar(200) COLLATE NOCASE
);
CREATE TABLE OsCheckListsVeiculosRespostas (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodTecnico int,
    CodVeiculo int,
    CodOS int,
    CodPergunta int,
    AntesInstalacao bit,
    DepoisInstalacao bit,
    NaoTem bit,
    "Usuário" text COLLATE NOCASE,
    DataPreenchimento datetime
);

-- How new prospects are handed to sellers (Prospect.ValidDistribuicao): Tipo 1 = phone area code range, 2 = CEP
-- prefix range, 3 = interest (ValorTipo), 4 = city/state, 0 = any; the seller longest without one comes first.
CREATE TABLE ProspectsVendedoresRoteamento (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Vendedor int,
    Tipo int,
    ValorTipo nvarchar(20) COLLATE NOCASE,
    ValorTipoFinal nvarchar(20) COLLATE NOCASE,
    Cidade nvarchar(50) COLLATE NOCASE,
    Estado nvarchar(2) COLLATE NOCASE,
    Ativo bit DEFAULT 1,
    UltimoRepasse datetime
);

CREATE TABLE ProspectsVendedoresRoteamentoEventos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Vendedor int,
    DataHora datetime,
    Evento nvarchar(200) COLLATE NOCASE,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    CodProspect int
);

-- Digital acceptances of documents (quotes, addenda, cancellations) sent to customers: AceiteDigital,
-- AceiteBravezaicoController. Ace_Status: A open, F closed (accepted), N refused, C cancelled.
CREATE TABLE AceiteDigital (
    Ace_Codigo INTEGER PRIMARY KEY AUTOINCREMENT,
    Ace_Tipo nvarchar(20) COLLATE NOCASE,
    Ace_Email nvarchar(500) COLLATE NOCASE,
    Ace_Status nchar(1) COLLATE NOCASE,
    Ace_Pdf nvarchar(500) COLLATE NOCASE,
    Ace_PdfBackup nvarchar(500) COLLATE NOCASE,
    Cli_Codigo int,
    Orc_Codigo int,
    Adt_Codigo int,
    Distrato_Codigo int,
    Posto_Servico_Codigo int,
    Ace_Visualizado bit DEFAULT 0,
    Ace_CaminhoPdfService nvarchar(500) COLLATE NOCASE,
    Ace_User nvarchar(50) COLLATE NOCASE,
    Ace_FormatoEnvio nvarchar(20) COLLATE NOCASE,
    Ace_AssuntoOutros nvarchar(200) COLLATE NOCASE,
    Ace_TextoOutros ntext COLLATE NOCASE,
    Ace_WhatsappOutros nvarchar(50) COLLATE NOCASE,
    Ace_EmpresaIntegracao int,
    Ace_Link nvarchar(500) COLLATE NOCASE,
    Ace_HashProcesso nvarchar(500) COLLATE NOCASE,
    Ace_Hash256 nvarchar(100) COLLATE NOCASE,
    Ace_Hash512 nvarchar(200) COLLATE NOCASE,
    Ace_Hash256Texto nvarchar(100) COLLATE NOCASE,
    Ace_Hash512Texto nvarchar(200) COLLATE NOCASE,
    Ace_TextoDocumento ntext COLLATE NOCASE,
    Ace_CPFInformado nvarchar(20) COLLATE NOCASE,
    Ace_NomeInformado nvarchar(100) COLLATE NOCASE,
    Ace_IP nvarchar(50) COLLATE NOCASE,
    Ace_Organisation nvarchar(200) COLLATE NOCASE,
    Ace_Region nvarchar(100) COLLATE NOCASE,
    Ace_Country nvarchar(100) COLLATE NOCASE,
    Ace_City nvarchar(100) COLLATE NOCASE,
    Ace_MotivoRecusa ntext COLLATE NOCASE,
    Ace_DataHoraAceite datetime,
    Ace_Cep nvarchar(20) COLLATE NOCASE,
    Ace_Ddd nvarchar(10) COLLATE NOCASE,
    Ace_Asn nvarchar(50) COLLATE NOCASE,
    Ace_AsnName nvarchar(200) COLLATE NOCASE,
    Ace_AsnDomain nvarchar(200) COLLATE NOCASE,
    Ace_AsnRoute nvarchar(100) COLLATE NOCASE,
    Ace_AsnType nvarchar(50) COLLATE NOCASE,
    Ace_TimezoneName nvarchar(100) COLLATE NOCASE,
    Ace_TimezoneAbbr nvarchar(20) COLLATE NOCASE,
    Ace_TimezoneOffset nvarchar(20) COLLATE NOCASE,
    Ace_TimezoneCurrentTime nvarchar(50) COLLATE NOCASE,
    Ace_PrecisaoCidade nvarchar(100) COLLATE NOCASE,
    Ace_PrecisaoEstado nvarchar(100) COLLATE NOCASE,
    Ace_PrecisaoPais nvarchar(100) COLLATE NOCASE,
    Ace_PrecisaoLatitude nvarchar(10) COLLATE NOCASE,
    Ace_PrecisaoLongitude nvarchar(10) COLLATE NOCASE,
    Ace_AssinaturaAceite ntext COLLATE NOCASE,
    ACE_FotoAssinaturaAceite varchar(500) COLLATE NOCASE
);

-- The history of each digital acceptance (AceiteDigital.GravarEvento).
CREATE TABLE AceiteDigitalEventos (
    AceEve_Codigo INTEGER PRIMARY KEY AUTOINCREMENT,
    Ace_Codigo int,
    AceEve_Data datetime,
    AceEve_Descricao nvarchar(500) COLLATE NOCASE
);

-- The vehicles' additional services of a tracking quote.
CREATE TABLE "OrçamentosVeículosServiçosAdicionais" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    "CodVeículoOrc" int,
    "CodServiço" int,
    "ValorServiço" money
);

-- The one-off services of a quote.
CREATE TABLE "OrçamentoServiços" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    "CodServiço" int,
    "Descrição" nvarchar(200) COLLATE NOCASE,
    Quantidade real,
    "Unitário" money,
    Total money,
    CobraLocado bit DEFAULT 0,
    ContaPontos bit DEFAULT 0,
    Custo money,
    CustoTotal money,
    Bruto money,
    TotalBruto money,
    "GrupoOrçamento" nvarchar(50) COLLATE NOCASE,
    "PreçoReal" money
);

-- Remoting classes of sales, CRM, dashboards and reports (Widgets, ChatMensagem, MenusUsuarioGestor,
-- UsuarioRelatorios, GeradorRelatorios, SituacaoPedidos, RequisicoesCompra, ProdutosAbaixo).
-- The quotes with the monthly total of their additional services (Widgets.retornaVendasMes).
CREATE VIEW "View_OrçamentosServAD" AS
    SELECT CodInterno, "Planílha", Empresa, Vendedor, Status, Fechamento, "Liberação", TotalProdutos, "TotalServiços",
           ValorCrea, ValorMonitoramento, ValorComodato,
           IFNULL((SELECT SUM("ValorServiço") FROM "OrçamentosServiçosAdicionais" s WHERE s."Planílha" = "Orçamentos"."Planílha"), 0) AS TotalServAd
    FROM "Orçamentos";

-- Instant messages between back-office users (ChatMensagem): EnviadaEm when written, RecebidaEm when the other
-- side's client took it, LidaEm when it was shown.
CREATE TABLE "MensagensInstantâneas" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Origem nvarchar(50) COLLATE NOCASE,
    Destino nvarchar(50) COLLATE NOCASE,
    Mensagem ntext COLLATE NOCASE,
    EnviadaEm datetime DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')),
    RecebidaEm datetime,
    LidaEm datetime
);

-- The menus of the manager's app that each user may open (MenusUsuarioGestor).
CREATE TABLE MenusUsuarioGestor (
    Usu_Usuario nvarchar(50) COLLATE NOCASE,
    MenuLiberado nvarchar(100) COLLATE NOCASE
);

-- The report generator (GeradorRelatorios, GeradorRelatoriosDLL, UsuarioRelatorios): groups of reports, the saved
-- reports (RelPer_Definicao: the JSON of the definition), the reports each user may open, and the links between
-- the lookup tables of the filters.
CREATE TABLE GrupoRelatorios (
    GruRel_Codigo INTEGER PRIMARY KEY AUTOINCREMENT,
    GruRel_Descricao nvarchar(100) COLLATE NOCASE
);
CREATE TABLE RelatoriosPersonalizados (
    RelPer_Codigo INTEGER PRIMARY KEY AUTOINCREMENT,
    RelPer_Descricao nvarchar(100) COLLATE NOCASE,
    GruRel_Codigo int,
    RelPer_Ativo bit DEFAULT 1,
    RelPer_Definicao ntext COLLATE NOCASE,
    Per_Codigo int
);
CREATE TABLE UsuarioRelatorios (
    Usu_Usuario nvarchar(50) COLLATE NOCASE,
    RelPer_Codigo int
);
CREATE TABLE VinculoFiltro (
    Vin_TabelaPai nvarchar(128) COLLATE NOCASE,
    Vin_CampoPai nvarchar(128) COLLATE NOCASE,
    Vin_TabelaFilha nvarchar(128) COLLATE NOCASE,
    Vin_CampoFilha nvarchar(128) COLLATE NOCASE
);

-- Purchase orders to suppliers (Fornecedor: a Clientes row) and their products (SituacaoPedidos, RequisicoesCompra,
-- ProdutosAbaixo): Movimento the issue date, Chegada the expected arrival, Baixado/BaixadoEm when received.
CREATE TABLE Pedidos (
    CodPedido INTEGER PRIMARY KEY AUTOINCREMENT,
    Pedido int,
    Empresa int,
    Fornecedor int,
    Movimento datetime,
    Chegada datetime,
    Baixado bit DEFAULT 0,
    BaixadoEm datetime
);
CREATE TABLE DadosPedidos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodPedido int,
    CodProduto int,
    Quantidade float,
    "ValorUnitário" money,
    QuantidadeRecebida float DEFAULT 0
);

-- Purchase requisitions of products (RequisicoesCompra, ProdutosAbaixo): pending while not quoted (CodCotação),
-- imported (DataImportação) or cancelled.
CREATE TABLE "Requisições" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodProduto int,
    Quantidade float,
    "DataRequisição" datetime,
    "UsuárioRequisição" nvarchar(50) COLLATE NOCASE,
    "Observações" ntext COLLATE NOCASE,
    Unidade int,
    "CodCotação" int,
    "DataImportação" datetime,
    Cancelada bit DEFAULT 0
);

-- The monthly additional services of a quote.
CREATE TABLE "OrçamentosServiçosAdicionais" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    "CodServiço" int,
    "ValorServiço" money,
    "Manutenção" bit DEFAULT 0,
    "Observações" nvarchar(500) COLLATE NOCASE,
    Quantidade real,
    DescontoTotal money
);

-- The products of a quote.
CREATE TABLE "OrçamentosProdutos" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    CodProduto int,
    "Descrição" nvarchar(200) COLLATE NOCASE,
    Quantidade real,
    QtdadeSugerida real,
    "Unitário" money,
    Total money,
    "Líquido" money,
    "TotalLíquido" money,
    CobraLocado bit DEFAULT 0,
    CustoGerencial money,
    ContaPontos bit DEFAULT 0,
    QuantidadePontos float,
    "GrupoOrçamento" nvarchar(50) COLLATE NOCASE,
    "PreçoReal" money,
    "LocalInstalação" nvarchar(200) COLLATE NOCASE,
    "VlrInstalação" money,
    VlrMensal money,
    ImportadoPedido int
);

-- The payment plans offered in a quote.
CREATE TABLE "OrçamentosCondições" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    "Condição" int
);

-- Quote values as saved each time (OrcamentoEventos.gravarValores).
CREATE TABLE "OrçamentosValores" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Orçamento" int,
    Data datetime,
    ValorMonitoramento money,
    TotalProdutos money,
    "TotalServiços" money,
    PDesconto real,
    Desconto money,
    "Usuário" nvarchar(50) COLLATE NOCASE
);

-- Stock types of each unit (Unidade 0: every unit).
CREATE TABLE TiposEstoque (
    CodEstoque INTEGER PRIMARY KEY AUTOINCREMENT,
    TipoEstoque nvarchar(50) COLLATE NOCASE,
    Unidade int DEFAULT 0,
    Inativo bit DEFAULT 0,
    "Técnico" int
);

-- Price tables and their items (TipoItem P product, S service; TipoIndice P percent, else value).
CREATE TABLE ProdutosTabelas (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Nome nvarchar(100) COLLATE NOCASE,
    UtilizaValoresProprios bit DEFAULT 0,
    UtilizaPrecoCusto bit DEFAULT 0,
    UtilizaPrecoVenda bit DEFAULT 0
);

CREATE TABLE ProdutosTabelasItens (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodTabela int,
    CodProduto int,
    TipoItem nchar(1) COLLATE NOCASE,
    TipoIndice nchar(1) COLLATE NOCASE,
    ValorIndice decimal(18,4),
    PrecoCusto money,
    PrecoVenda money
);

-- The products that make up a kit.
CREATE TABLE ProdutosKits (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodProdutoKit int,
    CodProdutoAgregado int,
    Quantidade decimal(18,4),
    Percentual decimal(18,4)
);

-- Stock movements and cost history (the "products without price update" block, Produto).
CREATE TABLE EstoqueMovimento (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodProduto int,
    "Planílha" int,
    DataMovimento datetime
);

CREATE TABLE NotasFiscaisEntrada (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Planilha int
);

CREATE TABLE "HistóricoCustos" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodProduto int,
    "Atualização" datetime
);

-- The minimum monthly value of each additional service per unit.
CREATE TABLE "ServiçosAdicionaisMínimo" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "CodServiço" int,
    Unidade int,
    "ValorMínimo" money
);

-- Insurance plans an additional service may carry (per unit).
CREATE TABLE SeguradorasPlanos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Descrição" nvarchar(100) COLLATE NOCASE,
    Valor money,
    Seguradora int,
    ProdutoSeguradora nvarchar(50) COLLATE NOCASE,
    PlanoProduto nvarchar(50) COLLATE NOCASE,
    Ativo bit DEFAULT 1,
    Unidade int,
    SeguroLimiteIdade int,
    "SeguroLimiteAnoVeículo" int
);

-- Quote templates (pre-models) of each unit and their items.
CREATE TABLE "PréOrçamento" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Descrição" nvarchar(100) COLLATE NOCASE,
    "Observações" ntext COLLATE NOCASE,
    Unidade int
);

CREATE TABLE "PréOrçamentoProdutos" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "CodPréOrçamento" int,
    CodProduto int,
    Quantidade real,
    "GrupoOrçamento" nvarchar(50) COLLATE NOCASE
);

CREATE TABLE "PréOrçamentoServiços" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "CodPréOrçamento" int,
    "CodServiço" int,
    Quantidade real,
    "GrupoOrçamento" nvarchar(50) COLLATE NOCASE
);

CREATE TABLE "PréOrçamentoServiçosAdicionais" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "CodPréOrçamento" int,
    "CodServiçoAdicional" int,
    Quantidade real
);

-- Canned texts of each unit; Identifica tells their use ('Orc': quote observations).
CREATE TABLE Texto (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Unidade int,
    Identifica nvarchar(10) COLLATE NOCASE,
    Texto ntext COLLATE NOCASE,
    "Título" nvarchar(100) COLLATE NOCASE
);

-- Products (catalogue per unit, CodUnidade 0 = every unit), and each product's stock, cost and price per company and
-- stock type (LocalizaProdutos: TipoEstoque 1 the company's main stock, else a technician's stock, TiposEstoque).
CREATE TABLE Produtos (
    CodProduto INTEGER PRIMARY KEY AUTOINCREMENT,
    "Descriçao" nvarchar(200) COLLATE NOCASE,
    DescrAlternativa nvarchar(200) COLLATE NOCASE,
    CodFabricante nvarchar(50) COLLATE NOCASE,
    ModeloFabricante nvarchar(50) COLLATE NOCASE,
    CodigoBarras nvarchar(50) COLLATE NOCASE,
    CodMarca int,
    CodUnidade int DEFAULT 0,
    "UnidadesExcessões" nvarchar(200) COLLATE NOCASE,
    Unidade nvarchar(10) COLLATE NOCASE,
    "GrupoOrçamento" nvarchar(50) COLLATE NOCASE,
    "Aplicaçao" nvarchar(200) COLLATE NOCASE,
    CobraLocado bit DEFAULT 0,
    Pontos money,
    ProdutoKit bit DEFAULT 0,
    ItemGeral bit DEFAULT 0,
    ControlaRastreabilidade bit DEFAULT 0,
    ValorComodatoMensal money,
    DataCadastro datetime,
    "DescriçaoNF" nvarchar(200) COLLATE NOCASE,
    NCM nvarchar(10) COLLATE NOCASE,
    CodGrupo int,
    "Preço" money,
    Cancelado bit DEFAULT 0,
    VendaNegativa bit DEFAULT 0,
    "SemDevolução" bit DEFAULT 0
);
CREATE TABLE LocalizaProdutos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodProduto int,
    CodEmpresa int,
    TipoEstoque int DEFAULT 1,
    Estoque float,
    "Preço" money,
    Custo money,
    "CustoMédio" money,
    CustoGerencial money,
    Minimo decimal(18,4),
    Maximo decimal(18,4),
    "CustoReposição" money
);

-- Log of the changes to the products and services of an OS (LogOsProdutos).
CREATE TABLE LogOSProdutos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    DataHora datetime,
    Evento nvarchar(500) COLLATE NOCASE
);

-- Routes of OSs planned for a technician (Horus route planning, HorusRoteirizacao). Status: A open, F closed,
-- M closed on the mobile app, C cancelled, D removed. Coords*: "lat, lon" with dot decimals.
CREATE TABLE RoteirizacaoOS (
    CodRota INTEGER PRIMARY KEY AUTOINCREMENT,
    CodTecnico int,
    Descricao nvarchar(100) COLLATE NOCASE,
    DataInicio datetime,
    DataCadastro datetime,
    Status nchar(1) COLLATE NOCASE,
    MontarRota nchar(1) COLLATE NOCASE,
    CoordsInicio nvarchar(100) COLLATE NOCASE,
    CoordsFim nvarchar(100) COLLATE NOCASE,
    EnderecoInicio nvarchar(300) COLLATE NOCASE,
    EnderecoFim nvarchar(300) COLLATE NOCASE,
    Unidade int,
    CaminhoRota text COLLATE NOCASE,
    MotivoCancelamento nvarchar(300) COLLATE NOCASE
);


-- Serial/trace codes of the products used (ProdutoARetirar 0) or taken back (1) at an OS (CodOrdem: OSs.CodInterno).
CREATE TABLE ProdutosRastreioMobile (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodRastreio nvarchar(100) COLLATE NOCASE,
    CodOrdem int,
    CodProduto int,
    RegistroData datetime,
    ProdutoARetirar bit
);

-- Areas and sub-areas that customers belong to (Clientes.Área, SubÁrea; Horus filters).
CREATE TABLE "Áreas" (
    "CodÁrea" INTEGER PRIMARY KEY AUTOINCREMENT,
    "DescrÁrea" nvarchar(50) COLLATE NOCASE
);

CREATE TABLE "SubÁreas" (
    "CodSubÁrea" INTEGER PRIMARY KEY AUTOINCREMENT,
    "DescrSub" nvarchar(50) COLLATE NOCASE,
    "Área" int
);

-- Trace (serial) codes of the products in stock (CodRastreio) and the product each one is.
CREATE TABLE ProdutosRastreio (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodRastreio int,
    CodProduto int
);

-- OS checklists per unit (Unidade 0: every unit; OSSupervisor: the supervisor's checklist), their questions and the
-- answers given at each OS (by Planílha).
CREATE TABLE OSCheckLists (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Unidade int,
    "Operação" nvarchar(10) COLLATE NOCASE,
    "Título" nvarchar(100) COLLATE NOCASE,
    Ativo bit DEFAULT 1,
    OSSupervisor bit DEFAULT 0,
    "LogAlterações" ntext COLLATE NOCASE
);
CREATE TABLE OSCheckListsPerguntas (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCheckList int,
    Pergunta nvarchar(200) COLLATE NOCASE,
    ExigeFoto bit DEFAULT 0,
    Descritiva bit DEFAULT 0,
    NaoExigeDescrNegativa bit DEFAULT 0
);
CREATE TABLE OSCheckListsRespostas (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    CodPergunta int,
    Resposta bit,
    Detalhes text COLLATE NOCASE,
    "Usuário" text COLLATE NOCASE,
    DataPreenchimento datetime
);

-- The tracker chips with the operator's name and whether a tracked vehicle uses them (Uso 'Em Uso' / 'Sem Uso').
CREATE VIEW ViewCHIPs AS
    SELECT c.CodInterno, c.Serial, c.DDD, c.Linha, IFNULL(c.Unidade, 0) AS Unidade, o.Descreve AS Operadora,
           CASE WHEN EXISTS (SELECT 1 FROM "GRVeículosChip" v WHERE v.CodChip = c.CodInterno) THEN 'Em Uso' ELSE 'Sem Uso' END AS Uso
    FROM GRChip c
    LEFT JOIN DadosEntidades o ON o.CodInterno = c.Operadora AND o.CodEntidade = 188;

-- Helper technicians of an OS besides its main one (Horus lists and maps).
CREATE TABLE "OSsTécnicosAuxiliares" (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    "Técnico" int
);

-- Supervision visits of an OS the seller is told of (NotificacaoAtendimentoSupervisor): the visit (OSAtendimentos).
CREATE TABLE SupervisorAtendimentosNotificacao (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    "Planílha" int,
    Vendedor int,
    CodInternoAtendimento int
);

-- Messages (SMS, or WhatsApp when Whats) queued for the unit's own sending server: Status 'A' waiting.
CREATE TABLE SMSControle (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodCliente int,
    Celular nvarchar(20) COLLATE NOCASE,
    Mensagem ntext COLLATE NOCASE,
    "DataGeração" datetime,
    DataEnvio datetime,
    TentativaEnvio int,
    TextoErro nvarchar(500) COLLATE NOCASE,
    Status nchar(1) COLLATE NOCASE,
    CodPerfil int,
    CodDuplicata int,
    Whats bit DEFAULT 0,
    "ExcluídoPor" nvarchar(50) COLLATE NOCASE,
    "ExcluídoData" datetime,
    CodLembrete int,
    Empresa int,
    CanalEnvioWhatsMH int,
    PrioridadeEnvio int
);

-- The senders of the digital-acceptance messages per unit (and integration company): SMTP server and the texts of
-- each document type (AceiteDigitalEmail). The program adds the *Distrato/*Outros columns itself when missing.
CREATE TABLE RemetenteAceiteBravezaico (
    Codigo INTEGER PRIMARY KEY AUTOINCREMENT,
    CodUnidade int,
    Empresa int,
    Email nvarchar(200) COLLATE NOCASE,
    DisplayName nvarchar(200) COLLATE NOCASE,
    Servidor nvarchar(200) COLLATE NOCASE,
    Porta int,
    SSL int DEFAULT 0,
    Autentica bit DEFAULT 0,
    AutenticaOAuth bit DEFAULT 0,
    Usuario nvarchar(200) COLLATE NOCASE,
    Senha nvarchar(200) COLLATE NOCASE,
    ConfirmaLeitura bit DEFAULT 0,
    EmailCopia nvarchar(500) COLLATE NOCASE,
    EnviaCopiaRemetente bit DEFAULT 0,
    Assunto nvarchar(500) COLLATE NOCASE,
    TextoEmail ntext COLLATE NOCASE,
    URLLogo nvarchar(500) COLLATE NOCASE,
    TextoAceiteNegrito bit DEFAULT 0,
    AssuntoContrato nvarchar(500) COLLATE NOCASE,
    "AssuntoOrçamento" nvarchar(500) COLLATE NOCASE,
    AssuntoAditivo nvarchar(500) COLLATE NOCASE,
    TextoEmailContrato ntext COLLATE NOCASE,
    "TextoEmailOrçamento" ntext COLLATE NOCASE,
    TextoEmailAditivo ntext COLLATE NOCASE,
    TextoWhatsAppContrato ntext COLLATE NOCASE,
    "TextoWhatsAppOrçamento" ntext COLLATE NOCASE,
    TextoWhatsAppDistrato ntext COLLATE NOCASE,
    TextoWhatsAppAditivo ntext COLLATE NOCASE,
    TemplateWhatsAppContrato int,
    TemplateWhatsAppOrcamento int,
    TemplateWhatsAppAditivo int,
    TemplateWhatsAppDistrato int
);

-- The witnesses and second signers a unit registered (AceiteDigitalTestemunha), and each one's invitation to an
-- acceptance with its link and answer (AceiteDigitalEnvioTestemunha). The program adds the signature columns itself.
CREATE TABLE AceiteDigitalTestemunha (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Nome nvarchar(100) COLLATE NOCASE,
    Email nvarchar(200) COLLATE NOCASE,
    Cpf nvarchar(20) COLLATE NOCASE,
    Telefone nvarchar(20) COLLATE NOCASE,
    CodCliente int,
    Unidade int
);

CREATE TABLE AceiteDigitalEnvioTestemunha (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    AceiteCodigo int,
    CodInternoTestemunha int,
    Tipotestemunha int,
    Link nvarchar(500) COLLATE NOCASE,
    Assinado bit DEFAULT 0,
    Recusado bit DEFAULT 0,
    MotivoRecusa nvarchar(500) COLLATE NOCASE,
    PrecisaoLatitude nvarchar(10) COLLATE NOCASE,
    PrecisaoLongitude nvarchar(10) COLLATE NOCASE,
    Ip nvarchar(50) COLLATE NOCASE,
    DataHoraAceite datetime,
    CpfInformado nvarchar(20) COLLATE NOCASE,
    NomeInformado nvarchar(100) COLLATE NOCASE,
    Ace_AssinaturaAceite ntext COLLATE NOCASE,
    ACE_FotoAssinaturaAceite varchar(500) COLLATE NOCASE
);

-- The files attached to a digital acceptance.
CREATE TABLE AceiteAnexos (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    Ace_Codigo int,
    Anexo_Arquivo nvarchar(500) COLLATE NOCASE,
    Anexo_ArquivoBackup nvarchar(500) COLLATE NOCASE,
    Anexo_ArquivoBackupService nvarchar(500) COLLATE NOCASE,
    Anexo_Base64 ntext COLLATE NOCASE,
    Anexo_Hash256 nvarchar(100) COLLATE NOCASE,
    Anexo_Hash512 nvarchar(200) COLLATE NOCASE,
    Anexo_Base64Hash256 nvarchar(100) COLLATE NOCASE,
    Anexo_Base64Hash512 nvarchar(200) COLLATE NOCASE
);

-- The Syvania WhatsApp templates (official API) and how their variables map to the program's ([CLI.Nome], {vURLAceite}...).
CREATE TABLE TemplateSyvania (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    NomeTemplate nvarchar(200) COLLATE NOCASE
);

CREATE TABLE TemplateSyvaniaVariavel (
    CodInterno INTEGER PRIMARY KEY AUTOINCREMENT,
    CodTemplate int,
    VariavelTemplate nvarchar(100) COLLATE NOCASE,
    VariavelService nvarchar(100) COLLATE NOCASE
);

-- The Microsoft OAuth tokens of the users who send e-mail through an OAuth sender (AceiteDigitalEmail.RetornaTokenMicrosoft:
-- refreshes from the ADMIN row's RefreshTokenUser and saves the new tokens on the row of the user who sends).
CREATE TABLE SenhasEmailOAuth (
    Usuario nvarchar(50) COLLATE NOCASE,
    AccesTokenUser nvarchar(4000) COLLATE NOCASE,
    TokenTypeUser nvarchar(50) COLLATE NOCASE,
    RefreshTokenUser nvarchar(4000) COLLATE NOCASE,
    ExprireInUser nvarchar(50) COLLATE NOCASE,
    DataAtualizacaoToken datetime
);
