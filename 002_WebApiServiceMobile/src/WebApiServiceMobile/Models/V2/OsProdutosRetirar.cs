/*
 * Reads and writes the products a service order (planilha) must take back, each method opening its
 * own SQL connection. ListaProdutosRetirar is the one reader, and each write method except
 * InserirRastreabilidade ends by calling it so the caller gets the order's refreshed list. The
 * private Grava chooses insert or update from codInterno and serves both the single save and the
 * batch save, which wraps all rows in one transaction. InserirRastreabilidade writes to a separate
 * tracking table from the order, serial and pick-up fields, which the reader never fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Products to be picked up at the customer on a service order (OSProdutosRetirar, keyed by
    /// Planílha and CodProduto). Entregue is the quantity actually picked up.
    /// </summary>
    public class OsProdutosRetirar
    {
        /// <summary>
        /// Row key. A value of 0 marks a product not yet saved, so Grava inserts it instead of
        /// updating.
        /// </summary>
        public long codInterno;
        public long planilha;
        public int codProduto;
        public string descricao;
        public decimal quantidade;
        public decimal unitario;
        /// <summary>
        /// Grava does not use the value sent here. An insert stores unitario times quantidade, and
        /// an update leaves the stored total unchanged.
        /// </summary>
        public decimal total;
        public decimal entregue;
        public string motivo;
        public string usuario;
        /// <summary>
        /// This field and the two below feed only InserirRastreabilidade. ListaProdutosRetirar
        /// leaves them at their defaults.
        /// </summary>
        public int codOrdem;
        public string codRastreabilidade;
        /// <summary>
        /// Defaults to true, so a product reaches the tracking table flagged for pick-up unless the
        /// client sends false.
        /// </summary>
        public bool produtoARetirar = true;

        public static List<OsProdutosRetirar> ListaProdutosRetirar(long planilha)
        {
            try
            {
                List<OsProdutosRetirar> lst = new List<OsProdutosRetirar>();
                using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();
                    // Rows come back in CodInterno order. An order with no products yields an
                    // empty list.
                    using (SqlCommand cmd = new SqlCommand("SELECT * FROM OSProdutosRetirar WHERE Planílha=@Planilha ORDER BY CodInterno", cn))
                    {
                        cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = planilha;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                lst.Add(new OsProdutosRetirar
                                {
                                    codInterno = Convert.ToInt64(Funcoes.DbNull(dr, "CodInterno")),
                                    planilha = Convert.ToInt64(Funcoes.DbNull(dr, "Planílha")),
                                    codProduto = Convert.ToInt32(Funcoes.DbNull(dr, "CodProduto")),
                                    descricao = Convert.ToString(Funcoes.DbNull(dr, "Descrição")),
                                    quantidade = Convert.ToDecimal(Funcoes.DbNull(dr, "Quantidade")),
                                    unitario = Convert.ToDecimal(Funcoes.DbNull(dr, "Unitário")),
                                    total = Convert.ToDecimal(Funcoes.DbNull(dr, "Total")),
                                    entregue = Convert.ToDecimal(Funcoes.DbNull(dr, "Entregue")),
                                    motivo = Convert.ToString(Funcoes.DbNull(dr, "Motivo"))
                                });
                            }
                        }
                    }
                }
                return lst;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new exception whose text is the original message
                // and source joined by " - ".
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        public List<OsProdutosRetirar> GravaProdutosRetirarOS(OsProdutosRetirar produto)
        {
            using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("", cn))
                {
                    // There is no transaction here, so the single statement commits as soon as it
                    // runs.
                    Grava(cmd, produto);
                }
            }
            return ListaProdutosRetirar(produto.planilha);
        }

        public List<OsProdutosRetirar> GravaListaProdutosRetirarOS(List<OsProdutosRetirar> produtos)
        {
            // Null or empty input returns an empty list without touching the database, which also
            // keeps produtos[0] at the end from failing.
            if (produtos == null || produtos.Count == 0)
                return new List<OsProdutosRetirar>();

            using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
            {
                cn.Open();
                SqlTransaction trans = cn.BeginTransaction();
                try
                {
                    // The command is created with the transaction because ADO.NET rejects commands
                    // on a connection with a pending local transaction unless they are enlisted in
                    // it.
                    using (SqlCommand cmd = new SqlCommand("", cn, trans))
                    {
                        foreach (var produto in produtos)
                            Grava(cmd, produto);
                    }
                    // The commit comes only after every row is written, so a failure on any row
                    // rolls back the rows before it too.
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw new Exception(ex.Message + " - " + ex.Source);
                }
            }
            // The refresh uses only the first product's planilha, so a batch mixing orders returns
            // just the first order's list.
            return ListaProdutosRetirar(produtos[0].planilha);
        }

        public List<OsProdutosRetirar> DeletarProdutosOS(OsProdutosRetirar produto)
        {
            using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
            {
                cn.Open();
                // Only codInterno picks the row to delete. The argument's planilha only selects
                // which list is returned afterwards.
                using (SqlCommand cmd = new SqlCommand("DELETE FROM OSProdutosRetirar WHERE CodInterno=@CodInterno", cn))
                {
                    cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = produto.codInterno;
                    cmd.ExecuteNonQuery();
                }
            }
            return ListaProdutosRetirar(produto.planilha);
        }

        /// <summary>
        /// Records the serial numbers read by the app (ProdutosRastreioMobile) for the order of
        /// each product; products without a serial are skipped.
        /// </summary>
        public static List<OsProdutosRetirar> InserirRastreabilidade(List<OsProdutosRetirar> produtos)
        {
            var gravados = new List<OsProdutosRetirar>();
            using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand(@"INSERT INTO ProdutosRastreioMobile (CodRastreio, CodOrdem, CodProduto, RegistroData, ProdutoARetirar)
                                                         VALUES (@CodRastreio, @CodOrdem, @CodProduto, GETDATE(), @ProdutoARetirar)", cn))
                {
                    // Each insert runs on its own without a transaction, so rows written before a
                    // failure stay written.
                    foreach (var produto in produtos)
                    {
                        // Products without a serial are neither inserted nor returned.
                        if (string.IsNullOrEmpty(produto.codRastreabilidade))
                            continue;
                        // The same command is reused for every product, so the parameters must be
                        // cleared or each name would be added again.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@CodRastreio", SqlDbType.NVarChar).Value = produto.codRastreabilidade;
                        cmd.Parameters.Add("@CodOrdem", SqlDbType.Int).Value = produto.codOrdem;
                        cmd.Parameters.Add("@CodProduto", SqlDbType.Int).Value = produto.codProduto;
                        cmd.Parameters.Add("@ProdutoARetirar", SqlDbType.Bit).Value = produto.produtoARetirar;
                        cmd.ExecuteNonQuery();
                        gravados.Add(produto);
                    }
                }
            }
            // Holds only the products actually inserted. For example, three products sent with one
            // blank serial return two.
            return gravados;
        }

        private static void Grava(SqlCommand cmd, OsProdutosRetirar produto)
        {
            // The batch save passes one command for all products, so parameters from the previous
            // product are dropped first.
            cmd.Parameters.Clear();
            if (produto.codInterno == 0)
            {
                cmd.CommandText = @"INSERT INTO OSProdutosRetirar (Planílha, CodProduto, Descrição, Quantidade, Unitário, Total, Entregue, Motivo)
                                    VALUES (@Planilha, @CodProduto, @Descricao, @Quantidade, @Unitario, @Total, @Entregue, @Motivo)";
                cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = produto.planilha;
                cmd.Parameters.Add("@CodProduto", SqlDbType.Int).Value = produto.codProduto;
                cmd.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = produto.descricao ?? "";
                cmd.Parameters.Add("@Unitario", SqlDbType.Money).Value = produto.unitario;
                // For example, unitario 2.50 and quantidade 4 store a Total of 10.00.
                cmd.Parameters.Add("@Total", SqlDbType.Money).Value = produto.unitario * produto.quantidade;
            }
            else
            {
                // An update changes only quantity, delivered quantity and reason. Price,
                // description and Total keep the values they were inserted with.
                cmd.CommandText = @"UPDATE OSProdutosRetirar SET Quantidade=@Quantidade, Entregue=@Entregue, Motivo=@Motivo WHERE CodInterno=@CodInterno";
                cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = produto.codInterno;
            }
            // These three parameters are added after the branch because both the insert and the
            // update use them.
            cmd.Parameters.Add("@Quantidade", SqlDbType.Real).Value = produto.quantidade;
            cmd.Parameters.Add("@Entregue", SqlDbType.Real).Value = produto.entregue;
            // A null reason is stored as an empty string, as is a null description on insert.
            cmd.Parameters.Add("@Motivo", SqlDbType.NVarChar).Value = produto.motivo ?? "";
            cmd.ExecuteNonQuery();
        }
    }
}
