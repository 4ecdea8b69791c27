/*
 * Reads one page of installation follow-up records for a seller and a status from the OSs table,
 * joined to the technician's and the client's names, and turns each row into an
 * AcompanhamentoInstalacao. For each row it calls OSOrdemServico.ObterAtendimentos with the row's
 * Planílha value and keeps only the visits whose tipoAtendimento is an empty string. The
 * one-letter status read from the database goes through obterStatus, so the object carries a word
 * instead of the letter. Any failure is written to the error log and then thrown again as a new
 * Exception that carries only the original message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// There is no public constructor, so code outside this class gets instances only from
    /// listaAcompanhamentoInstalacao.
    /// </summary>
    public class AcompanhamentoInstalacao
    {
        public int numOrcamento { get; set; }
        public int ordem { get; set; }
        public string tecnico { get; set; }
        public DateTime dataAbertura { get; set; }
        public DateTime dataFechamento { get; set; }
        /// <summary>
        /// Holds the word produced by obterStatus, such as "Aberta" for 'A'. It holds the raw
        /// letter only when the letter is not one of the four mapped codes.
        /// </summary>
        public string status { get; set; }
        public int empresa { get; set; }
        /// <summary>
        /// Contains only the visits whose tipoAtendimento equals string.Empty. All other visits
        /// returned for the order's Planílha are dropped.
        /// </summary>
        public List<OSAtendimentos> atendimentos { get; set; }

        /// <summary>
        /// Leading spaces are removed from the stored client name. Trailing spaces are kept.
        /// </summary>
        public string nomeCliente { get; set; }
        public DateTime dataEntrega { get; set; }

        private AcompanhamentoInstalacao(int numOrcamento, int ordem, string tecnico, DateTime dataAbertura, DateTime dataFechamento, 
                DateTime dataEntrega, string status, int empresa, List<OSAtendimentos> atendimentos, string nomeCliente)
        {
            this.numOrcamento = numOrcamento;
            this.ordem = ordem;
            this.tecnico = tecnico;
            this.dataAbertura = dataAbertura;
            this.dataFechamento = dataFechamento;
            this.dataEntrega = dataEntrega;
            this.status = status;
            this.empresa = empresa;
            this.atendimentos = atendimentos;
            this.nomeCliente = nomeCliente;
        }

        /// <summary>
        /// paginacao is the number of rows to skip. The inner query numbers the matching rows from
        /// 1 by Ordem descending. The outer query keeps rows numbered paginacao + 1 or higher, and
        /// TOP 20 then takes up to twenty of them. For example, paginacao 20 keeps rows 21 onward.
        /// Rows whose Orçamento is null or zero never appear.
        /// </summary>
        public static System.Collections.Generic.List<AcompanhamentoInstalacao> listaAcompanhamentoInstalacao(int vendedor, int paginacao, char status)
        {
            try
            {
                System.Collections.Generic.List<AcompanhamentoInstalacao> lista = new System.Collections.Generic.List<AcompanhamentoInstalacao>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand(@"SELECT TOP 20 * 
                                                            FROM (
	                                                            	SELECT
		                                                                OSs.Orçamento,
		                                                                OSs.Ordem,
		                                                                t.Nome AS Técnico,
		                                                                OSs.DataAbertura,
		                                                                OSs.DataFechamento,
		                                                                OSs.HoraFechamento,
		                                                                OSs.Status,
		                                                                OSs.Empresa,
                                                                        OSs.Planílha,
		                                                                c.Nome AS Cliente,
                                                                        OSs.DataEntrega,
		                                                                ROW_NUMBER() OVER (ORDER BY Ordem DESC) AS r_n_n
	                                                                FROM OSs 
		                                                                INNER JOIN Clientes t ON OSs.Técnico = t.CodCliente
		                                                                INNER JOIN Clientes c ON OSs.Cliente = c.CodCliente
		                                                            WHERE OSs.Vendedor = @vendedor AND OSs.Status = @status    
			                                                                AND ISNULL(Orçamento, 0) <> 0 
                                                            ) AS xx
                                                                WHERE r_n_n >= (@paginacao + 1)", conn))
                    {

                        comm.Parameters.Add("@vendedor", System.Data.SqlDbType.Int).Value = vendedor;
                        // The status is compared directly with OSs.Status. Callers must therefore
                        // pass the raw letter such as 'A', not the word that obterStatus produces.
                        comm.Parameters.Add("@status", System.Data.SqlDbType.Char).Value = status;
                        comm.Parameters.Add("@paginacao", System.Data.SqlDbType.Char).Value = paginacao;
                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The visit lookup runs once per result row, while this reader is
                                // still open. A page of twenty rows therefore makes twenty
                                // ObterAtendimentos calls.
                                lista.Add(new AcompanhamentoInstalacao(
                                     Convert.ToInt32(Funcoes.DbNull(reader, "Orçamento"))
                                    , Convert.ToInt32(Funcoes.DbNull(reader, "Ordem"))
                                    , Convert.ToString(Funcoes.DbNull(reader, "Técnico"))
                                    , Convert.ToDateTime(Funcoes.DbNull(reader, "DataAbertura"))
                                    , Convert.ToDateTime(Funcoes.DbNull(reader, "DataFechamento"))
                                    , Convert.ToDateTime(Funcoes.DbNull(reader, "DataEntrega"))
                                    , obterStatus(Convert.ToChar(Funcoes.DbNull(reader, "Status")))
                                    , Convert.ToInt32(Funcoes.DbNull(reader, "Empresa"))
                                    , OSOrdemServico.ObterAtendimentos(Convert.ToInt64(Funcoes.DbNull(reader, "Planílha")))
                                                                .FindAll(atendimento => atendimento.tipoAtendimento.Equals(string.Empty))
                                    , Convert.ToString(Funcoes.DbNull(reader, "Cliente")).TrimStart()
                                    
                                    )
                                    );
                            }
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                // Only the message is logged and rethrown. The new exception does not carry the
                // original stack trace or an inner exception.
                LogHandler.WriteErrorLog("listarAcaoVendas", string.Format("{0}", ex.Message), "AcompanhamentoInstalacao");
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Maps the four known letters to words. Any other letter comes back as a one-character
        /// string; for example, 'X' gives "X".
        /// </summary>
        private static string obterStatus(char status)
        {
            switch (status)
            {
                case 'A':
                    return "Aberta";
                case 'B':
                    return "Fechada";
                case 'C':
                    return "Cancelada";
                case 'F':
                    return "Faturada";
                default:
                    return status.ToString();
            }
        }
    }
}
