/*
 * Reads and writes task records. gravaTarefa inserts one Tarefas row from a Tarefa filled in by
 * the caller, and geraLogTarefa supplies the HTML change log stored with it. retornaClientesFiltro
 * and retornaUsuarioTarefa return a page of matching clients and the list of listable users. Each
 * method opens its own connection from Funcoes.ConnString(false) and disposes it before returning,
 * and any failure is rethrown as a plain Exception holding only the original message and source.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Text.Json;

namespace WebApiServiceMobile.Models.V2
{
    public class Tarefa
    {
        /// <summary>
        /// Saved as given and shown HTML-encoded in the creation log.
        /// </summary>
        public string previsaoEncerramento;

        /// <summary>
        /// Time text that gravaTarefa prefixes with a fixed base date before saving.
        /// </summary>
        public string tempo;

        public string usuario;

        public string descricao;

        public string responsavel;

        public string prioridade;

        public string status;

        public string clienteNome;

        /// <summary>
        /// Client code saved with the task and printed beside clienteNome in the log; clienteNome
        /// is written only to the log.
        /// </summary>
        public int ClienteVinculado;

        /// <summary>
        /// Returns true after the insert; on any error it throws instead, so it never returns
        /// false.
        /// </summary>
        public static bool gravaTarefa(Tarefa tarefa)
        {
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString(false)))
                {

                    sqlConn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = sqlConn;
                        cmd.CommandText = @"INSERT INTO Tarefas (Descrição, Status, Responsável, DataGeração, Usuário, PrevisãoEncerramento, LogAlterações, Colaboradores, Predecessora, DescriçãoTXT, Prioridade, ClienteVinculado, Tempo) VALUES 
                                                 (@descricao, @status, @responsavel, @dataGeracao, @usuario, @previsaoEncerramento, @logAlteracoes, @colaboradores, @predecessora, @descricaoTxt, @prioridade, @clienteVinculado, @tempo)";

                        // The description is saved twice: HTML-encoded inside a div here, and as
                        // raw text in DescriçãoTXT.
                        cmd.Parameters.AddWithValue("@descricao", string.Format("<div>{0}</div>", WebUtility.HtmlEncode(tarefa.descricao)));
                        cmd.Parameters.AddWithValue("@status", tarefa.status);
                        cmd.Parameters.AddWithValue("@responsavel", tarefa.responsavel);
                        // Creation time comes from the server clock, not from the caller.
                        cmd.Parameters.AddWithValue("@dataGeracao", DateTime.Now);
                        cmd.Parameters.AddWithValue("@usuario", tarefa.usuario);
                        cmd.Parameters.AddWithValue("@previsaoEncerramento", tarefa.previsaoEncerramento);
                        cmd.Parameters.AddWithValue("@logAlteracoes", geraLogTarefa(tarefa));
                        cmd.Parameters.AddWithValue("@colaboradores", "");
                        cmd.Parameters.AddWithValue("@predecessora", 0);
                        cmd.Parameters.AddWithValue("@descricaoTxt", tarefa.descricao);
                        cmd.Parameters.AddWithValue("@prioridade", tarefa.prioridade);
                        cmd.Parameters.AddWithValue("@clienteVinculado", tarefa.ClienteVinculado);
                        // With tempo "01:30" this gives "1899/12/30 01:30" under a culture whose
                        // date separator is '/', so only the time part varies between tasks.
                        cmd.Parameters.AddWithValue("@tempo", string.Format("{0} {1}", new DateTime(1899, 12, 30).ToString("yyyy/MM/dd"), tarefa.tempo));

                        cmd.ExecuteNonQuery();
                    }

                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Each caller-supplied text is HTML-encoded before it is embedded; the status line is
        /// fixed text and the timestamp uses DateTime.Now in its default string form.
        /// </summary>
        private static string geraLogTarefa(Tarefa tarefa)
        {
            return $@"Usuário: <b>{WebUtility.HtmlEncode(tarefa.usuario)}</b> criou nova tarefa em {DateTime.Now}
<p>Previsão de encerramento: <b>{ WebUtility.HtmlEncode(tarefa.previsaoEncerramento) }</b></p>
<p>Responsável pela tarefa: <b>{ WebUtility.HtmlEncode(tarefa.responsavel) }</b></p>
<p>Status: <b>A Iniciar</b></p>
<p>Cliente Vinculado: <b>{tarefa.ClienteVinculado} - { WebUtility.HtmlEncode(tarefa.clienteNome) }</b></p><br>
<p><b>Tarefa a executar:</b><br><DIV>{ WebUtility.HtmlEncode(tarefa.descricao) }</DIV></p>";
        }

        /// <summary>
        /// Both fields are assigned one by one before the struct is added, which C# requires for a
        /// local struct declared without new.
        /// </summary>
        public struct ClienteTarefa
        {
            public int codCliente;
            public string nome;
        }

        /// <summary>
        /// paginacao is the number of rows to skip in name order, and each call returns at most 20
        /// rows: with paginacao 40, rows numbered 41 to 60 come back. Consumer clients, inactive
        /// clients and clients of other units are excluded.
        /// </summary>
        public static List<ClienteTarefa> retornaClientesFiltro(string filtroCliente, int paginacao, int codUnidade)
        {
            try
            {
                List<ClienteTarefa> lst_clientes = new List<ClienteTarefa>();

                using (SqlConnection myConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    myConn.Open();

                    // The name match ignores case and accents under Latin1_General_CI_AI. A
                    // numeric filter also splices a code comparison into the text, so "12" matches
                    // client 12 or any name containing 12. A null filter becomes empty and matches
                    // every non-null name.
                    using (SqlCommand cmd = new SqlCommand($@"SELECT TOP 20 * 
                            FROM (
                                SELECT 
                                    c.CodCliente,
                                    c.nome,
									ROW_NUMBER() OVER (ORDER BY c.Nome) AS r_n_n
                                FROM Clientes c
                                WHERE ISNULL(c.consumidor, 0) <> 1
                                    AND ISNULL(c.Inativo, 0) = 0
                                    AND c.Unidade = @unidade
	                                AND (c.Nome COLLATE Latin1_General_CI_AI LIKE '%' + @filtroCliente + '%' {(Funcoes.isNumeric(filtroCliente ?? string.Empty) ? "OR c.CodCliente = @codFiltro" : " ")})
                            ) AS xx
                            WHERE r_n_n >= (@paginacao + 1)", myConn))
                    {
                        cmd.Parameters.AddWithValue("@paginacao", paginacao);
                        cmd.Parameters.AddWithValue("@unidade", codUnidade);
                        cmd.Parameters.AddWithValue("@filtroCliente", filtroCliente ?? string.Empty);
                        // @codFiltro is always added, but the query only references it when the
                        // filter is numeric.
                        cmd.Parameters.AddWithValue("@codFiltro", filtroCliente ?? string.Empty);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                ClienteTarefa cliente;
                                cliente.codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));
                                cliente.nome = Convert.ToString(Funcoes.DbNull(dr, "nome"));
                                lst_clientes.Add(cliente);
                            }
                        }
                    }
                }

                return lst_clientes;
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Lists users not flagged NãoListarTarefas and not inactive, sorted by name. A NULL
        /// DataDesativação is compared as tomorrow, so it passes the date check, while a date
        /// already past excludes the user.
        /// </summary>
        public static List<string> retornaUsuarioTarefa()
        {
            try
            {
                List<string> lst_usuarios = new List<string>();

                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString(false)))
                {

                    sqlConn.Open();

                    using (SqlCommand cmd = new SqlCommand(@"SELECT Usuário FROM Senhas Where ISNULL(NãoListarTarefas, 0) = 0 AND (ISNULL(UsuárioInativo, 0) = 0 AND ISNULL(DataDesativação, GetDate() + 1) >= GetDate()) ORDER BY Usuário", sqlConn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                lst_usuarios.Add(Convert.ToString(Funcoes.DbNull(dr, "Usuário")));
                            }
                        }
                    }
                }

                return lst_usuarios;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
    }
}
