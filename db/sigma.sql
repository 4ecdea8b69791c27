-- Schema of the Sigma monitoring database (a second SQL Server database, reached with the connection string
-- that Funcoes.connStringSigma builds from the main database's "ConexãoSigma" row: its Servidor,
-- App_Data/sigma.db, is the "Data Source"). Stand-in: stubs/SqlClient, SQLite underneath.
-- start.sh makes .run/www/App_Data/sigma.db from this file when that file is missing.
-- Add tables here as the Sigma jobs need them (dbCENTRAL, dbAcesso, dbEvento, Log, HISTORICO_*, ...),
-- following the rules in the header of main.sql.

-- Makes the file even while no table is here yet.
PRAGMA user_version = 1;

-- The monitored alarm panels (accounts): ID_CENTRAL the account code, PARTICAO the partition, ID_EMPRESA the
-- monitoring company; CD_CLIENTE Sigma's own key.
CREATE TABLE dbCENTRAL (
    CD_CLIENTE INTEGER PRIMARY KEY AUTOINCREMENT,
    ID_CENTRAL varchar(20) COLLATE NOCASE,
    PARTICAO varchar(10) COLLATE NOCASE,
    ID_EMPRESA int,
    RAZAO varchar(100) COLLATE NOCASE,
    NU_LATITUDE float,
    NU_LONGITUDE float,
    FONE1 varchar(20) COLLATE NOCASE,
    FONE2 varchar(20) COLLATE NOCASE,
    FONEPAINEL varchar(20) COLLATE NOCASE,
    PERGUNTA varchar(100) COLLATE NOCASE,
    RESPOSTA varchar(100) COLLATE NOCASE,
    NM_SENHA_COACAO varchar(20) COLLATE NOCASE,
    REFERENCIA varchar(200) COLLATE NOCASE,
    ID_MODELO int,
    TX_LOCALIZACAO_PAINEL varchar(200) COLLATE NOCASE,
    OBSERVACAO text COLLATE NOCASE,
    Manutencao bit DEFAULT 0,
    DataManutencao datetime
);

-- Sigma's service orders; FECHADO: 0 open, 2 technician on site, 3 paused (OSEventosTecnico).
CREATE TABLE dbOrdem (
    ID_ORDEM INTEGER PRIMARY KEY AUTOINCREMENT,
    FECHADO int DEFAULT 0,
    ID_INSTALADOR int
);

-- The panels' models (dbCENTRAL.ID_MODELO).
CREATE TABLE MODELO_CENTRAL (
    CD_MODELO_CENTRAL INTEGER PRIMARY KEY AUTOINCREMENT,
    NM_MODELO_CENTRAL varchar(100) COLLATE NOCASE
);

-- Roles of the panel's people (access users and contacts).
CREATE TABLE Funcao (
    CD_FUNCAO INTEGER PRIMARY KEY AUTOINCREMENT,
    NM_FUNCAO varchar(50) COLLATE NOCASE,
    FG_ATIVO bit DEFAULT 1
);

-- The panel's access users (passwords of the panel: SENHA; MASTER, PAINEL and PC are the installation's).
CREATE TABLE dbAcesso (
    CD_ACESSO INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    ID_ACESSO varchar(10) COLLATE NOCASE,
    ID_FUNCAO int,
    NOME varchar(100) COLLATE NOCASE,
    OBS varchar(200) COLLATE NOCASE,
    NU_TELEFONE varchar(20) COLLATE NOCASE,
    SENHA varchar(20) COLLATE NOCASE
);

-- The panel's contacts, called in priority order (NU_PRIORIDADE_NIVEL2) for each kind of event.
CREATE TABLE dbProvidencia (
    CD_PROVIDENCIA INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    ID_FUNCAO int,
    NOME varchar(100) COLLATE NOCASE,
    FONE1 varchar(20) COLLATE NOCASE,
    FONE2 varchar(20) COLLATE NOCASE,
    VIOLACAO bit DEFAULT 0,
    PANICO bit DEFAULT 0,
    MEDICA bit DEFAULT 0,
    INCENDIO bit DEFAULT 0,
    NU_PRIORIDADE int,
    NU_PRIORIDADE_NIVEL2 int
);

-- Products (sensors) of the zones, and the panel's zones (dbEvento: ID_EVENTO the zone number).
CREATE TABLE Produto (
    CD_PRODUTO INTEGER PRIMARY KEY AUTOINCREMENT,
    DS_PRODUTO varchar(100) COLLATE NOCASE,
    FG_ATIVO bit DEFAULT 1
);
CREATE TABLE dbEvento (
    CD_EVENTO INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    ID_EVENTO varchar(10) COLLATE NOCASE,
    CD_PRODUTO int,
    DESCRICAO varchar(100) COLLATE NOCASE,
    OBS varchar(200) COLLATE NOCASE,
    NU_TOLERANCIA_X7 int
);

