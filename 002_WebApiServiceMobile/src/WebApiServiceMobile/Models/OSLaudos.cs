/*
 * Loads technical report rows (laudos) from OSLaudos and saves or removes them, joining Produtos
 * so each object carries the product description as well as its code. The static lister runs on a
 * command the caller passes in and wraps its SELECT in script pieces from OSOrdemServico, filtered
 * by technician and route. The instance lister opens its own connection and returns one planilha's
 * rows whose Status is not 'X'. gravaLaudo either inserts or updates an OSLaudos row or, when
 * motivo is "DIRETA", adds to or increments a 'Direta' line in OSProdutos and logs it. gravaLaudo
 * and deletarLaudo both end by returning listaLaudosPendentes for the same planilha, and every
 * method rethrows errors as a plain Exception.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Marks the class as a FluorineFx remoting service so remote clients can call its public
    /// methods.
    /// </summary>
    [RemotingService]
    public class OSLaudos
    {
        #region propriedades - Variáveis de referência
        /// <summary>
        /// 0 makes gravaLaudo insert a new row; any other value is the key that gravaLaudo updates
        /// and deletarLaudo deletes.
        /// </summary>
        public long codInterno;
        public long planilha;
        /// <summary>
        /// On insert only the date part is stored; the time of day is dropped.
        /// </summary>
        public DateTime dataLaudo;
        public string usuarioLaudo;
        public string laudo;
        /// <summary>
        /// Product code from OSLaudos.Produto; the readable name goes in produto, filled from
        /// Produtos.Descriçao.
        /// </summary>
        public long codProduto;
        public string produto;
        /// <summary>
        /// Bound as SqlDbType.Real, so the value is stored in single precision.
        /// </summary>
        public double quantidade;
        /// <summary>
        /// The exact, case-sensitive value "DIRETA" sends gravaLaudo down the OSProdutos path
        /// instead of writing to OSLaudos.
        /// </summary>
        public string motivo;
        #endregion
        #region "Construtores"
        public OSLaudos()
        {
        }
        public OSLaudos(long codInterno, long planilha, DateTime dataLaudo, string usuarioLaudo, string laudo, long codProduto, string produto, double quantidade, string motivo)
        {
            this.codInterno = codInterno;
            this.planilha = planilha;
            this.dataLaudo = dataLaudo;
            this.usuarioLaudo = usuarioLaudo;
            this.laudo = laudo;
            this.codProduto = codProduto;
            this.produto = produto;
            this.quantidade = quantidade; 
            this.motivo = motivo;
        }
        #endregion
        #region métodos
        /// <summary>
        /// Uses the caller's command and so its connection; CommandText and parameters are
        /// overwritten, and the reader is closed before returning. codTecnico 0 or codRota 0 (the
        /// default) leaves that parameter unbound, and the same values are passed to the helpers
        /// that build the query text.
        /// </summary>
        public static List<OSLaudos> ListaLaudosPendentes(SqlCommand cmd, long codTecnico, int codRota = 0)
        {
            try
            {
                List<OSLaudos> lst = new List<OSLaudos>();

                cmd.CommandText = $@"{OSOrdemServico.RetornaInicioScriptConsulta(codTecnico)}
                                SELECT
	                                osl.CodInterno,
	                                osl.Planílha,
	                                osl.DataLaudo,
	                                osl.UsuárioLaudo,
	                                osl.Laudo,
	                                osl.Produto,
	                                Prod.Descriçao,
	                                osl.Quantidade,
	                                osl.Motivo
                                FROM OSLaudos osl
	                                INNER JOIN Produtos Prod ON osl.Produto = Prod.CodProduto
	                                INNER JOIN OSs ON OSs.Planílha = osl.Planílha
	                                {OSOrdemServico.RetornaFinalScriptConsulta(codTecnico, codRota)}";

                // The command is shared across queries, so parameters from an earlier query must
                // not stay bound.
                cmd.Parameters.Clear();

                if (!codRota.Equals(0))
                {
                    cmd.Parameters.AddWithValue("@CodRota", codRota);
                }

                if (!codTecnico.Equals(0))
                {
                    cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);
                }

                // The reader is disposed before returning so the shared connection is free for the
                // caller's next command.
                using (SqlDataReader myReader = cmd.ExecuteReader())
                {
                    while (myReader.Read())
                    {
                        // Arguments follow the constructor order: Produto goes to codProduto and
                        // Descriçao to produto. The key columns go through Convert.ToInt32 before
                        // being stored in long fields.
                        lst.Add(new OSLaudos(
                            Convert.ToInt32(Funcoes.DbNull(myReader, "CodInterno")),
                            Convert.ToInt32(Funcoes.DbNull(myReader, "Planílha")),
                            Convert.ToDateTime(Funcoes.DbNull(myReader, "DataLaudo")),
                            Convert.ToString(Funcoes.DbNull(myReader, "UsuárioLaudo")),
                            Convert.ToString(Funcoes.DbNull(myReader, "Laudo")),
                            Convert.ToInt32(Funcoes.DbNull(myReader, "Produto")),
                            Convert.ToString(Funcoes.DbNull(myReader, "Descriçao")),
                            Convert.ToDouble(Funcoes.DbNull(myReader, "Quantidade")),
                            Convert.ToString(Funcoes.DbNull(myReader, "Motivo"))
                        ));
                    }

                }
                return lst;
            }
            catch (Exception ex)
            {
                // Callers get a new Exception whose message is the original message, " - " and the
                // source; the original type and stack trace are not kept.
                throw new Exception(ex.Message + " - " + ex.Source);
            }

        }

        /// <summary>
        /// Returns one planilha's laudos, skipping rows whose Status is 'X', ordered by DataLaudo
        /// and then by CodInterno when dates tie.
        /// </summary>
        public List<OSLaudos> listaLaudosPendentes(long planilha)
        {
            try
            {
                List<OSLaudos> lst = new List<OSLaudos>();
                using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = "SELECT OSLaudos.*, Produtos.Descriçao From OSLaudos Inner Join Produtos On OSLaudos.Produto=Produtos.CodProduto Where Status<>'X' And Planílha=@Planilha Order By DataLaudo, CodInterno";
                        cmd.Connection = cn;
                        cmd.Parameters.AddWithValue("@Planilha", planilha);
                        using (SqlDataReader myReader = cmd.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                OSLaudos laudo = new OSLaudos();
                                laudo.codInterno = Convert.ToInt32(Funcoes.DbNull(myReader, "CodInterno"));
                                laudo.planilha = Convert.ToInt32(Funcoes.DbNull(myReader, "Planílha"));
                                laudo.dataLaudo = Convert.ToDateTime(Funcoes.DbNull(myReader, "DataLaudo"));
                                laudo.usuarioLaudo = Convert.ToString(Funcoes.DbNull(myReader, "UsuárioLaudo"));
                                laudo.laudo = Convert.ToString(Funcoes.DbNull(myReader, "Laudo"));
                                laudo.codProduto = Convert.ToInt32(Funcoes.DbNull(myReader, "Produto"));
                                laudo.produto = Convert.ToString(Funcoes.DbNull(myReader, "Descriçao"));
                                laudo.quantidade = Convert.ToDouble(Funcoes.DbNull(myReader, "Quantidade"));
                                laudo.motivo = Convert.ToString(Funcoes.DbNull(myReader, "Motivo"));
                                lst.Add(laudo);
                            }
                        }
                    }
                }
                return lst;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }


        /// <summary>
        /// Saves one laudo and returns the refreshed pending list for its planilha. The write goes
        /// to OSLaudos or, for "DIRETA", to OSProdutos plus LogOSProdutos.
        /// </summary>
        public List<OSLaudos> gravaLaudo(OSLaudos laudo)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        if (laudo.motivo != "DIRETA")
                        {
                            // The insert always sets Status to 'A'. The update changes only Laudo,
                            // Produto, Quantidade and Motivo, so planilha, date and user stay as
                            // first saved.
                            if (laudo.codInterno == 0)
                            {
                                cmd.CommandText = "INSERT INTO OSLaudos (Planílha, DataLaudo, UsuárioLaudo, Laudo, Produto, Quantidade, Status, Motivo) VALUES (@Planilha, @DataLaudo, @UsuárioLaudo, @Laudo, @Produto, @Quantidade, 'A', @Motivo)";
                            }
                            else
                            {
                                cmd.CommandText = "Update OSLaudos Set Laudo=@Laudo, Produto=@Produto, Quantidade=@Quantidade, Motivo=@Motivo Where CodInterno=@CodInterno";
                            }
                            // The insert-only columns get their parameters here; an update binds
                            // only @CodInterno as its key.
                            if (laudo.codInterno == 0)
                            {
                                cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = laudo.planilha;
                                // Truncates to midnight, so a report timed 14:35 is saved with
                                // 00:00 on the same day.
                                DateTime dtStrTemp = new DateTime(laudo.dataLaudo.Year, laudo.dataLaudo.Month, laudo.dataLaudo.Day);
                                cmd.Parameters.Add("@DataLaudo", SqlDbType.DateTime).Value = dtStrTemp;
                                cmd.Parameters.Add("@UsuárioLaudo", SqlDbType.NVarChar).Value = laudo.usuarioLaudo;
                            }
                            else
                            {
                                cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = laudo.codInterno;
                            }
                            cmd.Parameters.Add("@Laudo", SqlDbType.NVarChar).Value = laudo.laudo;
                            cmd.Parameters.Add("@Produto", SqlDbType.Int).Value = laudo.codProduto;
                            cmd.Parameters.Add("@Quantidade", SqlDbType.Real).Value = laudo.quantidade;
                            cmd.Parameters.Add("@Motivo", SqlDbType.NVarChar).Value = laudo.motivo;
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            //verificar se o produto foi cadastrado como venda no laudo
                            int tmpInt = Convert.ToInt32(Funcoes.Pesquisa("CodInterno","OSProdutos","Planílha=" + laudo.planilha + " And CodProduto=" + laudo.codProduto + " And Motivo<>'Direta'" ,false));
                            
                            // A nonzero result means the product is already on this planilha in
                            // OSProdutos under a Motivo other than 'Direta'. This check depends on
                            // the lookup giving 0 when no such row exists.
                            if (tmpInt != 0)
                            {
                                // This is caught below and rethrown, so the caller sees this text
                                // followed by " - " and the source.
                                throw new Exception("O produto já consta como venda na OS, não aceitará venda direta!");
                            }


                            // Total quantity already on 'Direta' lines for this planilha and
                            // product. A sum of 0 is handled the same as no line at all and leads
                            // to an insert.
                            double tmpDouble = Convert.ToDouble(Funcoes.Pesquisa("Sum(Quantidade)", "OSProdutos", "Planílha=" + laudo.planilha + " And CodProduto=" + laudo.codProduto + " And Motivo='Direta'", false));

                            //Se 0 registro -> Incluir na OSProdutos com motivo direta
                            //Se 1 registro - Fazer update na quantidade
                            if (tmpDouble == 0)
                            {
                                //Incluir na OSProdutos com motivo direta
                                cmd.CommandText = "Insert Into OSProdutos (Planílha, CodProduto, Descrição, Quantidade, Liquido, TotalLiquido, Custo, CobraCliente, Unitário, Total, Entregue, Motivo) Values (@Planilha, @CodProduto, @Descricao, @Quantidade, @Liquido, @TotalLiquido, @Custo, 0, @Unitario, @Total, 0, 'Direta')";
                                // CobraCliente and Entregue are fixed at 0 in the insert text, and
                                // Motivo at 'Direta'.
                                cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = laudo.planilha;
                                cmd.Parameters.Add("@CodProduto", SqlDbType.Int).Value = laudo.codProduto;
                                cmd.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = laudo.produto;
                                // The planilha's company selects the price and cost rows in
                                // LocalizaProdutos, limited to TipoEstoque=1.
                                int empresa = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "OSs", "Planílha=" + laudo.planilha, false));

                                double preco = Convert.ToDouble(Funcoes.Pesquisa("Preço", "LocalizaProdutos", "CodProduto=" + laudo.codProduto + " And CodEmpresa=" + empresa + " And TipoEstoque=1", false));

                                double custo = Convert.ToDouble(Funcoes.Pesquisa("CustoGerencial", "LocalizaProdutos", "CodProduto=" + laudo.codProduto + " And CodEmpresa=" + empresa + " And TipoEstoque=1", false));

                                cmd.Parameters.Add("@Quantidade", SqlDbType.Real).Value = laudo.quantidade;
                                cmd.Parameters.Add("@Liquido", SqlDbType.Money).Value = preco;
                                // Liquido and Unitario both take preco, and both totals are preco
                                // × quantity; for example, 12.5 × 4 gives 50 for TotalLiquido and
                                // Total.
                                cmd.Parameters.Add("@TotalLiquido", SqlDbType.Money).Value = preco * laudo.quantidade;
                                cmd.Parameters.Add("@Custo", SqlDbType.Money).Value = custo;
                                cmd.Parameters.Add("@Unitario", SqlDbType.Money).Value = preco;
                                cmd.Parameters.Add("@Total", SqlDbType.Money).Value = preco * laudo.quantidade;
                                // The log insert below reuses this command. @Planilha stays bound
                                // from the insert, and only @Usuario and @Evento are added.
                                cmd.ExecuteNonQuery();
                                //Incluir LOG
                                cmd.CommandText = "Insert Into LogOSProdutos (Planílha, Usuário, DataHora, Evento) Values (@Planilha, @Usuario, GetDate(), @Evento)";
                                cmd.Parameters.Add("@Usuario", SqlDbType.NVarChar).Value = laudo.usuarioLaudo;
                                // For example, product 15 named "Filtro" with quantity 2 logs
                                // "Produto 15-Filtro incluído com quantidade de 2 itens'".
                                cmd.Parameters.Add("@Evento", SqlDbType.NVarChar).Value = "Produto " + laudo.codProduto + "-" + laudo.produto + " incluído com quantidade de " + laudo.quantidade + " itens'";
                                cmd.ExecuteNonQuery();

                            }
                            else
                            {
                                //Fazer update na quantidade.
                                cmd.CommandText = "Update OSProdutos Set Quantidade=Quantidade+@Quantidade Where Planílha=@Planilha And CodProduto=@CodProduto And Motivo='Direta'";
                                // Adds the new quantity to the stored one instead of replacing it.
                                cmd.Parameters.Add("@Quantidade", SqlDbType.Real).Value = laudo.quantidade;
                                cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = laudo.planilha;
                                cmd.Parameters.Add("@CodProduto", SqlDbType.Int).Value = laudo.codProduto;
                                cmd.ExecuteNonQuery();
                                // Must run after the quantity update so the totals use the new
                                // Quantidade; for example, 3 + 2 stored gives Total = Unitário ×
                                // 5.
                                cmd.CommandText = "Update OSProdutos Set TotalLiquido=Liquido*Quantidade, Total=Unitário*Quantidade Where Planílha=@Planilha And CodProduto=@CodProduto And Motivo='Direta'";
                                cmd.ExecuteNonQuery();
                                //Incluir LOG
                                cmd.CommandText = "Insert Into LogOSProdutos (Planílha, Usuário, DataHora, Evento) Values (@Planilha, @Usuario, GetDate(), @Evento)";
                                cmd.Parameters.Add("@Usuario", SqlDbType.NVarChar).Value = laudo.usuarioLaudo;
                                // The log shows the old sum and the new one, for example "de 3
                                // para 5".
                                cmd.Parameters.Add("@Evento", SqlDbType.NVarChar).Value = "Produto " + laudo.codProduto + "-" + laudo.produto + " com quantidade alterada de " + tmpDouble + " para " + (laudo.quantidade + tmpDouble) + " itens'";
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                // The list always comes from OSLaudos, even when this call only changed
                // OSProdutos.
                return listaLaudosPendentes(laudo.planilha);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Uses only codInterno to delete and planilha to refresh. A codInterno that matches no row
        /// deletes nothing and raises no error.
        /// </summary>
        public List<OSLaudos> deletarLaudo(OSLaudos laudo)
        {
            try
            {

                using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = "Delete From OSLaudos Where CodInterno=@CodInterno";
                        cmd.Connection = cn;
                        cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = laudo.codInterno;
                        cmd.ExecuteNonQuery();
                    }
                }

                return listaLaudosPendentes(laudo.planilha);

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
        #endregion







    }
}
