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
--  * The identity column: INTEGER PRIMARY KEY (SQLite numbers it; it reads back as Int32; SCOPE_IDENTITY() works).
--  * Every text column: COLLATE NOCASE, because SQL Server compares text without case (the stand-in makes
--    NOCASE Unicode-aware and blind to trailing spaces, as SQL Server's default collation).
--  * Defaults: DEFAULT 0, DEFAULT '', and for GETDATE(): DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')).
--  * Values in INSERTs here: dates as 'yyyy-MM-dd HH:mm:ss.fff' (the stored form), bit as 0/1. Rows only for
--    settings; tests put their own data in.
--  * Foreign keys are not enforced (SQLite's default), so a table may name one that is not here yet.

-- Users of the back office and the mobile apps (Usuario.ValidarUsuario, ValidarInativacao, ValidarExpediente*).
CREATE TABLE Senhas (
    "IDUsuário" INTEGER PRIMARY KEY,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    EmailCadastro nvarchar(100) COLLATE NOCASE,
    SenhaSis nvarchar(50) COLLATE NOCASE,
    "UsuárioInativo" bit DEFAULT 0,
    LimitaAcesso bit DEFAULT 0,
    TrabalhaFeriados bit DEFAULT 0,
    ConfiguraPortal bit DEFAULT 0,
    "Funcionário" int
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
    CodInterno INTEGER PRIMARY KEY,
    Data datetime
);

-- Appointments of users and prospects' contacts (Models/V2/Agenda.cs, AgendaController).
CREATE TABLE Agenda (
    CodAtividade INTEGER PRIMARY KEY,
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
    Local nvarchar(100) COLLATE NOCASE
);

CREATE TABLE ProspectsContatos (
    CodContato INTEGER PRIMARY KEY,
    CodProspect int
);

CREATE TABLE "ProspectsAçãoVendas" (
    "CodAção" INTEGER PRIMARY KEY,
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
    codAtividade int
);

-- Where each unit's Sigma monitoring database is (Funcoes.connStringSigma, ConexaoSigma.cs): Servidor is the
-- "Data Source" of the Sigma connection, here the stand-in's second file.
CREATE TABLE "ConexãoSigma" (
    CodInterno INTEGER PRIMARY KEY,
    Unidade int,
    IDSigma int,
    IDGrupoSigma int,
    QtDigitosSigma int,
    "TipoConexão" int DEFAULT 0,
    Servidor nvarchar(100) COLLATE NOCASE,
    Banco nvarchar(100) COLLATE NOCASE,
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
    CodCliente INTEGER PRIMARY KEY,
    Nome nvarchar(100) COLLATE NOCASE,
    Unidade int,
    CGCCPF nvarchar(20) COLLATE NOCASE,
    Email nvarchar(100) COLLATE NOCASE,
    SenhaOnline nvarchar(50) COLLATE NOCASE,
    Inativo bit DEFAULT 0
);

-- The customer portal's settings per unit (a unit without a row has no portal).
CREATE TABLE ConfiguracoesPortal (
    CodInterno INTEGER PRIMARY KEY,
    Uni_Codigo int,
    ConfigPortalBloqueiaInativos bit NOT NULL DEFAULT 0
);

-- Units (branches). ModLib: the mask of the modules enabled for the unit (position 10 'A' = customer portal).
CREATE TABLE Unidades (
    CodUnidade INTEGER PRIMARY KEY,
    Unidade nvarchar(100) COLLATE NOCASE,
    ModLib nvarchar(50) COLLATE NOCASE,
    "EndereçoExternoIntegra" nvarchar(200) COLLATE NOCASE,
    "EndereçoInternoIntegra" nvarchar(200) COLLATE NOCASE
);

-- The units each user may reach (Unidade.BuscarUnidades).
CREATE TABLE SenhasUnidades (
    CodInterno INTEGER PRIMARY KEY,
    "Usuário" nvarchar(50) COLLATE NOCASE,
    Unidade int
);

-- Companies of the group, each in a unit (Widgets, Funcoes.retornaConciliadas).
CREATE TABLE Empresas (
    CodEmpresa INTEGER PRIMARY KEY,
    Unidade int
);

-- Quotes (sales); Widgets sums them by month of Fechamento (or of Liberação).
CREATE TABLE "Orçamentos" (
    "Planílha" INTEGER PRIMARY KEY,
    Empresa int,
    Vendedor int,
    Status nvarchar(1) COLLATE NOCASE,
    Fechamento datetime,
    "Liberação" datetime,
    TotalProdutos money,
    "TotalServiços" money,
    ValorCrea money,
    ValorMonitoramento money,
    ValorComodato money
);

-- Sales targets per salesperson and month (Widgets: the "meta").
CREATE TABLE "PrevisãoVendas" (
    CodInterno INTEGER PRIMARY KEY,
    Vendedor int,
    "Mês" int,
    Ano int,
    Vendas money,
    Monitoramento money
);