-- Sigma's audit: a Log row (log_timestamp in Unix milliseconds; Log_Operation 1 change, 2 removal) and the
-- person's or zone's values before the change.
CREATE TABLE Log (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    entity_name varchar(100) COLLATE NOCASE,
    log_timestamp bigint,
    user_id int,
    permission_group_id int,
    central_id int,
    entity_string varchar(200) COLLATE NOCASE,
    Log_Operation int,
    entity_id int,
    user_name varchar(50) COLLATE NOCASE,
    central_name varchar(200) COLLATE NOCASE
);
CREATE TABLE dbAcesso_Log (
    Log_ID int,
    Log_Operation int,
    CD_ACESSO int,
    ID_ACESSO varchar(10) COLLATE NOCASE,
    NOME varchar(100) COLLATE NOCASE,
    NU_TELEFONE varchar(20) COLLATE NOCASE,
    ID_FUNCAO int
);
CREATE TABLE dbProvidencia_Log (
    Log_ID int,
    Log_Operation int,
    CD_PROVIDENCIA int,
    NOME varchar(100) COLLATE NOCASE,
    FONE1 varchar(20) COLLATE NOCASE,
    FONE2 varchar(20) COLLATE NOCASE,
    ID_FUNCAO int
);
CREATE TABLE dbEvento_Log (
    Log_ID int,
    Log_Operation int,
    CD_EVENTO int,
    ID_EVENTO varchar(10) COLLATE NOCASE,
    DESCRICAO varchar(100) COLLATE NOCASE,
    OBS varchar(200) COLLATE NOCASE,
    CD_PRODUTO int
);

-- Operators and collaborators (technicians) of the monitoring centre, and the maintenance periods a technician
-- opened on a panel (Ativado until it is unblocked).
CREATE TABLE USUARIO (
    CD_USUARIO INTEGER PRIMARY KEY AUTOINCREMENT,
    NM_USUARIO varchar(50) COLLATE NOCASE
);
CREATE TABLE COLABORADOR (
    CD_COLABORADOR INTEGER PRIMARY KEY AUTOINCREMENT,
    NM_COLABORADOR varchar(100) COLLATE NOCASE
);
CREATE TABLE DBTECNICOMANUT (
    CD_TECNICOMANUT INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    ID_OPERADOR int,
    CD_COLABORADOR int,
    FEITO datetime,
    PARA datetime,
    ATIVADO bit DEFAULT 0,
    NU_TEMPO_MANUTENCAO varchar(10) COLLATE NOCASE
);

-- The event codes (dbEVENTCTID) and the history of the panels' events by kind (HISTORICO_*), each pointing at its
-- phrase (HISTORICO_FRASE_EVENTO).
CREATE TABLE dbEVENTCTID (
    ID_EVENTO varchar(10) PRIMARY KEY COLLATE NOCASE,
    DESCRICAO varchar(100) COLLATE NOCASE
);
CREATE TABLE HISTORICO_FRASE_EVENTO (
    CD_FRASE_EVENTO INTEGER PRIMARY KEY AUTOINCREMENT,
    NM_FRASE_EVENTO varchar(200) COLLATE NOCASE
);
CREATE TABLE HISTORICO (
    CD_HISTORICO INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    CD_EVENTO varchar(10) COLLATE NOCASE,
    NU_AUXILIAR varchar(10) COLLATE NOCASE,
    CD_FRASE_EVENTO int,
    DT_RECEBIDO datetime,
    TX_OBSERVACAO_FECHAMENTO text COLLATE NOCASE
);
CREATE TABLE HISTORICO_ALARME (
    CD_HISTORICO INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    CD_EVENTO varchar(10) COLLATE NOCASE,
    NU_AUXILIAR varchar(10) COLLATE NOCASE,
    CD_FRASE_EVENTO int,
    DT_RECEBIDO datetime,
    TX_OBSERVACAO_FECHAMENTO text COLLATE NOCASE
);
CREATE TABLE HISTORICO_ARME (
    CD_HISTORICO INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    CD_EVENTO varchar(10) COLLATE NOCASE,
    NU_AUXILIAR varchar(10) COLLATE NOCASE,
    CD_FRASE_EVENTO int,
    DT_RECEBIDO datetime,
    TX_OBSERVACAO_FECHAMENTO text COLLATE NOCASE
);
CREATE TABLE HISTORICO_DESARME (
    CD_HISTORICO INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    CD_EVENTO varchar(10) COLLATE NOCASE,
    NU_AUXILIAR varchar(10) COLLATE NOCASE,
    CD_FRASE_EVENTO int,
    DT_RECEBIDO datetime,
    TX_OBSERVACAO_FECHAMENTO text COLLATE NOCASE
);
CREATE TABLE HISTORICO_RONDA (
    CD_HISTORICO INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    CD_EVENTO varchar(10) COLLATE NOCASE,
    NU_AUXILIAR varchar(10) COLLATE NOCASE,
    CD_FRASE_EVENTO int,
    DT_RECEBIDO datetime,
    TX_OBSERVACAO_FECHAMENTO text COLLATE NOCASE
);
CREATE TABLE HISTORICO_SEM_CONTROLE (
    CD_HISTORICO INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    CD_EVENTO varchar(10) COLLATE NOCASE,
    NU_AUXILIAR varchar(10) COLLATE NOCASE,
    CD_FRASE_EVENTO int,
    DT_RECEBIDO datetime,
    TX_OBSERVACAO_FECHAMENTO text COLLATE NOCASE
);
CREATE TABLE HISTORICO_TESTE_AUTOMATICO (
    CD_HISTORICO INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_CLIENTE int,
    CD_EVENTO varchar(10) COLLATE NOCASE,
    NU_AUXILIAR varchar(10) COLLATE NOCASE,
    CD_FRASE_EVENTO int,
    DT_RECEBIDO datetime,
    TX_OBSERVACAO_FECHAMENTO text COLLATE NOCASE
);
