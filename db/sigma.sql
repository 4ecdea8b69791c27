-- Schema of the Sigma monitoring database (a second SQL Server database, reached with the connection string
-- that Funcoes.connStringSigma builds from the main database's "ConexãoSigma" row: its Servidor,
-- App_Data/sigma.db, is the "Data Source"). Stand-in: stubs/SqlClient, SQLite underneath.
-- start.sh makes .run/www/App_Data/sigma.db from this file when that file is missing.
-- Add tables here as the Sigma jobs need them (dbCENTRAL, dbAcesso, dbEvento, Log, HISTORICO_*, ...),
-- following the rules in the header of main.sql.

-- Makes the file even while no table is here yet.
PRAGMA user_version = 1;
