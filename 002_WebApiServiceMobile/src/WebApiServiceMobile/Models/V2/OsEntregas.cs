/*
 * Reads and records the storeroom deliveries of service orders that must be signed in the mobile
 * app. RetornaOssEntregas lists the orders of a technician and of the technicians linked to him,
 * and RetornaOsEntregas loads one order for one delivery number. Both fill osEntregas through
 * BuscaOsEntregas, which opens its own connection on each call. GravaOsEntregasAutorizacao stores
 * the app's approval or refusal and writes a log line on the order, both in one transaction. When
 * a read fails with an error that names AutorizadoApp or AssinaMobile, AtualizaBancoScripts adds
 * those columns and the read runs again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Each instance is one product row of a delivery; the comments on the fields name the table
    /// columns they come from.
    /// </summary>
    public class OsEntregas
    {
        //Identificador da tabela OSEntregas
        public int codInterno;

        //Campo PlanílhaOS da tabela OSEntregas..Planilha da OS referente a esta entrega (campo Planílha da tabela OSs)
        public int planilhaOs;

        //Campo PlanílhaEntrega da tabela OSEntregas..Número da Entrega.
        public int planilhaEntrega;

        //Campo CodInterno da tabela OSs
        public int codInternoOs;

        //Campo CodProduto da tabela OSEntregas..Código do Produto.
        public int codProduto;

        //Campo DescreveProduto da tabela OSEntregas..Decrição do Produto.
        public string descreveProduto;

        //Campo Entregando da tabela OSEntregas..Quantidade.
        public decimal entregando;

        //Campo DataEntrega da tabela OSEntregas..Data da Entrega.
        public DateTime dataEntrega;

        //Campo AutorizadoApp da tabela OSEntregas..Indica se a entrega foi autorizada pelo aplicativo.
        public bool autorizadoApp;

        //Campo AssinaMobile da tabela OSEntregas..Indica que a entrega passa por processo de assinatura por este aplicativo.
        public bool assinaMobile;

        //Campo Status da tabela OSs.
        public string status;

        //Estrutura para envio da autorização
        public struct OsEntregasAutorizado
        {
            /// <summary>
            /// planilhaOs and planilhaEntrega pick the rows to update, while codInternoOs and
            /// usuario are used only for the order's log.
            /// </summary>
            public int planilhaOs;
            public int codInternoOs;
            public int planilhaEntrega;
            public string usuario;
            public bool autorizadoApp;
            /// <summary>
            /// Used only when autorizadoApp is false; an approval stores an empty reason.
            /// </summary>
            public string motivoNaoAutoriza;
        }

        //Retorna as OSs com entregas onde a assinatura pelo aplicativo é requerida.
        //Filtro pelo técnico ou pelos técnicos vinculados a ele.
        public static List<OSOrdemServico> RetornaOssEntregas(Int32 CodTecnico)
        {
            // Gets one entry per distinct order and delivery number, so an order with two
            // deliveries appears twice, each with its own osEntregas.
            List<OSOrdemServico> listaEntregas = new List<OSOrdemServico>();
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand com = new SqlCommand())
                    {
                        com.Connection = con;
                        // TecVinc holds the technicians linked to the given one. The LEFT JOIN
                        // lets an order through when its technician is the given one or one of
                        // those. The Empresas join drops orders whose company row is missing.
                        // AssinaMobile IS NOT NULL excludes only NULL, so rows set to 0 by
                        // GravaOsEntregasAutorizacao still match. Only types E, R and D are read.
                        com.CommandText = @"
                            WITH TecVinc AS(SELECT Vinculado FROM TécnicosVinculados WITH (NOLOCK) WHERE Técnico = @CodTecnico)
                            SELECT DISTINCT
                                os.codInterno, os.Ordem, os.Tipo,
                                os.Cliente, c.Nome, ose.PlanílhaEntrega
                            FROM OSEntregas AS ose
                            INNER JOIN OSs AS os ON (os.Planílha = ose.PlanílhaOS)
                            INNER JOIN Clientes AS c ON os.Cliente = c.CodCliente
                            INNER JOIN Empresas AS em ON (em.CodEmpresa = os.Empresa)
                            LEFT JOIN TecVinc ON(TecVinc.Vinculado = os.Técnico)
                            WHERE ose.AssinaMobile IS NOT NULL
                              AND ose.Tipo IN ('E', 'R', 'D')
                              AND (os.Técnico = @CodTecnico OR TecVinc.Vinculado IS NOT NULL)";

                        // The one parameter serves both the CTE and the WHERE clause.
                        com.Parameters.Add("CodTecnico", SqlDbType.Int).Value = CodTecnico;

                        using (SqlDataReader read = com.ExecuteReader())
                        {
                            while (read.Read())
                            {
                                // For each row, BuscaOsEntregas runs on a separate connection
                                // while this reader is still open, so N orders cost N+1
                                // connections.
                                OSOrdemServico os = new OSOrdemServico
                                {
                                    codInterno = Convert.ToInt32(Funcoes.DbNull(read, "codInterno")),
                                    numOS = Convert.ToInt32(Funcoes.DbNull(read, "Ordem")),
                                    codCliente = Convert.ToInt32(Funcoes.DbNull(read, "Cliente")),
                                    cliente = Convert.ToString(Funcoes.DbNull(read, "Nome")).TrimStart(),
                                    tipo = Convert.ToString(Funcoes.DbNull(read, "Tipo"))
                                };

                                // Obtém a descrição do tipo e atribui à propriedade tipoOSDescricao
                                os.tipoOSDescricao = OSOrdemServico.ObterDescricaoTipo(os.tipo);


                                // Chama a função BuscaOsEntregas() com os valores adequados
                                os.osEntregas = BuscaOsEntregas(os.codInterno, Convert.ToInt32(Funcoes.DbNull(read, "PlanílhaEntrega")));

                                listaEntregas.Add(os);
                            }
                        }
                    }
                }

                // Empty when the technician has no matching rows.
                return listaEntregas;
            }
            catch (Exception ex)
            {
                // The error text is searched for the two column names. On a match the columns are
                // added and the whole query reruns with the same technician. Errors from
                // BuscaOsEntregas, which has no catch of its own, reach this check too. Any other
                // error is rethrown with its message and source joined by " - ".
                if (ex.ToString().Contains("AutorizadoApp") || ex.ToString().Contains("AssinaMobile"))
                {
                    AtualizaBancoScripts.AdicionaColunasAutorizadoAssina();
                    return RetornaOssEntregas(CodTecnico);
                }
                else
                    throw new Exception(String.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }

        //Retorna as entregas de uma OS
        public static OSOrdemServico RetornaOsEntregas(Int32 CodInterno, Int32 PlanilhaEntrega)
        {
            // Returned with default field values when no row matches.
            OSOrdemServico os = new OSOrdemServico();
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (SqlCommand com = new SqlCommand())
                    {
                        com.Connection = con;
                        // Types E, R and D are accepted here, as in the list query and
                        // BuscaOsEntregas.
                        com.CommandText = @"
                            SELECT DISTINCT
                                os.codInterno, os.Ordem, os.Tipo,
                                os.Cliente, c.Nome, ose.PlanílhaEntrega
                            FROM OSEntregas AS ose
                            INNER JOIN OSs AS os ON (os.Planílha = ose.PlanílhaOS)
                            INNER JOIN Clientes AS c ON os.Cliente = c.CodCliente
                            WHERE ose.AssinaMobile IS NOT NULL
                              AND ose.Tipo IN ('E', 'R', 'D')
	                          AND ose.PlanílhaEntrega = @PlanilhaEntrega
                              AND os.CodInterno = @CodInterno";

                        // Both filters must match: the delivery number and the order's internal
                        // code.
                        com.Parameters.Add("PlanilhaEntrega", SqlDbType.Int).Value = PlanilhaEntrega;
                        com.Parameters.Add("CodInterno", SqlDbType.Int).Value = CodInterno;

                        using (SqlDataReader read = com.ExecuteReader())
                            if (read.Read())
                            {
                                // The filters fix the order and the delivery number, so DISTINCT
                                // leaves one row and only the first is read. BuscaOsEntregas then
                                // gets the CodInterno argument rather than the column value.
                                os.codInterno = Convert.ToInt32(Funcoes.DbNull(read, "codInterno"));
                                os.numOS = Convert.ToInt32(Funcoes.DbNull(read, "Ordem"));
                                os.codCliente = Convert.ToInt32(Funcoes.DbNull(read, "Cliente"));
                                os.cliente = Convert.ToString(Funcoes.DbNull(read, "Nome")).TrimStart();
                                os.tipo = Convert.ToString(Funcoes.DbNull(read, "Tipo"));

                                // Obtém a descrição do tipo e atribui à propriedade tipoOSDescricao
                                os.tipoOSDescricao = OSOrdemServico.ObterDescricaoTipo(os.tipo);

                                // Chama a função BuscaOsEntregas() com os valores adequados
                                os.osEntregas = BuscaOsEntregas(CodInterno, Convert.ToInt32(Funcoes.DbNull(read, "PlanílhaEntrega")));
                            }
                    }
                }
                return os;
            }
            catch (Exception ex)
            {
                // Same recovery as the list query: add the missing columns, then rerun with the
                // same arguments.
                if (ex.ToString().Contains("AutorizadoApp") || ex.ToString().Contains("AssinaMobile"))
                {
                    AtualizaBancoScripts.AdicionaColunasAutorizadoAssina();
                    return RetornaOsEntregas(CodInterno, PlanilhaEntrega);
                }
                else
                    throw new Exception(String.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }

        //Retorna as OsEntregas de uma entrega específica dentro de uma determinada ordem de serviço
        private static List<OsEntregas> BuscaOsEntregas(Int32 CodInterno, Int32 PlanilhaEntrega)
        {
            // Has no catch, so every failure goes to the calling method's recovery. That includes
            // a missing AutorizadoApp or AssinaMobile column in this query.
            List<OsEntregas> listaBaixaStatus = new List<OsEntregas>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                using (SqlCommand com = new SqlCommand())
                {
                    com.Connection = con;
                    // Uses the same AssinaMobile and type filters as the callers, so an order
                    // listed there gets the matching product rows. PlanílhaEntrega is not
                    // selected.
                    com.CommandText = @"
                        SELECT
                            ose.CodInterno, ose.PlanílhaOS, ose.CodProduto, ose.DescreveProduto,
                            ose.Entregando, ose.DataEntrega, ose.AutorizadoApp, ose.AssinaMobile,
                            os.CodInterno as CodInternoOs, os.Status
                        FROM OSEntregas AS ose
                        INNER JOIN OSs AS os ON (os.Planílha = ose.PlanílhaOS)
                        WHERE ose.AssinaMobile IS NOT NULL
                          AND ose.Tipo  IN ('E', 'R', 'D')
	                      AND ose.PlanílhaEntrega = @PlanilhaEntrega
                          AND os.CodInterno = @CodInterno";

                    com.Parameters.Add("PlanilhaEntrega", SqlDbType.Int).Value = PlanilhaEntrega;
                    com.Parameters.Add("CodInterno", SqlDbType.Int).Value = CodInterno;

                    using (SqlDataReader read = com.ExecuteReader())
                        while (read.Read())
                        {
                            // planilhaEntrega is copied from the argument because the query does
                            // not return it.
                            OsEntregas os = new OsEntregas
                            {
                                codInterno = Convert.ToInt32(Funcoes.DbNull(read, "CodInterno")),
                                planilhaOs = Convert.ToInt32(Funcoes.DbNull(read, "PlanílhaOS")),
                                planilhaEntrega = PlanilhaEntrega,
                                codInternoOs = Convert.ToInt32(Funcoes.DbNull(read, "CodInternoOs")),
                                codProduto = Convert.ToInt32(Funcoes.DbNull(read, "CodProduto")),
                                descreveProduto = Convert.ToString(Funcoes.DbNull(read, "DescreveProduto")),
                                entregando = Convert.ToDecimal(Funcoes.DbNull(read, "Entregando")),
                                dataEntrega = Convert.ToDateTime(Funcoes.DbNull(read, "DataEntrega")),
                                autorizadoApp = Convert.ToBoolean(Funcoes.DbNull(read, "AutorizadoApp")),
                                assinaMobile = Convert.ToBoolean(Funcoes.DbNull(read, "AssinaMobile")),
                                status = Convert.ToString(Funcoes.DbNull(read, "Status"))
                            };
                            listaBaixaStatus.Add(os);
                        }
                }
            }

            // Empty when the delivery has no matching product rows.
            return listaBaixaStatus;
        }

        //Grava a autorização ou recusa de uma entrega feita pelo aplicativo e registra o log na ordem de serviço
        public static void GravaOsEntregasAutorizacao(OsEntregasAutorizado OsEntregasAutorizado)
        {
            // Errors arrive here already wrapped by the inner catch, so the message gets a source
            // appended a second time.
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();

                    // The update and the log share this transaction, so they are committed or
                    // rolled back together.
                    SqlTransaction myTrans = con.BeginTransaction(IsolationLevel.ReadCommitted);

                    try
                    {
                        // Runs before the update so that MotivoNãoAutoriza exists; it is given
                        // neither con nor myTrans.
                        AtualizaBancoScripts.AdicionarColunaMotivoNaoAutoriza();

                        using (SqlCommand com = new SqlCommand("", con, myTrans))
                        {
                            com.Connection = con;
                            // The WHERE clause uses only the order sheet and the delivery number,
                            // so every product row of that delivery is updated at once. Setting
                            // AssinaMobile to 0 marks the signing as done.
                            com.CommandText = @"
                                UPDATE OsEntregas
                                   SET AutorizadoApp = @AutorizadoApp,
                                       AssinaMobile = 0,
                                       MotivoNãoAutoriza = @MotivoNaoAutoriza
                                 WHERE PlanílhaOS = @PlanilhaOs
                                   AND PlanílhaEntrega = @PlanilhaEntrega";

                            com.Parameters.Add("@PlanilhaOs", SqlDbType.Int).Value = OsEntregasAutorizado.planilhaOs;
                            com.Parameters.Add("@PlanilhaEntrega", SqlDbType.Int).Value = OsEntregasAutorizado.planilhaEntrega;
                            com.Parameters.Add("@AutorizadoApp", SqlDbType.Bit).Value = OsEntregasAutorizado.autorizadoApp;
                            // An approval always stores an empty reason, whatever the app sent. A
                            // refusal stores the text as given, or an empty one when none is sent.
                            com.Parameters.Add("@MotivoNaoAutoriza", SqlDbType.NVarChar).Value = OsEntregasAutorizado.autorizadoApp ? string.Empty : (OsEntregasAutorizado.motivoNaoAutoriza ?? string.Empty);

                            // The affected count is not checked. When no row matches, nothing is
                            // updated, yet the log is still written and committed.
                            com.ExecuteNonQuery();
                        }

                        // GeraLog and GravaLog run on the same connection and transaction. On a
                        // refusal with no reason the text ends in "Motivo: !", because a null
                        // string concatenates as empty.
                        OSOrdemServico.GravaLog(
                            OsEntregasAutorizado.codInternoOs,
                            OSOrdemServico.GeraLog(
                                OsEntregasAutorizado.planilhaOs,
                                OsEntregasAutorizado.usuario,
                                $"[Mobile] Processo de almoxarifado {(OsEntregasAutorizado.autorizadoApp ? "aprovado" : "recusado. Motivo: " + OsEntregasAutorizado.motivoNaoAutoriza)}!",
                                con,
                                myTrans),
                            con,
                            myTrans);

                        // The commit comes only after both the update and the log have succeeded.
                        myTrans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the update or the log undoes both before the error is
                        // rethrown.
                        myTrans.Rollback();
                        throw new Exception(String.Format("{0} - {1}", ex.Message, ex.Source));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }
    }
}
