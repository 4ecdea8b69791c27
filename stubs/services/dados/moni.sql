-- Database of the Moni monitoring server stand-in (stubs/services/server.py runs the code's LerDados and
-- ExecutarComando SQL on it); the columns are those the code's commands name. Particao keeps its text ('01') and
-- compares as a number (collation NUMERICA, server.py), as the code compares it both ways.
CREATE TABLE Clientes (CODIGO INTEGER PRIMARY KEY, SEGUNDOCODIGO TEXT, Particao TEXT COLLATE NUMERICA, Empresa INTEGER, Nome TEXT,
  ModoTeste INTEGER DEFAULT 0, PeriodoMT INTEGER, ContatoMT TEXT, CodigoOSMT TEXT, DddMT INTEGER, CelularMT INTEGER,
  EmailMT TEXT, UsuarioMobileMT TEXT, ObservacaoMT TEXT, ModoTesteEm TEXT);
CREATE TABLE Equipamentos (Codigo INTEGER PRIMARY KEY, Descricao TEXT);
CREATE TABLE ClientesSetores (CLIENTE INTEGER, SETOR INTEGER, DESCRICAO TEXT, EQUIPAMENTO INTEGER);
CREATE TABLE ClientesUsuarios (CLIENTE INTEGER, NUMERO INTEGER, NOME TEXT, PALAVRACHAVE TEXT, DDDCELULAR TEXT, CELULAR TEXT, OBSERVACAO TEXT);
-- Events that ConsultarEventos(ModoTeste) answers: Evento holds the event as JSON.
CREATE TABLE Eventos (Cliente INTEGER, DataHora TEXT, ModoTeste INTEGER, Evento TEXT);

INSERT INTO Clientes (CODIGO, SEGUNDOCODIGO, Particao, Empresa, Nome) VALUES (1, '0001', '01', 1, 'CLIENTE EXEMPLO');
INSERT INTO Equipamentos VALUES (1, 'Sensor infravermelho'), (2, 'Sensor magnético');
INSERT INTO ClientesSetores VALUES (1, 1, 'SALA', 1);
INSERT INTO ClientesUsuarios VALUES (1, 1, 'MARIA DA SILVA', 'AZUL', '11', '999990000', '');
INSERT INTO Eventos VALUES (1, '2025-06-01 10:00:00', 1, '{"codigoOcorrencia":"E130","ocorrencia":"Disparo de alarme","dataHora":"01/06/2025 10:00:00","dataHoraConclusao":"01/06/2025 10:05:00","conclusao":"Teste","tipoDisparo":"Teste","plantonista":"OPERADOR","duranteViagem":false,"complemento":"","imovel":"","setor":{"codigo":1,"descricao":"SALA"},"usuario":{"codigo":1,"nome":"MARIA DA SILVA"},"cliente":{"codigo":1,"codigoCentral":"0001","cliente":"0001","nome":"CLIENTE EXEMPLO","empresa":{"codigo":1,"nome":"EMPRESA"}}}');
