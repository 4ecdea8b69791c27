/*
 * Reads prospect records from SQL Server and writes them back: paged listing, lookup by id, save
 * with a duplicate check, inactivation, deletion gated by a management approval, map points near a
 * seller, and lookup lists for the entry form. New prospects go through GravarNovoProspect. It
 * first routes the prospect to a seller (ValidDistribuicao, which builds queries with
 * retornaBaseSqlDistribuicaoVendedor and reads them with preencheVendedorRepasse). It then saves
 * the prospect (GravarProspect, which calls validaEnderecoProspect inside its transaction) and
 * stamps the seller's last assignment (AtualizaVendedorRepasse), which pushes that seller to the
 * back of the routing order. Every method opens its own connection from Funcoes.ConnString. Shared
 * state lives only in the Prospect object passed between these calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using MyApp;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Util;
using StatusProspectEnum = WebApiServiceMobile.Enums.FiltroProspect.StatusProspectEnum;
using RepasseProspectEnum = WebApiServiceMobile.Enums.FiltroProspect.RepasseProspectEnum;
using EfetivadoProspectEnum = WebApiServiceMobile.Enums.FiltroProspect.EfetivadoProspectEnum;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Serves both as the data shape returned to the mobile API and as the home of the static and
    /// instance data-access methods below. Most fields map one to one to columns of Prospects. A
    /// few are derived when reading and are never written back: enderecoCompleto, the totals, the
    /// description texts and the receivable sums.
    /// </summary>
    public class Prospect
    {
        public int codProspect;
        public int codDEInteresse;
        public int codDEAtividade;
        public int codDEMotivoInativacao;
        public int codVendedor;
        public int codDEOrigem;
        /// <summary>
        /// Holds the raw Prospects.CodCliente value, the client this prospect was turned into; 0
        /// means it has not become a client. GravarProspect writes it only on insert.
        /// </summary>
        public int codClienteGerado;
        /// <summary>
        /// Equals codClienteGerado when that is nonzero. Otherwise the readers put the unit's
        /// consumer client here (Clientes row with nonzero Consumidor for the unit), so callers
        /// always have some client code.
        /// </summary>
        public int codCliente;
        public int codUnidade;
        /// <summary>
        /// Sum of budgets (Orçamentos) linked to the prospect itself plus budgets of its generated
        /// client; computed only when reading.
        /// </summary>
        public int totalOrcamentos;
        /// <summary>
        /// Count of ProspectsAçãoVendas rows for the prospect; computed only when reading.
        /// </summary>
        public int totalAcaoVendas;

        public string nome;
        public string endereco;
        public string numeroEndereco;
        public string bairro;
        public string cidade;
        public string estado;
        public string cep;
        public string complemento;
        public string codIBGE;
        public string emailUrl;
        public string fone;
        public string fax;
        public string descreveInteresse;
        public string descreveAtividade;
        public string descreveOrigem;
        public string nomeVendedor;
        /// <summary>
        /// Written to the Status column only on insert; the update statement leaves it untouched.
        /// </summary>
        public string status;
        public string fichaCadastral;
        /// <summary>
        /// Audit user: goes to Usuário on insert, to the routing event row in
        /// AtualizaVendedorRepasse and to inativoPor when inactivating.
        /// </summary>
        public string usuario;
        /// <summary>
        /// Built when reading as "street, number - district - city / state", skipping the empty
        /// parts.
        /// </summary>
        public string enderecoCompleto;

        public decimal geoLatitude;
        public decimal geoLongitude;
        public decimal probabilidade;
        /// <summary>
        /// These three seller position values are not stored in Prospects. GravarProspect only
        /// passes them as text to Geolocalizacao.registraGeocoder after the save.
        /// </summary>
        public decimal latitudeVendedor;
        public decimal longitudeVendedor;
        public decimal precisaoVendedor;
        /// <summary>
        /// Open receivables of the generated client: overdue balances past a per-unit grace period
        /// plus pending cheques. Filled only by ListarProspects and 0 when there is no generated
        /// client.
        /// </summary>
        public decimal valorDuplicatas;
        /// <summary>
        /// Positive receivable balances of the generated client whose operation starts with "OS" or
        /// "ORC"; filled only by ListarProspects.
        /// </summary>
        public decimal valorDuplicatasOrcamento;

        public bool ativo;
        /// <summary>
        /// Mirrors the Repassado column.
        /// </summary>
        public bool repassado;
        /// <summary>
        /// True when the prospect is repassed and its current seller has no sales action on it yet.
        /// This is the CASE expression repeated in the listing queries.
        /// </summary>
        public bool repassadoSemAcoes;

        public DateTime dataCadastro;

        public string cpf;

        public string inativadoMotivoDescreve;

        /// <summary>
        /// Client code of whoever referred this prospect; 0 when none, as the listing query applies
        /// ISNULL to it.
        /// </summary>
        public int indicante;

        public string nomeIndicante;
        /// <summary>
        /// Starts the six address fields as empty strings. A fresh object then passes the Trim and
        /// Length calls in GravarProspect and the cep != "" test in ValidDistribuicao without a
        /// null reference. Other strings, such as nome and fichaCadastral, still start null and
        /// must be set before saving.
        /// </summary>
        public Prospect()
        {
            endereco = string.Empty;
            numeroEndereco = string.Empty;
            bairro = string.Empty;
            cidade = string.Empty;
            estado = string.Empty;
            cep = string.Empty;
        }

        /// <summary>
        /// Método para listar os Prospects contidos na base de dados
        /// </summary>
        /// <returns>Lista genérica Prospects</returns>
        public static List<Prospect> ListarProspects(int paginacao, int codUnidade, int codVendedor, StatusProspectEnum status, RepasseProspectEnum repassados, EfetivadoProspectEnum efetivados, char ordenacao, string filtro = "")
        {
            try
            {
                // Looked up once per call, not per row. It is the fallback codCliente for rows
                // without a generated client, and it uses the unit from the argument, not each
                // row's own unit.
                int codRedeVarejo = Convert.ToInt32(Funcoes.Pesquisa("CodCliente", "Clientes", "Isnull(Consumidor,0)<>0 And Unidade=" + codUnidade, false));

                List<Prospect> lstProspect = new List<Prospect>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    // SQL flag reused both as a selected column and as the default sort key. MIN
                    // over the seller's actions is NULL when no action row matches, so a repassed
                    // prospect with no action by its current seller yields 1 and any other
                    // prospect yields 0.
                    var repassadoFindSqlCaseWhen =
                    @"
                        CASE 
		                WHEN ISNULL(Repassado, 0) <> 0 
			                AND (
				                SELECT MIN(Data + Hora + 2) 
				                FROM ProspectsAçãoVendas 
				                WHERE ProspectsAçãoVendas.CodProspect = p.CodProspect 
					                AND ProspectsAçãoVendas.Vendedor = p.Vendedor 
			                ) IS NULL 
		                THEN 1 
		                ELSE 0 
		                END";

                    // The CTEs count budgets per client, budgets per prospect and actions per
                    // prospect. The inner select numbers the filtered rows with ROW_NUMBER in the
                    // chosen order ({1} is the WHERE from GerarWhereListagemProspect). The outer
                    // select keeps at most 20 rows from position paginacao + 1 on, so paginacao is
                    // the number of rows to skip. For example, paginacao 0 gives rows 1 to 20 and
                    // paginacao 20 gives rows 21 to 40. Probabilidade is that of the action with
                    // the highest CodAção.
                    var sql = string.Format(@"WITH orcGeradoCliente AS (SELECT COUNT(Cliente) AS qntOrcamentoCliente, Cliente FROM Orçamentos GROUP BY Cliente),
		                             orcGeradoProspect AS (SELECT COUNT(Prospect) AS qntOrcamentoProspect, Prospect FROM Orçamentos GROUP BY Prospect),
		                             acaoVenda AS (SELECT COUNT(CodAção) AS qntAcaoVenda, CodProspect AS codigoProspect FROM ProspectsAçãoVendas GROUP BY CodProspect)
	                            SELECT
		                            TOP 20 *
	                            FROM (
		                            SELECT 
										p.Unidade,
										P.CodProspect,
										p.Interesse,
										p.Atividade,
										p.Vendedor,
										p.Origem,
										p.CodCliente,
										p.Latitude,
										p.Longitude,
										p.Nome,
										p.Endereço,
										p.NumCasa,
										p.Bairro,
										p.Cidade,
										p.Estado,
										p.Email,
										p.CEP,
										p.Fone1,
										p.Fax,
										p.Status,
										p.Ficha,
										p.DataCadastro,
										p.Repassado,
										p.Inativo,
										p.CPF,
                                        ISNULL(p.Indicante, 0) AS Indicante,
			                            interesse.descreve AS InteresseDescreve,
			                            atividade.descreve AS AtividadeDescreve,
			                            origem.descreve AS OrigemDescreve,
                                        p.Complemento,
			                            vend.Nome AS nomeVendedor,
			                            {0} AS RepassadorSemAcao,
										(SELECT TOP 1 Probabilidade FROM ProspectsAçãoVendas WHERE CodProspect = p.CodProspect ORDER BY CodAção DESC) AS Probabilidade,
			                            ROW_NUMBER() OVER (ORDER BY @ORDER) AS r_n_n
		                            FROM Prospects AS p
		                            LEFT JOIN Clientes as cli ON(cli.CodCliente = p.CodCliente)
		                            LEFT JOIN Clientes as vend ON(vend.CodCliente = p.Vendedor)
		                            LEFT JOIN DadosEntidades interesse ON interesse.CodInterno = p.Interesse
		                            LEFT JOIN DadosEntidades atividade ON atividade.CodInterno = p.Atividade
		                            LEFT JOIN DadosEntidades origem ON origem.CodInterno = p.Origem
                                    {1}
	                            ) AS xx
	                            LEFT JOIN acaoVenda ON acaoVenda.codigoProspect = xx.CodProspect
	                            LEFT JOIN orcGeradoProspect ON orcGeradoProspect.Prospect = xx.CodProspect
	                            LEFT JOIN orcGeradoCliente ON orcGeradoCliente.Cliente = ISNULL(xx.CodCliente, 0)
	                            WHERE r_n_n >= (@paginacao + 1)
                                ORDER BY
                                    @ORDENACAOPAGINACAO",repassadoFindSqlCaseWhen ,GerarWhereListagemProspect(codVendedor, codUnidade, status, repassados, efetivados, filtro));

                    // The sort expression cannot be an SQL parameter, so it is pasted into the
                    // text in place of @ORDER and @ORDENACAOPAGINACAO before the command is built.
                    // Only the fixed texts below can land there.
                    string order = string.Empty;

                    // Case-insensitive: 'd' or 'D' sorts newest first, 'n' or 'N' sorts by name
                    // without leading spaces. Any other character gives the default:
                    // repassed-without-action first, then repassed, then newest.
                    switch (char.ToUpper(ordenacao))
                    {
                        case 'D':
                            order = "p.DataCadastro DESC";
                            break;
                        case 'N':
                            order = "LTRIM(p.Nome)";
                            break;
                        default:
                            order = $"{repassadoFindSqlCaseWhen} DESC, p.repassado DESC, p.DataCadastro DESC";
                            break;

                    }

                    // @ORDER is replaced first. This does not touch @ORDENACAOPAGINACAO, whose
                    // sixth character is N rather than R, so each placeholder gets its own text.
                    sql = sql.Replace("@ORDER", order);
                    // The outer query sees the inner select only as the derived table xx, so every
                    // "p." alias is rewritten. For example, "p.DataCadastro DESC" becomes
                    // "xx.DataCadastro DESC", and the default CASE expression's p.CodProspect and
                    // p.Vendedor become xx columns. This keeps each page in the same order as the
                    // row numbering.
                    sql = sql.Replace("@ORDENACAOPAGINACAO", order.Replace("p.", "xx."));

                    using (SqlCommand comm = new SqlCommand(sql, conn))
                    {
                        // All four parameters are always added even when the generated WHERE does
                        // not reference them; SQL Server ignores unused ones.
                        comm.Parameters.Add("@codUnidade", SqlDbType.Int).Value = codUnidade;
                        comm.Parameters.Add("@codVendedor", SqlDbType.Int).Value = codVendedor;
                        comm.Parameters.Add("@paginacao", SqlDbType.Int).Value = paginacao;
                        // Wrapped in % for a contains match on the trimmed text: " ana " becomes
                        // "%ana%". The same value serves both the numeric ListaChaves match and
                        // the name match.
                        comm.Parameters.Add("@filtro", SqlDbType.NVarChar).Value = $"%{filtro.Trim()}%";

                        using (SqlDataReader reader = comm.ExecuteReader())
                        {


                            while (reader.Read())
                            {
                                var prospect = new Prospect();

                                prospect.codUnidade = Convert.ToInt32(reader["Unidade"]);
                                prospect.codProspect = Convert.ToInt32(reader["CodProspect"]);
                                prospect.codDEInteresse = Convert.ToInt32(reader["Interesse"]);
                                prospect.codDEAtividade = Convert.ToInt32(reader["Atividade"]);
                                prospect.codVendedor = Convert.ToInt32(reader["Vendedor"]);
                                prospect.codDEOrigem = Convert.ToInt32(reader["Origem"]);
                                prospect.codClienteGerado = Convert.ToInt32(Funcoes.DbNull(reader, "CodCliente"));
                                prospect.codCliente = prospect.codClienteGerado;

                                // A prospect not yet turned into a client reports the unit's
                                // consumer client as codCliente, while codClienteGerado stays 0.
                                if (prospect.codClienteGerado.Equals(0))
                                {
                                    prospect.codCliente = codRedeVarejo;
                                }

                                prospect.geoLatitude = Convert.ToDecimal(Funcoes.DbNull(reader, "Latitude"));
                                prospect.geoLongitude = Convert.ToDecimal(Funcoes.DbNull(reader, "Longitude"));

                                prospect.nome = reader["Nome"].ToString();
                                prospect.endereco = reader["Endereço"].ToString();
                                prospect.numeroEndereco = reader["NumCasa"].ToString();
                                prospect.bairro = reader["Bairro"].ToString();
                                prospect.cidade = reader["Cidade"].ToString();
                                prospect.estado = reader["Estado"].ToString();
                                prospect.emailUrl = reader["Email"].ToString();

                                prospect.cep = reader["CEP"].ToString();
                                // The stored CEP keeps its hyphen; the API returns digits only,
                                // for example "13010-000" becomes "13010000". GravarProspect puts
                                // the hyphen back for 8-character values.
                                prospect.cep = prospect.cep.Replace("-", "");

                                // Strips hyphens, parentheses and spaces: "(11) 3456-7890" becomes
                                // "1134567890". Fax below gets the same treatment.
                                prospect.fone = reader["Fone1"].ToString();
                                prospect.fone = prospect.fone.Replace("-", "");
                                prospect.fone = prospect.fone.Replace("(", "");
                                prospect.fone = prospect.fone.Replace(")", "");
                                prospect.fone = prospect.fone.Replace(" ", "");

                                prospect.fax = reader["Fax"].ToString();
                                prospect.fax = prospect.fax.Replace("-", "");
                                prospect.fax = prospect.fax.Replace("(", "");
                                prospect.fax = prospect.fax.Replace(")", "");
                                prospect.fax = prospect.fax.Replace(" ", "");
                                // A NULL column arrives as DBNull.Value, whose ToString is empty,
                                // so status ends up as "" rather than null.
                                prospect.status = reader["Status"]?.ToString();
                                prospect.fichaCadastral = reader["Ficha"].ToString();
                                prospect.dataCadastro = Convert.ToDateTime(reader["DataCadastro"]);
                                prospect.repassado = Convert.ToBoolean(Funcoes.DbNull(reader, "Repassado"));
                                prospect.repassadoSemAcoes = Convert.ToBoolean(Funcoes.DbNull(reader, "RepassadorSemAcao"));
                                // The API exposes the positive flag; a NULL Inativo counts as
                                // active.
                                prospect.ativo = !Convert.ToBoolean(Funcoes.DbNull(reader, "Inativo"));
                                prospect.cpf = Convert.ToString(Funcoes.DbNull(reader, "CPF"));
                                prospect.indicante = Convert.ToInt32(reader["Indicante"]);

                                // One extra lookup per row that has a referrer. Without one,
                                // nomeIndicante stays null.
                                if (prospect.indicante > 0)
                                {
                                    var param = new[] { new SqlParameter("@CodCliente", prospect.indicante) }; 

                                    prospect.nomeIndicante = AppExtensions.DefaultString(Funcoes.Pesquisa("Nome", "Clientes", param, false), ""); 
                                }

                                prospect.descreveInteresse = Convert.ToString(Funcoes.DbNull(reader, "InteresseDescreve")).Trim().ToUpper();
                                prospect.descreveAtividade = Convert.ToString(Funcoes.DbNull(reader, "AtividadeDescreve")).Trim().ToUpper();
                                prospect.descreveOrigem = Convert.ToString(Funcoes.DbNull(reader, "OrigemDescreve")).Trim().ToUpper();
                                prospect.nomeVendedor = Convert.ToString(Funcoes.DbNull(reader, "nomeVendedor")).ToUpper();

                                // The probability goes through Convert.ToInt32 before landing in a
                                // decimal field, so fractions are rounded to the nearest whole
                                // number, with halves going to the even neighbour: 37.5 becomes 38
                                // and 36.5 becomes 36.
                                prospect.probabilidade = Convert.ToInt32(Funcoes.DbNull(reader, "Probabilidade"));

                                // Despite the local names, the first value is the count of budgets
                                // pointing at the prospect and the second is the count for the
                                // generated client. For example, 2 budgets on the prospect plus 3
                                // on its client give totalOrcamentos 5.
                                int totalOrcamentosCliente = Convert.ToInt32(Funcoes.DbNull(reader, "qntOrcamentoProspect"));
                                int totalOrdemServicoCliente = Convert.ToInt32(Funcoes.DbNull(reader, "qntOrcamentoCliente"));

                                int totalOrcamento = totalOrcamentosCliente + totalOrdemServicoCliente;
                                prospect.totalOrcamentos = totalOrcamento;

                                prospect.totalAcaoVendas = Convert.ToInt32(Funcoes.DbNull(reader, "qntAcaoVenda"));

                                // Parts are appended only when non-empty, and the state only
                                // together with a city. "Rua A", "10", "Centro", "Campinas", "SP"
                                // gives "Rua A, 10 - Centro - Campinas / SP". With an empty city,
                                // the state is left out even when set.
                                prospect.enderecoCompleto = prospect.endereco;

                                if (prospect.numeroEndereco != "")
                                {
                                    prospect.enderecoCompleto = prospect.enderecoCompleto + ", " + prospect.numeroEndereco;
                                }

                                if (prospect.bairro != "")
                                {
                                    prospect.enderecoCompleto = prospect.enderecoCompleto + " - " + prospect.bairro;
                                }

                                if (prospect.cidade != "")
                                {
                                    prospect.enderecoCompleto = prospect.enderecoCompleto + " - " + prospect.cidade;

                                    if (prospect.estado != "")
                                    {
                                        prospect.enderecoCompleto = prospect.enderecoCompleto + " / " + prospect.estado;
                                    }
                                }

                                prospect.complemento = reader["Complemento"].ToString();

                                // Receivable totals make sense only for prospects already turned
                                // into clients. Each such row costs up to four extra queries.
                                if (prospect.codClienteGerado != 0)
                                {
                                    // A nonzero Codigo in the unit's entity 173 row switches the
                                    // overdue calculation on. Its Descreve text is then read as a
                                    // whole number of grace days and must be numeric, or
                                    // Convert.ToInt32 throws and the whole listing fails.
                                    int prazoMedio = Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=173 AND Unidade=" + codUnidade, false));

                                    if (prazoMedio != 0)
                                    {
                                        int descreve = Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=173 AND Unidade=" + codUnidade, false));

                                        // A balance counts as overdue once its due date plus the
                                        // grace days lies in the past. With 5 grace days, an
                                        // invoice due 10 days ago is included and one due 3 days
                                        // ago is not. Cheques with status D or P are added on top.
                                        decimal valorDuplicatas = Convert.ToDecimal(Funcoes.dSUM("Saldo", "ContasReceber", string.Format("DATEADD(day, {0}, Vencimento) < GETDATE() And Cliente={1}", descreve, prospect.codClienteGerado)));

                                        valorDuplicatas += Convert.ToDecimal(Funcoes.dSUM("ValorCheque", "ChequesRecebidos", string.Format("Cliente={0} AND Status IN ('D','P')", prospect.codClienteGerado)));

                                        prospect.valorDuplicatas = valorDuplicatas;
                                    }
                                    else
                                    {
                                        prospect.valorDuplicatas = 0;
                                    }

                                    // Independent of the grace-period switch: sums every positive
                                    // balance of the client whose operation code starts with "OS"
                                    // or "ORC".
                                    prospect.valorDuplicatasOrcamento = Convert.ToDecimal(Funcoes.dSUM("Saldo", "ContasReceber", string.Format("Saldo > 0 AND Cliente ={0} AND (LEFT(Operação, 2) = 'OS' OR LEFT(Operação, 3) = 'ORC')", prospect.codClienteGerado)));
                                }
                                else
                                {
                                    prospect.valorDuplicatas = 0;
                                    prospect.valorDuplicatasOrcamento = 0;
                                }

                                lstProspect.Add(prospect);
                            }
                        }
                    }
                }

                return lstProspect;
            }
            catch (Exception e)
            {
                // Callers receive a plain Exception whose message is the original message, " - ",
                // and its Source; the original exception type is not kept.
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Moves the seller to the back of the routing rotation and logs the assignment. It stamps
        /// UltimoRepasse with the current time, which retornaBaseSqlDistribuicaoVendedor sorts on,
        /// and inserts a row into the routing events table. Both statements share one transaction,
        /// so the stamp and the event are kept or lost together.
        /// </summary>
        internal static void AtualizaVendedorRepasse(Prospect prospect)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    // If either statement throws, Commit is never reached; disposing the
                    // connection then discards the uncommitted work.
                    SqlTransaction transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                    // Updates every routing row of the seller, whatever its Tipo. With codVendedor
                    // 0, only rows whose Vendedor is 0 would change.
                    using (SqlCommand comm = new SqlCommand("UPDATE ProspectsVendedoresRoteamento SET UltimoRepasse = @ultimoRepasse WHERE Vendedor = @codVendedor", conn, transaction))
                    {
                        comm.Parameters.AddWithValue("@ultimoRepasse", DateTime.Now);
                        comm.Parameters.AddWithValue("@codVendedor", prospect.codVendedor);

                        comm.ExecuteNonQuery();

                        // The same command object is reused for the insert, so its parameter
                        // collection must be emptied first.
                        comm.CommandText = @"INSERT INTO ProspectsVendedoresRoteamentoEventos 
	                                        (Vendedor, DataHora, Evento, Usuário, CodProspect) 
                                            VALUES
                                            (@codVendedor, @dataHora, @evento, @usuario, @codProspect)";

                        // Without clearing, @codVendedor would be added a second time and the
                        // command would fail on the duplicate name.
                        comm.Parameters.Clear();

                        comm.Parameters.AddWithValue("@codVendedor", prospect.codVendedor);
                        comm.Parameters.AddWithValue("@dataHora", DateTime.Now);
                        comm.Parameters.AddWithValue("@evento", string.Format("Prospect {0} atribuído ao vendedor", prospect.nome));
                        comm.Parameters.AddWithValue("@usuario", prospect.usuario);
                        comm.Parameters.AddWithValue("@codProspect", prospect.codProspect);

                        comm.ExecuteNonQuery();
                    }

                    transaction.Commit();

                    transaction.Dispose();
                }
            }
            catch (Exception e)
            {
                // Logs method and class name with the message, then rethrows a new Exception
                // carrying only the message.
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Assigns a seller to a prospect that has none by trying routing rules in a fixed order:
        /// phone prefix (Tipo 1), CEP prefix (Tipo 2), interest (Tipo 3), city and state (Tipo 4),
        /// then any routed seller of the unit (Tipo 0). Each step runs only while codVendedor is
        /// still 0, so the first rule that finds a seller wins. A prospect that arrives with a
        /// seller is left alone. preencheVendedorRepasse changes the same object it is given, so
        /// the caller's instance carries the result.
        /// </summary>
        internal static void ValidDistribuicao(Prospect prospect)
        {
            if (prospect.codVendedor == 0 && !string.IsNullOrEmpty(prospect.fone))
            {
                // The cleaned phone is written back to the prospect, so the saved Fone1 is the
                // cleaned value too.
                var fone = prospect.fone = Funcoes.limpaLetras(prospect.fone);

                // The first two characters are read as a number and matched against the phone
                // ranges. "11987654321" gives 11, which matches a row with ValorTipo 11 and
                // ValorTipoFinal 19. The phone must have at least two characters and start with
                // two digits, or Substring or Convert throws.
                var sqlVendedor = retornaBaseSqlDistribuicaoVendedor(prospect.codUnidade, 1).Replace("@filtroWhere",
                                                                          "AND @prefixoFone >= ValorTipo AND @prefixoFone <= ValorTipoFinal ");

                prospect = preencheVendedorRepasse(prospect, sqlVendedor,
                                                   new SqlParameter("@prefixoFone", SqlDbType.Int) { Value = Convert.ToInt32(fone.Substring(0, 2)) });
            }

            // The first five CEP characters are read as a number and compared with the routing
            // range cast to numeric. "13010000" and "13010-000" both give 13010. A CEP shorter
            // than five characters, or with a non-digit among its first five, throws.
            if (prospect.codVendedor == 0 && prospect.cep != "")
            {
                var sql = retornaBaseSqlDistribuicaoVendedor(prospect.codUnidade, 2)
                                                                     .Replace("@filtroWhere",
                                                                     "AND @prefixoCep >= CAST(ValorTipo AS Numeric) AND @prefixoCep <= CAST(ValorTipoFinal AS Numeric) ");

                prospect = preencheVendedorRepasse(prospect, sql,
                                                   new SqlParameter("@prefixoCep", SqlDbType.Int) { Value = Convert.ToInt32(prospect.cep.Substring(0, 5)) });
            }

            // The interest code is an int, so it is pasted into the text directly instead of being
            // passed as a parameter.
            if (prospect.codVendedor == 0 && prospect.codDEInteresse != 0)
            {
                var sql = retornaBaseSqlDistribuicaoVendedor(prospect.codUnidade, 3).Replace("@filtroWhere",
                                                                                             $"AND ValorTipo = {prospect.codDEInteresse}");

                prospect = preencheVendedorRepasse(prospect, sql);
            }

            // Both city and state must have visible text; the match against the routing row is an
            // equality match on each.
            if (prospect.codVendedor == 0 && !string.IsNullOrWhiteSpace(prospect.cidade) && !string.IsNullOrWhiteSpace(prospect.estado))
            {
                var sql = retornaBaseSqlDistribuicaoVendedor(prospect.codUnidade, 4).Replace("@filtroWhere",
                                                                                             "AND ProspectsVendedoresRoteamento.Cidade = @cidade AND ProspectsVendedoresRoteamento.Estado = @estado");


                prospect = preencheVendedorRepasse(prospect, sql,
                                                   new SqlParameter("@cidade", SqlDbType.NVarChar) { Value = prospect.cidade },
                                                   new SqlParameter("@estado", SqlDbType.NVarChar) { Value = prospect.estado });
            }

            // Last resort with no extra filter: the least recently assigned active seller with a
            // Tipo 0 routing row in the unit. If even this returns no row, codVendedor stays 0.
            if (prospect.codVendedor == 0)
            {
                var sql = retornaBaseSqlDistribuicaoVendedor(prospect.codUnidade, 0).Replace("@filtroWhere", string.Empty);

                prospect = preencheVendedorRepasse(prospect, sql);
            }
        }

        private static string GerarWhereListagemProspect(int codVendedor, int codUnidade, StatusProspectEnum status, RepasseProspectEnum repassados, EfetivadoProspectEnum efetivados, string filtro)
        {
            var btns = new List<string>();

            if (codUnidade != 0)
            {
                btns.Add("p.Unidade = @codUnidade");
            }

            if(codVendedor != 0)
            {
                btns.Add("p.Vendedor = @codVendedor");
            }

            // The search text chooses the column. If it parses as an int, for example "123" or "
            // 123 " (int.Parse accepts surrounding spaces), it is matched against the linked
            // client's ListaChaves. Any other text, or a number too large for int such as
            // "99999999999", falls into the catch. It is then matched against the prospect name or
            // the client's trade name, ignoring case and accents.
            if (!string.IsNullOrEmpty(filtro.Trim()))
            {
                try
                {
                    int codigo = int.Parse(filtro);
                    btns.Add("cli.ListaChaves LIKE @filtro");
                }
                catch
                {
                    btns.Add("(p.Nome LIKE @filtro COLLATE Latin1_General_CI_AI OR cli.Fantasia LIKE @filtro COLLATE Latin1_General_CI_AI)");
                }                
            }

            // Each of the three filters works the same way: AMBOS adds nothing, the named value
            // tests for a nonzero column, and the other value tests for zero. NULL counts as zero
            // through ISNULL.
            if(!status.Equals(StatusProspectEnum.AMBOS))
            {
                btns.Add($"ISNULL(p.Inativo, 0) {(status.Equals(StatusProspectEnum.INATIVO) ? "<>" : "=")} 0");
            }   

            if (!efetivados.Equals(EfetivadoProspectEnum.AMBOS))
            {
                // Effected means the prospect has a generated client (CodCliente nonzero).
                btns.Add($"ISNULL(p.codCliente, 0) {(efetivados.Equals(EfetivadoProspectEnum.EFETIVADO) ? "<>" : "=")} 0");
            }

            if (!repassados.Equals(RepasseProspectEnum.AMBOS))
            {
                btns.Add($"ISNULL(p.Repassado, 0) {(repassados.Equals(RepasseProspectEnum.REPASSADO) ? "<>" : "=")} 0");
            }

            if (!btns.Any())
            {
                return string.Empty;
            }

            return $" WHERE {string.Join(" AND ", btns)}";
        }

        /// <summary>
        /// Saves a prospect in one transaction: duplicate check for new entries, insert or update
        /// of Prospects, and, for a new prospect, its first contact row. codProspect 0 means
        /// insert; any other value updates that row. Registering the seller's position and updating
        /// budgets happen after the commit, so a failure there leaves the prospect saved but still
        /// raises to the caller. Returns the same object, with codProspect filled after an insert.
        /// </summary>
        public static Prospect GravarProspect(Prospect prospect, string origemSistema = "", bool duplica = false, dynamic itensAtualizar = null)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    try
                    {
                        object codInserido;
                        using (SqlCommand comm = new SqlCommand("", conn, trans))
                        {
                            // The connection was already given in the constructor; this assignment
                            // changes nothing.
                            comm.Connection = conn;

                            // Runs on this same command and transaction. It throws one of two
                            // duplicate exceptions to abort before the insert, and it clears its
                            // parameters so the ones added below start from an empty collection.
                            validaEnderecoProspect(prospect, duplica, comm);

                            if (prospect.codProspect == 0)
                            {
                                // The trailing SELECT SCOPE_IDENTITY() makes ExecuteScalar return
                                // the new CodProspect. OrigemMobile is fixed at 1 for every row
                                // created here.
                                comm.CommandText = @"INSERT INTO Prospects(
                                                    Nome, Endereço, NumCasa, Bairro, Cidade, Estado, CEP, Complemento, Latitude, Longitude, Fone1, Fax, Interesse, Atividade, 
                                                    Vendedor, Origem, DataCadastro, Status, CodCliente, Ficha, Unidade, Email, Usuário, OrigemMobile, CPF, Indicante, OrigemSistema
                                                ) VALUES (
                                                    @Nome, @Endereco, @NumeroEndereco, @Bairro, @Cidade, @Estado, @CEP, @Complemento, @GeoLatitude, @GeoLongitude, @Fone, @Fax, @CodDEInteresse, @CodDEAtividade, 
                                                    @CodVendedor, @CodDEOrigem, @DataCadastro, @Status, @CodClienteGerado, @FichaCadastral, @CodUnidade, @Email, @Usuario, 1, @Cpf, @Indicante, @OrigemSistema
                                                ); SELECT SCOPE_IDENTITY()";
                            }
                            else
                            {
                                // DataCadastro, Status, CodCliente, Unidade, Usuário and
                                // OrigemSistema are not in the SET list, so an edit keeps their
                                // stored values. The update produces no result set, and
                                // codInserido is not used for it.
                                comm.CommandText = @"UPDATE Prospects SET 
                                                    Nome=@Nome, Endereço=@Endereco, NumCasa=@NumeroEndereco, Bairro=@Bairro, Cidade=@Cidade, Estado=@Estado, CEP=@CEP, Complemento=@Complemento,
                                                    Latitude=@GeoLatitude, Longitude=@GeoLongitude, Fone1=@Fone, Fax=@Fax, Interesse=@CodDEInteresse, Atividade=@CodDEAtividade, 
                                                    Vendedor=@CodVendedor, Origem=@CodDEOrigem, Ficha=@FichaCadastral, Email=@Email, CPF=@Cpf, Indicante=@Indicante
                                                WHERE CodProspect=@CodProspect";

                                comm.Parameters.AddWithValue("@CodProspect", prospect.codProspect);
                            }

                            // The e-mail is lowercased on the object itself, and null becomes "",
                            // so the contact row below gets the same value.
                            prospect.emailUrl = (prospect.emailUrl ?? string.Empty).ToLower();

                            // Only an 8-character CEP gets its hyphen back: "13010000" becomes
                            // "13010-000". Any other length is saved as given apart from trimming.
                            // cep must not be null here.
                            if (prospect.cep.Length == 8)
                            {
                                prospect.cep = prospect.cep.Substring(0, 5) + "-" + prospect.cep.Substring(5, 3);
                            }

                            comm.Parameters.Add("@Nome", SqlDbType.NVarChar).Value = prospect.nome.Trim();
                            comm.Parameters.Add("@Endereco", SqlDbType.NVarChar).Value = prospect.endereco.Trim();
                            comm.Parameters.Add("@NumeroEndereco", SqlDbType.NVarChar).Value = prospect.numeroEndereco.Trim();
                            comm.Parameters.Add("@Bairro", SqlDbType.NVarChar).Value = prospect.bairro.Trim();
                            comm.Parameters.Add("@Cidade", SqlDbType.NVarChar).Value = prospect.cidade.Trim();
                            comm.Parameters.Add("@Estado", SqlDbType.NVarChar).Value = prospect.estado.Trim();
                            // Complement, phone, fax and CPF may be null and are saved as empty strings. Name,
                            // street and the other address fields must be non-null because they
                            // are trimmed.
                            comm.Parameters.Add("@Complemento", SqlDbType.NVarChar).Value = prospect.complemento?.Trim() ?? "";
                            comm.Parameters.Add("@CEP", SqlDbType.NVarChar).Value = prospect.cep.Trim();
                            // The decimal coordinates are sent as Float parameters.
                            comm.Parameters.Add("@GeoLatitude", SqlDbType.Float).Value = prospect.geoLatitude;
                            comm.Parameters.Add("@GeoLongitude", SqlDbType.Float).Value = prospect.geoLongitude;
                            comm.Parameters.Add("@Fone", SqlDbType.NVarChar).Value = prospect.fone ?? "";
                            comm.Parameters.Add("@Fax", SqlDbType.NVarChar).Value = prospect.fax ?? "";
                            comm.Parameters.Add("@Email", SqlDbType.NVarChar).Value = prospect.emailUrl;
                            comm.Parameters.Add("@CodDEInteresse", SqlDbType.Int).Value = prospect.codDEInteresse;
                            comm.Parameters.Add("@CodDEAtividade", SqlDbType.Int).Value = prospect.codDEAtividade;
                            comm.Parameters.Add("@CodVendedor", SqlDbType.Int).Value = prospect.codVendedor;
                            comm.Parameters.Add("@CodDEOrigem", SqlDbType.Int).Value = prospect.codDEOrigem;
                            comm.Parameters.Add("@Cpf", SqlDbType.NVarChar).Value = prospect.cpf ?? "";
                            comm.Parameters.Add("@Indicante", SqlDbType.Int).Value = prospect.indicante;

                            // These values are set only at creation: registration date, unit,
                            // status, generated client, creating user and source system.
                            if (prospect.codProspect == 0)
                            {
                                comm.Parameters.Add("@DataCadastro", SqlDbType.DateTime).Value = System.DateTime.Now;
                                comm.Parameters.Add("@CodUnidade", SqlDbType.Int).Value = prospect.codUnidade;
                                comm.Parameters.Add("@Status", SqlDbType.NVarChar).Value = prospect.status;
                                comm.Parameters.Add("@CodClienteGerado", SqlDbType.Int).Value = prospect.codClienteGerado;
                                comm.Parameters.Add("@Usuario", SqlDbType.NVarChar).Value = prospect.usuario;
                                comm.Parameters.Add("@OrigemSistema", SqlDbType.NVarChar).Value = origemSistema;
                            }

                            // fichaCadastral must be non-null because it is trimmed; it is sent as
                            // NText.
                            comm.Parameters.Add("@FichaCadastral", SqlDbType.NText).Value = prospect.fichaCadastral.Trim();

                            codInserido = comm.ExecuteScalar();
                        }

                        if (prospect.codProspect == 0)
                        {
                            // The new id is the one the insert made (SCOPE_IDENTITY in the same
                            // command). It must come before the contact insert, which needs it.
                            prospect.codProspect = Convert.ToInt32(codInserido);

                            using (SqlCommand comm2 = new SqlCommand("", conn, trans))
                            {

                                comm2.CommandText = @"INSERT INTO ProspectsContatos (CodProspect, Nome, Fone1, Fax, Origem, Email)
                                                VALUES (@CodProspect, @Nome, @Fone, @Fax, @CodDEOrigem, @Email)";

                                comm2.Connection = conn;

                                comm2.Parameters.Add("@CodProspect", SqlDbType.Int).Value = prospect.codProspect;
                                comm2.Parameters.Add("@Nome", SqlDbType.NVarChar).Value = prospect.nome.Trim();
                                comm2.Parameters.Add("@Fone", SqlDbType.NVarChar).Value = prospect.fone ?? "";
                                comm2.Parameters.Add("@Fax", SqlDbType.NVarChar).Value = prospect.fax ?? "";
                                comm2.Parameters.Add("@Email", SqlDbType.NVarChar).Value = prospect.emailUrl;
                                comm2.Parameters.Add("@CodDEOrigem", SqlDbType.Int).Value = prospect.codDEOrigem;

                                comm2.ExecuteNonQuery();
                            }
                        }

                        trans.Commit();
                    }
                    catch (Exception er)
                    {
                        // The rollback undoes the contact row and the prospect row together; the
                        // error then reaches the outer catch.
                        trans.Rollback();

                        throw er;
                    }
                }

                // Runs after the commit with the seller's position values turned into text.
                Geolocalizacao.registraGeocoder(prospect.codVendedor, prospect.latitudeVendedor.ToString(), prospect.longitudeVendedor.ToString(), 0, prospect.precisaoVendedor.ToString(), 'P', 0, "");

                // codProspect is nonzero after any successful save, so the budget update runs for
                // both inserts and edits. It receives itensAtualizar as given, which may be null.
                if (!prospect.codProspect.Equals(0))
                {
                    dynamic itensAtualizacao = itensAtualizar;

                    Orcamento.AtualizaDadosOrcamento(itensAtualizacao, prospect);
                }

                return prospect;
            }
            catch (Exception error)
            {
                // When the OrigemSistema column is missing (SQL Server error 207, invalid column
                // name, naming it), the column is added to the database and the whole save is
                // tried again from the start. The failed insert was rolled back by then. Other
                // errors, those naming OrigemSistema for another reason too, are rethrown as they
                // are (the duplicate-prospect exceptions keep their type for
                // AllManagerProspectController).
                if ((error as SqlException)?.Number == 207 && error.ToString().Contains("OrigemSistema"))
                {
                    AtualizaBancoScripts.AdicionaCampoOrigemSistema();

                    // On this retry codProspect is still 0, because it is assigned only after
                    // ExecuteScalar succeeds, so the row is inserted rather than updated. Changes
                    // already applied to the object stay: the lowercased e-mail and a CEP that
                    // already has its hyphen (now 9 characters, so it is not touched again).
                    return GravarProspect(prospect, origemSistema, duplica, itensAtualizar);
                }

                throw;
            }
        }

        /// <summary>
        /// Blocks duplicate new prospects before the insert. It runs only for a new prospect
        /// (codProspect 0) with street and number filled, and never when duplica is true. It uses
        /// the caller's command, so the check runs inside the save transaction.
        /// </summary>
        private static void validaEnderecoProspect(Prospect prospect, bool duplica, SqlCommand cmd)
        {
            if (prospect.codProspect == 0 && !duplica && !String.IsNullOrEmpty(prospect.endereco) && !String.IsNullOrEmpty(prospect.numeroEndereco))
            {
                var expire = Convert.ToInt64(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"Unidade={prospect.codUnidade} AND CodEntidade=81", false));

                // Finds existing prospects with the same name (ignoring case and accents) or the
                // same street, number and complement, counting only those active within the last
                // 90 days. Activity is the later of the last sales action and the last budget
                // issue, each falling back to DataCadastro. Last action 30 days ago and last
                // budget 100 days ago gives 30, which counts. No action and no budget, with
                // registration 120 days ago, gives 120, which does not.
                cmd.CommandText =
                    @"WITH 
	                                    dataAcaoVenda AS (SELECT CodProspect, MAX(Data) as Data FROM ProspectsAçãoVendas GROUP BY CodProspect),
	                                    ultimaEmissaoOrc AS (SELECT Prospect, MAX(Emissão) as Data FROM Orçamentos	GROUP BY Prospect)
                                    SELECT 
	                                    (CASE WHEN p.Endereço = @endereco AND p.NumCasa = @numero AND Complemento = @complemento THEN 1 ELSE 0 END) as temEndereco,
	                                    (CASE WHEN p.Nome COLLATE Latin1_General_CI_AI = @nome THEN 1 ELSE 0 END) as temNome
                                    FROM Prospects p
                                    LEFT JOIN dataAcaoVenda dav ON (dav.CodProspect = p.CodProspect)
                                    LEFT JOIN ultimaEmissaoOrc ueo ON (ueo.Prospect = p.CodProspect)
                                    WHERE (p.Nome COLLATE Latin1_General_CI_AI = @nome OR (p.Endereço = @endereco AND p.NumCasa = @numero AND Complemento = @complemento)) 
                                    AND (CASE WHEN ISNULL(dav.data, DataCadastro) > ISNULL(ueo.data, DataCadastro) 
		                                    THEN DATEDIFF(DAY, ISNULL(dav.data, DataCadastro), GetDate()) 
		                                    ELSE DATEDIFF(DAY, ISNULL(ueo.data, DataCadastro), GetDate()) 
	                                    END) < 90;";

                cmd.Parameters.Add("@endereco", SqlDbType.NVarChar).Value = prospect.endereco ?? "";
                cmd.Parameters.Add("@complemento", SqlDbType.NVarChar).Value = prospect.complemento ?? "";
                cmd.Parameters.Add("@numero", SqlDbType.NVarChar).Value = prospect.numeroEndereco ?? "";
                cmd.Parameters.Add("@nome", SqlDbType.NVarChar).Value = prospect.nome ?? "";

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // The first matching row decides. A same-address match is checked before a
                    // same-name match, so a row matching both raises the address exception.
                    while (reader.Read())
                    {
                        if (Convert.ToInt32(reader["temEndereco"]) == 1)
                        {
                            throw new EnderecoProspectJaCadastradoExcpetion();
                        }

                        if (Convert.ToInt32(reader["temNome"]) == 1)
                        {
                            throw new NomePropectJaCadastradoExcpetion();
                        }
                    }
                }

                // Reached only when no duplicate was found; clears the four parameters so
                // GravarProspect can reuse the command for the insert.
                cmd.Parameters.Clear();
            }
        }


        /// <summary>
        /// Marks the prospect inactive with date, user and reason, then calls
        /// Orcamento.InativarOrcamentosAbertos for it. The two steps are separate calls with no
        /// shared transaction. It returns true on success and throws on any failure, so it never
        /// returns false.
        /// </summary>
        public bool inativarProspect(Prospect prospectInativar)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand comm = new SqlCommand())
                    {
                        comm.CommandText = "UPDATE prospects SET Inativo = 1, inativoData = @inativoData, inativoPor = @inativoPor, inativoMotivo = @inativoMotivo, inativadoMotivoDescreve = @inativadoMotivoDescreve WHERE CodProspect = @codProspect";

                        comm.Parameters.Add("@inativoData", SqlDbType.DateTime).Value = DateTime.Now;
                        comm.Parameters.Add("@inativoPor", SqlDbType.NVarChar).Value = prospectInativar.usuario;
                        comm.Parameters.Add("@inativoMotivo", SqlDbType.Int).Value = prospectInativar.codDEMotivoInativacao;
                        comm.Parameters.Add("@inativadoMotivoDescreve", SqlDbType.NVarChar).Value = prospectInativar.inativadoMotivoDescreve;
                        comm.Parameters.Add("@codProspect", SqlDbType.Int).Value = prospectInativar.codProspect;

                        comm.Connection = conn;

                        comm.ExecuteNonQuery();

                        Orcamento.InativarOrcamentosAbertos(prospectInativar.codProspect);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Deletes a prospect only when three conditions hold: it has no sales action, it has no
        /// budget, and the given approval has status "1". The checks run in that order and the
        /// first failing one throws with its message. Status "2" means the approval was refused;
        /// any other status means it is still pending. The catch rethrows with the message only, so
        /// callers get these texts in a plain Exception.
        /// </summary>
        public string excluirProspect(int codProspect, int codLiberacao)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand comm = new SqlCommand())
                    {
                        comm.CommandText = "SELECT TOP 1 0 FROM ProspectsAçãoVendas WHERE CodProspect = @codProspect";

                        comm.Parameters.Add("@codProspect", SqlDbType.Int).Value = codProspect;

                        comm.Connection = conn;

                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            // Any returned row means an action exists; the throw ends the loop on
                            // the first row.
                            while (reader.Read())
                            {
                                throw new Exception("Prospect possui ação de venda e não pode ser excluido!");
                            }
                        }
                    }

                    using (SqlCommand comm2 = new SqlCommand())
                    {
                        comm2.CommandText = "SELECT TOP 1 0 FROM Orçamentos WHERE Prospect = @codProspect";

                        comm2.Parameters.Add("@codProspect", SqlDbType.Int).Value = codProspect;

                        comm2.Connection = conn;

                        using (SqlDataReader reader = comm2.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                throw new Exception("Prospect possui orçamento e não pode ser excluido!");
                            }
                        }
                    }
                    // Checked only after both dependency checks pass, so a prospect with actions
                    // or budgets reports that first, whatever the approval says.
                    string status = new Liberacoes().retornaStatus(codLiberacao);

                    if (status == "1")
                    {
                        using (SqlCommand comm3 = new SqlCommand())
                        {
                            comm3.CommandText = "DELETE FROM prospects WHERE CodProspect = @codProspect";

                            comm3.Parameters.Add("@codProspect", SqlDbType.Int).Value = codProspect;

                            comm3.Connection = conn;

                            comm3.ExecuteNonQuery();
                        }
                    }
                    else if (status == "2")
                    {
                        throw new Exception("Liberação gerencial não permitida, entre em contato com seu supervisor!");
                    }
                    else
                    {
                        throw new Exception("Aguardando liberação gerencial, entre em contato com seu supervisor!");
                    }
                }

                return "Prospect excluido com sucesso!";
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Loads one prospect with separate lookups instead of joins. If no row matches, it returns
        /// a new Prospect with default values (codProspect 0, empty address fields). Unlike
        /// ListarProspects, it leaves complemento, indicante, nomeIndicante and the receivable
        /// totals unset.
        /// </summary>
        public Prospect ListarProspectsById(int codProspect)
        {
            try
            {
                var prospect = new Prospect();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand comm = new SqlCommand("SELECT *, " +
                        @"CASE 
		                                WHEN ISNULL(Repassado, 0) <> 0 
			                                AND (
				                                SELECT MIN(Data + Hora + 2) 
				                                FROM ProspectsAçãoVendas 
				                                WHERE ProspectsAçãoVendas.CodProspect = Prospects.CodProspect 
					                                AND ProspectsAçãoVendas.Vendedor = Prospects.Vendedor 
			                                ) IS NULL 
		                                THEN 1 
		                                ELSE 0 
		                                END AS RepassadorSemAcao
                                FROM Prospects
                                WHERE CodProspect = @codProspect ", conn))
                    {
                        comm.Parameters.Add("@codProspect", SqlDbType.Int).Value = codProspect;

                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                prospect.codUnidade = Convert.ToInt32(reader["Unidade"]);
                                prospect.codProspect = Convert.ToInt32(reader["CodProspect"]);
                                prospect.codDEInteresse = Convert.ToInt32(reader["Interesse"]);
                                prospect.codDEAtividade = Convert.ToInt32(reader["Atividade"]);
                                prospect.codVendedor = Convert.ToInt32(reader["Vendedor"]);
                                prospect.codDEOrigem = Convert.ToInt32(reader["Origem"]);
                                prospect.codClienteGerado = Convert.ToInt32(Funcoes.DbNull(reader, "CodCliente"));
                                prospect.codCliente = prospect.codClienteGerado;

                                if (prospect.codClienteGerado == 0)
                                {
                                    // Same fallback as the listing, here using the prospect's own
                                    // unit.
                                    prospect.codCliente = Convert.ToInt32(Funcoes.Pesquisa("CodCliente", "Clientes", "Isnull(Consumidor,0)<>0 And Unidade=" + prospect.codUnidade, false));
                                }

                                prospect.geoLatitude = Convert.ToDecimal(Funcoes.DbNull(reader, "Latitude"));
                                prospect.geoLongitude = Convert.ToDecimal(Funcoes.DbNull(reader, "Longitude"));

                                prospect.nome = reader["Nome"].ToString();
                                prospect.endereco = reader["Endereço"].ToString();
                                prospect.numeroEndereco = reader["NumCasa"].ToString();
                                prospect.bairro = reader["Bairro"].ToString();
                                prospect.cidade = reader["Cidade"].ToString();
                                prospect.estado = reader["Estado"].ToString();
                                prospect.emailUrl = reader["Email"].ToString();

                                prospect.cep = reader["CEP"].ToString();
                                prospect.cep = prospect.cep.Replace("-", "");

                                prospect.fone = reader["Fone1"].ToString();
                                prospect.fone = prospect.fone.Replace("-", "");
                                prospect.fone = prospect.fone.Replace("(", "");
                                prospect.fone = prospect.fone.Replace(")", "");
                                prospect.fone = prospect.fone.Replace(" ", "");

                                prospect.fax = reader["Fax"].ToString();
                                prospect.fax = prospect.fax.Replace("-", "");
                                prospect.fax = prospect.fax.Replace("(", "");
                                prospect.fax = prospect.fax.Replace(")", "");
                                prospect.fax = prospect.fax.Replace(" ", "");

                                prospect.status = reader["Status"].ToString();
                                prospect.fichaCadastral = reader["Ficha"].ToString();
                                prospect.dataCadastro = Convert.ToDateTime(reader["DataCadastro"]);
                                prospect.repassado = Convert.ToBoolean(Funcoes.DbNull(reader, "Repassado"));
                                prospect.repassadoSemAcoes = Convert.ToBoolean(Funcoes.DbNull(reader, "RepassadorSemAcao"));
                                // ativo is forced to true whenever the unit's version text is
                                // "SMALL" in any letter case. Otherwise it is the inverse of
                                // Inativo.
                                prospect.ativo = Funcoes.ObterVersao(prospect.codUnidade.ToString()).ToUpper().Equals("SMALL") || !Convert.ToBoolean(Funcoes.DbNull(reader, "Inativo"));
                                prospect.cpf = Convert.ToString(Funcoes.DbNull(reader, "CPF"));

                                // Each description is a separate DadosEntidades lookup by internal
                                // code, trimmed and uppercased as in the listing join.
                                prospect.descreveInteresse = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + prospect.codDEInteresse, false)).Trim();
                                prospect.descreveInteresse = prospect.descreveInteresse.ToUpper();

                                prospect.descreveAtividade = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + prospect.codDEAtividade, false)).Trim();
                                prospect.descreveAtividade = prospect.descreveAtividade.ToUpper();

                                prospect.descreveOrigem = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + prospect.codDEOrigem, false)).Trim();
                                prospect.descreveOrigem = prospect.descreveOrigem.ToUpper();

                                prospect.nomeVendedor = Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + prospect.codVendedor, false));
                                prospect.nomeVendedor = prospect.nomeVendedor.ToUpper();

                                // Meant to give the same value as the listing's subquery: the
                                // probability of the action with the highest CodAção, converted to
                                // int.
                                prospect.probabilidade = Convert.ToInt32(Funcoes.Pesquisa("TOP 1 Probabilidade", "ProspectsAçãoVendas", "CodProspect=" + prospect.codProspect + " ORDER BY CodAção DESC", false));

                                // Counts budgets of the generated client plus budgets linked to
                                // the prospect; the same sum as the listing, through two DCount
                                // calls.
                                int totalOrcamentosCliente = Convert.ToInt32(Funcoes.DCount("Cliente", "Orçamentos", "Cliente=" + prospect.codClienteGerado));
                                int totalOrdemServicoCliente = Convert.ToInt32(Funcoes.DCount("Prospect", "Orçamentos", "Prospect=" + prospect.codProspect));

                                int totalOrcamento = totalOrcamentosCliente + totalOrdemServicoCliente;
                                prospect.totalOrcamentos = totalOrcamento;

                                prospect.totalAcaoVendas = Convert.ToInt32(Funcoes.DCount("CodAção", "ProspectsAçãoVendas", "CodProspect=" + prospect.codProspect));

                                prospect.enderecoCompleto = prospect.endereco;

                                if (prospect.numeroEndereco != "")
                                {
                                    prospect.enderecoCompleto = prospect.enderecoCompleto + ", " + prospect.numeroEndereco;
                                }

                                if (prospect.bairro != "")
                                {
                                    prospect.enderecoCompleto = prospect.enderecoCompleto + " - " + prospect.bairro;
                                }

                                if (prospect.cidade != "")
                                {
                                    prospect.enderecoCompleto = prospect.enderecoCompleto + " - " + prospect.cidade;

                                    if (prospect.estado != "")
                                    {
                                        prospect.enderecoCompleto = prospect.enderecoCompleto + " / " + prospect.estado;
                                    }
                                }
                            }
                        }
                    }
                }

                return prospect;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Returns every DadosEntidades row with CodEntidade 245 across all units. Each item keeps
        /// its unit so the caller can filter.
        /// </summary>
        public List<motivosInativacao> listarMotivoInativacao()
        {
            try
            {
                var lstMotivos = new List<motivosInativacao>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand comm = new SqlCommand())
                    {
                        comm.CommandText = @"SELECT codEntidade, descreve, codInterno, unidade FROM DadosEntidades WHERE CodEntidade = 245;";

                        comm.Connection = conn;

                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var motivo = new motivosInativacao();

                                motivo.codEntidade = Convert.ToInt32(Funcoes.DbNull(reader, "codEntidade"));
                                motivo.descreve = reader["descreve"].ToString().Trim();
                                motivo.codInterno = Convert.ToInt32(Funcoes.DbNull(reader, "codInterno"));
                                motivo.unidade = Convert.ToInt32(Funcoes.DbNull(reader, "unidade"));

                                lstMotivos.Add(motivo);
                            }
                        }
                    }
                }

                return lstMotivos;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Lists prospects that have both coordinates, for map display, in the lighter
        /// ProspectProximidades shape. A unit or seller of 0 means no filter on that column.
        /// </summary>
        public List<ProspectProximidades> listaProspectsProximidades(int codUnidade, int codVendedor)
        {
            try
            {
                List<ProspectProximidades> lstProspectsProx = new List<ProspectProximidades>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    string textSql = @"SELECT 
                                    p.codProspect, p.nome, p.Interesse, p.Latitude, p.Longitude, p.Endereço, p.NumCasa, p.Bairro, p.Cidade, p.Estado, p.cep, p.fone1,	
                                    i.Descreve AS InteresseDescricao,
	                                CASE 
	                                WHEN ISNULL(Repassado, 0) <> 0 
		                                AND (
			                                SELECT MIN(Data + Hora + 2) 
			                                FROM ProspectsAçãoVendas 
			                                WHERE ProspectsAçãoVendas.CodProspect = p.CodProspect 
				                                AND ProspectsAçãoVendas.Vendedor = p.Vendedor 
		                                ) IS NULL 
	                                THEN 1 
	                                ELSE 0 
	                                END AS RepassadorSemAcao
                                FROM Prospects AS p
	                                LEFT JOIN Clientes as cli ON(cli.CodCliente = p.CodCliente)
                                	LEFT JOIN DadosEntidades i ON i.CodInterno = p.Interesse

                                WHERE p.Latitude IS NOT NULL AND p.Longitude IS NOT NULL @AND";

                    // @AND is a text placeholder replaced by the built filter, or by "" when
                    // neither filter applies. Both SQL parameters are added either way.
                    var filtro = string.Empty;

                    if (codUnidade != 0)
                    {
                        filtro += " AND p.Unidade = @codUnidade ";
                    }

                    if (codVendedor != 0)
                    {
                        filtro += " AND p.Vendedor = @codVendedor ";
                    }

                    using (SqlCommand comm = new SqlCommand(textSql.Replace("@AND", filtro), conn))
                    {
                        comm.Parameters.Add("@codUnidade", SqlDbType.Int).Value = codUnidade;
                        comm.Parameters.Add("@codVendedor", SqlDbType.Int).Value = codVendedor;

                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ProspectProximidades prospProx = new ProspectProximidades();

                                prospProx.codProspect = Convert.ToInt32(reader["CodProspect"]);
                                prospProx.codDEInteresse = Convert.ToInt32(reader["Interesse"]);
                               
                                prospProx.geoLatitude = Convert.ToDecimal(Funcoes.DbNull(reader, "Latitude"));
                                prospProx.geoLongitude = Convert.ToDecimal(Funcoes.DbNull(reader, "Longitude"));

                                prospProx.nome = reader["Nome"].ToString();
                                prospProx.endereco = reader["Endereço"].ToString();
                                prospProx.numeroEndereco = reader["NumCasa"].ToString();
                                prospProx.bairro = reader["Bairro"].ToString();
                                prospProx.cidade = reader["Cidade"].ToString();
                                prospProx.estado = reader["Estado"].ToString();

                                prospProx.cep = reader["CEP"].ToString().Replace("-", "");
                                // Same cleanup as the listing, chained: "(11) 3456-7890" becomes
                                // "1134567890".
                                prospProx.fone = reader["Fone1"].ToString().Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "");

                                prospProx.descreveInteresse = reader["InteresseDescricao"].ToString().Trim().ToUpper();

                                // Same address assembly as ListarProspects: "Rua A, 10 - Centro -
                                // Campinas / SP", with the state only after a city.
                                prospProx.enderecoCompleto = prospProx.endereco;

                                if (prospProx.numeroEndereco != "")
                                {
                                    prospProx.enderecoCompleto = prospProx.enderecoCompleto + ", " + prospProx.numeroEndereco;
                                }

                                if (prospProx.bairro != "")
                                {
                                    prospProx.enderecoCompleto = prospProx.enderecoCompleto + " - " + prospProx.bairro;
                                }

                                if (prospProx.cidade != "")
                                {
                                    prospProx.enderecoCompleto = prospProx.enderecoCompleto + " - " + prospProx.cidade;

                                    if (prospProx.estado != "")
                                    {
                                        prospProx.enderecoCompleto = prospProx.enderecoCompleto + " / " + prospProx.estado;
                                    }
                                }

                                lstProspectsProx.Add(prospProx);
                            }
                        }
                    }
                }

                return lstProspectsProx;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Gathers the three option lists the entry form needs into one dynamic object, each from
        /// its own entity code for the unit: interesse (68), ramo (6) and origem (69).
        /// </summary>
        public dynamic buscarInformacoesCadastro(int codUnidade)
        {
            dynamic dadosEntidades = new ExpandoObject();

            dadosEntidades.interesse = new Entidade().BuscarDadosEntidades(68, codUnidade);
            dadosEntidades.ramo = new Entidade().BuscarDadosEntidades(6, codUnidade);
            dadosEntidades.origem = new Entidade().BuscarDadosEntidades(69, codUnidade);

            return dadosEntidades;
        }

        /// <summary>
        /// Reduced view of a prospect for the proximity list: identity, interest, address parts,
        /// cleaned CEP and phone, and coordinates.
        /// </summary>
        public struct ProspectProximidades
        {
            public int codProspect;
            public int codDEInteresse;

            public string nome;
            public string endereco;
            public string numeroEndereco;
            public string bairro;
            public string cidade;
            public string estado;
            public string cep;
            public string fone;
            public string enderecoCompleto;
            public string descreveInteresse;

            public decimal geoLatitude;
            public decimal geoLongitude;
        }

        /// <summary>
        /// One inactivation reason as read from DadosEntidades; listarMotivoInativacao fills all
        /// fields except codigo.
        /// </summary>
        public struct motivosInativacao
        {
            public int codEntidade;
            public int codigo;
            public string descreve;
            public int codInterno;
            public int unidade;
        }

        /// <summary>
        /// Entry point for creating a prospect. It routes to a seller first, so the chosen
        /// codVendedor is saved, then saves, then stamps the seller's rotation. If the save throws,
        /// for example on a duplicate, the rotation is not stamped. The stamp runs even when no
        /// seller was found and codVendedor is still 0. Returns the new CodProspect.
        /// </summary>
        public static int GravarNovoProspect(Prospect prospect)
        {
            ValidDistribuicao(prospect);

            var prospectModel = Prospect.GravarProspect(prospect);

            AtualizaVendedorRepasse(prospect);

            return prospectModel.codProspect;
        }

        private static string retornaBaseSqlDistribuicaoVendedor(int codUnidade, int tipo)
        {
            return $@"
                SELECT TOP 1 CodCliente, Nome FROM Clientes 
                INNER JOIN ProspectsVendedoresRoteamento ON (Clientes.CodCliente = ProspectsVendedoresRoteamento.Vendedor) 
                WHERE ProspectsVendedoresRoteamento.Tipo = {tipo} 
                    AND Clientes.Unidade = {codUnidade} 
                    AND ISNULL(Clientes.Inativo, 0) = 0 
                    AND Clientes.Tipo = 'V'  
                    @filtroWhere 
                    AND ProspectsVendedoresRoteamento.Ativo <> 0 
                ORDER BY UltimoRepasse, Nome";
        }

        /// <summary>
        /// Runs one routing query on its own connection and copies the first row's seller code and
        /// name into the prospect. The defaults are 0 and "". With no row, the prospect is returned
        /// unchanged, so ValidDistribuicao moves on to its next rule. The parameters passed in are
        /// added to this command.
        /// </summary>
        private static Prospect preencheVendedorRepasse(Prospect prospect, string sql, params SqlParameter[] parametros)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddRange(parametros);

                    using (SqlDataReader dataReader = cmd.ExecuteReader())
                    {
                        if (dataReader.Read())
                        {
                            prospect.codVendedor = dataReader["CodCliente"].DefaultInt(0);
                            prospect.nomeVendedor = dataReader["Nome"].DefaultString("");
                        }
                    }
                }
            }

            return prospect;
        }
    }
}
