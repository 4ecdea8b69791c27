/*
 * Builds and stores audit messages about the products, services and products to remove on a work
 * order identified by its planilha number. GeraLogOsProdutos turns an OSProdServ snapshot, an
 * event and, for updates, a field into one message. For an update it reads the value currently
 * stored in the database through Funcoes.Pesquisa and produces text only when that value differs
 * from the snapshot. It must therefore run before the new value is saved, or the comparison finds
 * them equal and returns an empty string. GravaLogOsProdutos then takes that text and, if it is
 * not empty, inserts a row into LogOSProdutos and appends a stamped line to OSs.EventosOS, using
 * the caller's SqlCommand for both.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    public class LogOsProdutos
    {
        /// <summary>
        /// Chooses the label, table and ID column that RetornaInfo returns. It also decides which
        /// update fields GeraLogOsProdutos will compare: ProdutoRetirar only reaches the quantity,
        /// unit and total cases.
        /// </summary>
        public enum TipoLog
        {
            Produto = 1,
            Servico = 2,
            ProdutoRetirar = 3
        }

        public enum TipoEvento
        {
            Insert = 1,
            Update = 2,
            Delete = 3
        }

        /// <summary>
        /// Names the field compared on an Update event. Each value is checked only for certain
        /// TipoLog kinds, and a field that does not apply to the kind falls through to an empty
        /// result.
        /// </summary>
        public enum TipoCampo
        {
            Quantidade = 1,
            Unitario = 2,
            Total = 3,
            CobraCliente = 4,
            Custo = 5,
            CustoTotal = 6,
            Bruto = 7,
            BrutoTotal = 8,
            CustoTecnico = 9,
            CustoTecnicoTotal = 10,
            Liquido = 11,
            LiquidoTotal = 12,
            Entregue = 13
        }

        /// <summary>
        /// Private selector telling RetornaInfo whether to return the display label, the table name
        /// or the ID column name.
        /// </summary>
        private enum TipoInfo
        {
            Descricao = 1,
            Tabela = 2,
            ID = 3
        }

        /// <summary>
        /// Writes a message, normally the result of GeraLogOsProdutos, to both logs. cmd must
        /// already have a usable connection, and any transaction set on it covers both writes. Its
        /// CommandText and parameters are overwritten, so callers cannot rely on what they set
        /// before the call.
        /// </summary>
        public static void GravaLogOsProdutos(SqlCommand cmd, long planilha, string usuario, string log)
        {
            /*
             * Gera log manual de evento de Produtos e Serviços na Ordem de Serviço.
             * 
             * Tabelas envolvidas:
             *      LogOSProdutos
             *      OSs
            */

            try
            {
                // GeraLogOsProdutos returns an empty string when nothing changed, so this check
                // turns that case into a no-op with no database access. The check is against the
                // empty string only.
                if (log != "")
                {
                    // GRAVA LOG OS PRODUTOS
                    cmd.CommandText = "INSERT INTO LogOSProdutos (Planílha, Usuário, DataHora, Evento)" +
                                      "              VALUES (@Planilha, @Usuario, GetDate(), @Evento) ";
                    // The command is shared with the caller, so earlier parameters are removed
                    // before this INSERT binds its own.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = planilha;
                    cmd.Parameters.Add("@Usuario", SqlDbType.VarChar).Value = usuario;
                    cmd.Parameters.Add("@Evento", SqlDbType.VarChar).Value = log;
                    cmd.ExecuteNonQuery();

                    // GRAVA LOG OS
                    string logOS = Convert.ToString(Funcoes.Pesquisa("EventosOS", "OSs", "Planílha = " + planilha, false));
                    // The separator is added only when the work order already has events, so the
                    // first entry has no leading line break. For example, existing text "A"
                    // becomes "A", then a CRLF, then the new "<user dd/MM/yyyy HH:mm:ss> message"
                    // line.
                    if (logOS != "") { logOS += "\r\n"; }
                    // This timestamp comes from the application clock, while the LogOSProdutos row
                    // uses the database's GetDate(), so the two recorded times can differ
                    // slightly.
                    logOS += "<" + usuario + " " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "> " + log;

                    cmd.CommandText = "UPDATE OSs" +
                                      "   SET EventosOS = @EventosOS " +
                                      " WHERE Planílha = @Planilha ";
                    // Parameters are not cleared here. @Planilha from the INSERT stays bound and
                    // is reused by the WHERE clause, and only @EventosOS is added.
                    cmd.Parameters.Add("@EventosOS", SqlDbType.NText).Value = logOS;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception whose message joins the original message and
                // source. The original exception type is not kept.
                throw new Exception(string.Format("{0} - {1}", ex.Message, ex.Source));
            }
        }

        /// <summary>
        /// Snapshot of the new values for one line of the work order. planilha and codProdServ
        /// locate the stored row; the other fields are read only when the chosen TipoLog and
        /// TipoCampo need them.
        /// </summary>
        public struct OSProdServ
        {
            public long codProdServ;
            public long planilha;
            public string descricao;
            public double quantidade;
            public double unitario;
            public double total;
            public double liquido;
            public double liquidoTotal;
            public double custo;
            public double custoTotal;
            /// <summary>
            /// Compared as a boolean but written to the log as SIM or NÃO.
            /// </summary>
            public bool cobraCliente;
            public double bruto;
            public double brutoTotal;
            public double custoTecnico;
            public double custoTecnicoTotal;
            public double entregue;
        }

        /// <summary>
        /// tipoCampo defaults to 0, which matches no case, so an Update without a field always
        /// returns an empty string. Insert and Delete ignore tipoCampo and report only the
        /// quantity.
        /// </summary>
        public static string GeraLogOsProdutos(OSProdServ osProdServ, TipoEvento tipoEvento, TipoLog tipoLog, TipoCampo tipoCampo = 0)
        {
            // Produto 1-Descrição incluído com quantidade de (quantidade)itens.
            // Produto 1-Descrição excluído com quantidade de (quantidade)itens.
            // Produto 1-Descrição com quantidade alterada de (quantidade) para (quantidade)
            // Produto 1-Descrição com valor unitário alterado de (quantidade) para (quantidade)
            // Produto 1-Descrição com valor total alterado de (quantidade) para (quantidade)
            // Produto 1-Descrição com cobra cliente alterado de (quantidade) para (quantidade)
            // Produto 1-Descrição com custo alterado de (quantidade) para (quantidade)
            // Produto 1-Descrição com valor liquido alterado de (quantidade) para (quantidade)
            // Produto 1-Descrição com valor liquido total alterado de (quantidade) para (quantidade)
            // Produto 1-Descrição com entregue alterado de (quantidade) para (quantidade)
            // Serviço 1-Descrição incluído com quantidade de (quantidade)itens.
            // Serviço 1-Descrição excluído com quantidade de (quantidade)itens.
            // Serviço 1-Descrição com quantidade alterada de (quantidade) para (quantidade)
            // Serviço 1-Descrição com valor unitário alterado de (quantidade) para (quantidade)
            // Serviço 1-Descrição com valor total alterado de (quantidade) para (quantidade)
            // Serviço 1-Descrição com cobra cliente alterado de (quantidade) para (quantidade)
            // Serviço 1-Descrição com custo total alterado de (quantidade) para (quantidade)
            // Serviço 1-Descrição com valor bruto alterado de (quantidade) para (quantidade)
            // Serviço 1-Descrição com valor bruto total alterado de (quantidade) para (quantidade)
            // Serviço 1-Descrição com custo técnico alterado de (quantidade) para (quantidade)
            // Serviço 1-Descrição com custo técnico total alterado de (quantidade) para (quantidade)
            // Produto a retirar 1-Descrição incluído com quantidade de (quantidade)itens.
            // Produto a retirar 1-Descrição excluído com quantidade de (quantidade)itens.
            // Produto a retirar 1-Descrição com quantidade alterada de (quantidade) para (quantidade)
            
            string logOsProdutos = string.Format("[Mobile] {0} {1}-{2} ", RetornaInfo(tipoLog, TipoInfo.Descricao), osProdServ.codProdServ, osProdServ.descricao);

            // The prefix ends with a space and each suffix starts with one. For example, Produto,
            // code 12, description "Filtro", Insert with quantity 3 gives "[Mobile] Produto
            // 12-Filtro  incluído com quantidade de 3 itens". Numbers are formatted with the
            // current culture.
            if (tipoEvento.Equals(TipoEvento.Insert))
                return logOsProdutos += string.Format(" incluído com quantidade de {0} itens", osProdServ.quantidade);
            else if (tipoEvento.Equals(TipoEvento.Delete))
                return logOsProdutos += string.Format(" excluído com quantidade de {0} itens", osProdServ.quantidade);
            else if (tipoEvento.Equals(TipoEvento.Update))
            {
                // These three fields apply to every TipoLog. Each case reads the stored column
                // from the table and ID column chosen by RetornaInfo, filtered by Planílha and
                // code. It returns a message only on an exact != difference. After a break, the
                // later blocks do not handle the same field, so execution ends at the final empty
                // return.
                switch (tipoCampo)
                {
                    case TipoCampo.Quantidade:
                        // Example: stored quantity 2 and snapshot quantity 5 give " com quantidade
                        // alterada de 2 para 5" after the prefix. The same values produce no
                        // message.
                        double quantidade = Convert.ToDouble(Funcoes.Pesquisa("Quantidade", RetornaInfo(tipoLog, TipoInfo.Tabela),
                            string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID), 
                            osProdServ.codProdServ), false));
                        if (quantidade != osProdServ.quantidade)
                            return logOsProdutos += string.Format(" com quantidade alterada de {0} para {1}", quantidade, osProdServ.quantidade);
                        break;
                    case TipoCampo.Unitario:
                        double unitario = Convert.ToDouble(Funcoes.Pesquisa("Unitário", RetornaInfo(tipoLog, TipoInfo.Tabela),
                            string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                            osProdServ.codProdServ), false));
                        if (unitario != osProdServ.unitario)
                            return logOsProdutos += string.Format(" com valor unitário alterado de {0} para {1}", unitario, osProdServ.unitario);
                        break;
                    case TipoCampo.Total:
                        double total = Convert.ToDouble(Funcoes.Pesquisa("Total", RetornaInfo(tipoLog, TipoInfo.Tabela),
                            string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                            osProdServ.codProdServ), false));
                        if (total != osProdServ.total)
                            return logOsProdutos += string.Format(" com valor total alterado de {0} para {1}", total, osProdServ.total);
                        break;
                }

                // CobraCliente and Custo are compared only for Produto and Servico. For
                // ProdutoRetirar these fields yield an empty string.
                if (tipoLog.Equals(TipoLog.Produto) || tipoLog.Equals(TipoLog.Servico))
                {
                    switch (tipoCampo)
                    {
                        case TipoCampo.CobraCliente:
                            bool cobraCliente = Convert.ToBoolean(Funcoes.Pesquisa("CobraCliente", RetornaInfo(tipoLog, TipoInfo.Tabela),
                                string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                                osProdServ.codProdServ), false));
                            // Example: stored false and new true produce " com cobra cliente
                            // alterado de NÃO para SIM".
                            if (cobraCliente != osProdServ.cobraCliente)
                                return logOsProdutos += string.Format(" com cobra cliente alterado de {0} para {1}", RetornaCobraClienteDescricao(cobraCliente), RetornaCobraClienteDescricao(osProdServ.cobraCliente));
                            break;
                        case TipoCampo.Custo:
                            double custo = Convert.ToDouble(Funcoes.Pesquisa("Custo", RetornaInfo(tipoLog, TipoInfo.Tabela),
                                string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                                osProdServ.codProdServ), false));
                            if (custo != osProdServ.custo)
                                return logOsProdutos += string.Format(" com custo alterado de {0} para {1}", custo, osProdServ.custo);
                            break;
                    }
                }

                // Product-only fields. The stored column name does not always match the field
                // name: LiquidoTotal is read from TotalLiquido.
                if (tipoLog.Equals(TipoLog.Produto))
                {
                    switch (tipoCampo)
                    {
                        case TipoCampo.Liquido:
                            double liquido = Convert.ToDouble(Funcoes.Pesquisa("Liquido", RetornaInfo(tipoLog, TipoInfo.Tabela),
                                string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                                osProdServ.codProdServ), false));
                            if (liquido != osProdServ.liquido)
                                return logOsProdutos += string.Format(" com valor liquido alterado de {0} para {1}", liquido, osProdServ.liquido);
                            break;
                        case TipoCampo.LiquidoTotal:
                            double liquidoTotal = Convert.ToDouble(Funcoes.Pesquisa("TotalLiquido", RetornaInfo(tipoLog, TipoInfo.Tabela),
                                string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                                osProdServ.codProdServ), false));
                            if (liquidoTotal != osProdServ.liquidoTotal)
                                return logOsProdutos += string.Format(" com valor liquido total alterado de {0} para {1}", liquidoTotal, osProdServ.liquidoTotal);
                            break;
                        case TipoCampo.Entregue:
                            double entregue = Convert.ToDouble(Funcoes.Pesquisa("Entregue", RetornaInfo(tipoLog, TipoInfo.Tabela),
                                string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                                osProdServ.codProdServ), false));
                            if (entregue != osProdServ.entregue)
                                return logOsProdutos += string.Format(" com entregue alterado de {0} para {1}", entregue, osProdServ.entregue);
                            break;
                    }
                }

                // Service-only fields. BrutoTotal is read from TotalBruto, and the technical cost
                // columns use accented names, CustoTécnico and CustoTécnicoTotal.
                if (tipoLog.Equals(TipoLog.Servico))
                {
                    switch (tipoCampo)
                    {
                        case TipoCampo.CustoTotal:
                            double custoTotal = Convert.ToDouble(Funcoes.Pesquisa("CustoTotal", RetornaInfo(tipoLog, TipoInfo.Tabela),
                                string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                                osProdServ.codProdServ), false));
                            if (custoTotal != osProdServ.custoTotal)
                                return logOsProdutos += string.Format(" com custo total alterado de {0} para {1}", custoTotal, osProdServ.custoTotal);
                            break;
                        case TipoCampo.Bruto:
                            double bruto = Convert.ToDouble(Funcoes.Pesquisa("Bruto", RetornaInfo(tipoLog, TipoInfo.Tabela),
                                string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                                osProdServ.codProdServ), false));
                            if (bruto != osProdServ.bruto)
                                return logOsProdutos += string.Format(" com valor bruto alterado de {0} para {1}", bruto, osProdServ.bruto);
                            break;
                        case TipoCampo.BrutoTotal:
                            double brutoTotal = Convert.ToDouble(Funcoes.Pesquisa("TotalBruto", RetornaInfo(tipoLog, TipoInfo.Tabela),
                                string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                                osProdServ.codProdServ), false));
                            if (brutoTotal != osProdServ.brutoTotal)
                                return logOsProdutos += string.Format(" com valor bruto total alterado de {0} para {1}", brutoTotal, osProdServ.brutoTotal);
                            break;
                        case TipoCampo.CustoTecnico:
                            double custoTecnico = Convert.ToDouble(Funcoes.Pesquisa("CustoTécnico", RetornaInfo(tipoLog, TipoInfo.Tabela),
                                string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                                osProdServ.codProdServ), false));
                            if (custoTecnico != osProdServ.custoTecnico)
                                return logOsProdutos += string.Format(" com custo técnico alterado de {0} para {1}", custoTecnico, osProdServ.custoTecnico);
                            break;
                        case TipoCampo.CustoTecnicoTotal:
                            double custoTecnicoTotal = Convert.ToDouble(Funcoes.Pesquisa("CustoTécnicoTotal", RetornaInfo(tipoLog, TipoInfo.Tabela),
                                string.Format("Planílha={0} And {1}={2}", osProdServ.planilha, RetornaInfo(tipoLog, TipoInfo.ID),
                                osProdServ.codProdServ), false));
                            if (custoTecnicoTotal != osProdServ.custoTecnicoTotal)
                                return logOsProdutos += string.Format(" com custo técnico total alterado de {0} para {1}", custoTecnicoTotal, osProdServ.custoTecnicoTotal);
                            break;
                    }
                }
            }

            // Reached when the value is unchanged, the field does not apply to the TipoLog, or
            // tipoCampo matches no case. GravaLogOsProdutos treats this empty string as "nothing
            // to log".
            return "";
        }

        private static string RetornaCobraClienteDescricao(bool booleano)
        {
            // false maps to "NÃO" and true maps to "SIM".
            return (booleano == false) ? "NÃO" : "SIM";
        }

        /// <summary>
        /// Maps a kind and selector to the label, table or ID column name. Produto and
        /// ProdutoRetirar share the CodProduto column but read different tables. Any combination
        /// not listed returns string.Empty.
        /// </summary>
        private static string RetornaInfo(TipoLog tipoLog, TipoInfo tipoInfo)
        {
            string retorno = string.Empty;
            if (tipoLog.Equals(TipoLog.Produto))
            {
                if (tipoInfo.Equals(TipoInfo.Descricao))
                    retorno = "Produto";
                else if (tipoInfo.Equals(TipoInfo.Tabela))
                    retorno = "OSProdutos";
                else if (tipoInfo.Equals(TipoInfo.ID))
                    retorno = "CodProduto";
            }
            else if (tipoLog.Equals(TipoLog.Servico))
            {
                if (tipoInfo.Equals(TipoInfo.Descricao))
                    retorno = "Serviço";
                else if (tipoInfo.Equals(TipoInfo.Tabela))
                    retorno = "OSServiços";
                else if (tipoInfo.Equals(TipoInfo.ID))
                    retorno = "CodServiço";
            }
            else if (tipoLog.Equals(TipoLog.ProdutoRetirar))
            {
                if (tipoInfo.Equals(TipoInfo.Descricao))
                    retorno = "Produto a Retirar";
                else if (tipoInfo.Equals(TipoInfo.Tabela))
                    retorno = "OSProdutosRetirar";
                else if (tipoInfo.Equals(TipoInfo.ID))
                    retorno = "CodProduto";
            }

            return retorno;
        }
    }
}
