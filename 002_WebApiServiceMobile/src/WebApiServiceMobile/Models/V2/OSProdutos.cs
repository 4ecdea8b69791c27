
/*
 * Manages the product lines of a service order (OS) in SQL Server. Reads load each line with its
 * display description, tracking data and, optionally, the technician's stock. Saves and deletes
 * first run business checks through single-value Funcoes.Pesquisa lookups, then write the line,
 * rebuild the OS product total and discount, write change logs and return the list from
 * ListaProdutosOS again. A catalog search serves product picking, and a tracking-code entry point
 * resolves a product and then runs that same search. ConsultaEstoqueTecnico supplies the
 * technician's stock type to both the listing and the search. ParametrosRastreio turns a text list
 * of used tracking codes into SQL parameters for VerificarProdutoRastreio.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;

using FluorineFx;
using MyApp;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// FluorineFx exposes this class's public static methods as remoting calls. Fields such as
    /// codProduto, descricao, quantidade, unitario, preco and estoqueTec are not declared here and
    /// are set below as inherited members of the Produto base.
    /// </summary>
    [RemotingService]
    public class OSProdutos : V2.Produto
    {
        /* Campo inserido para fazer parte do key da tabela. Uma mesma OS pode ter vários itens do mesmo produto. Crtl de quantidade por este campo também */
        public long codInterno;

        /* OSProdutos */
        public long planilha;
        /* OSs */
        public long planilhaOS;
        /// <summary>
        /// When false, GravaProdutosOS zeroes liquido and totalLiquido, and the OS TotalProdutos
        /// and Desconto sums skip the line.
        /// </summary>
        public bool cobraCliente;
        /// <summary>
        /// Quantity already delivered. An edit cannot set quantidade below it, and a product with
        /// any delivered amount cannot be deleted. New lines are always inserted with 0, and the
        /// UPDATE does not touch this column.
        /// </summary>
        public decimal entregue;
        /// <summary>
        /// The values "Locado" and "Garantia" drive the rental checks and the OSProdutosRetirar
        /// pickup row in GravaProdutosOS. A null value is stored as an empty string.
        /// </summary>
        public string motivo;
        /// <summary>
        /// Read from Produtos.ControlaRastreabilidade in the listing and copied as given in
        /// VerificarProdutoRastreio.
        /// </summary>
        public bool controlaRastreabilidade;
        /// <summary>
        /// Passed to LogOsProdutos.GravaLogOsProdutos with each log entry and not stored on the
        /// line itself.
        /// </summary>
        public string usuario;
        /// <summary>
        /// In the listing this is CodRastreio passed through OSOrdemServico.ObterCodigoRastreio.
        /// VerificarProdutoRastreio stores the raw column text instead.
        /// </summary>
        public string codRastreabilidade;
        /// <summary>
        /// Set only by VerificarProdutoRastreio, where it receives a copy of descricao.
        /// </summary>
        public string produto;
        /// <summary>
        /// The OSs.CodInterno of the order. Together with codProduto it selects rows in
        /// ProdutosRastreioMobile.
        /// </summary>
        public int codOrdem;
        /// <summary>
        /// ProdutosRastreioMobile.CodInterno of the matched tracking row.
        /// </summary>
        public int codInternoRastreabilidade;
        public string unidadeMedida;
        /// <summary>
        /// Chooses which ProdutosRastreioMobile rows VerificarProdutoRastreio looks at. The listing
        /// join only takes rows where this flag is 0.
        /// </summary>
        public bool produtoARetirar;

        /// <summary>
        /// Returns the lines of one OS ordered by CodInterno. An EstoqueTec column is added only
        /// when a technician is given and that technician has stock control on. Two kinds of
        /// database error cause one schema script run and a retry. DeletarProdutosOS calls this
        /// with the default codTecnico and empresa, so its result never carries the technician
        /// stock.
        /// </summary>
        public static List<OSProdutos> ListaProdutosOS(long planilha, int codTecnico = 0, int empresa = 0)
        {

            try
            {
                List<OSProdutos> lProdutos = new List<OSProdutos>();

                // Stays empty unless technician stock control applies, so the SELECT then has no
                // EstoqueTec column. The reader loop reads that column only when ctrlTec is true.
                string selectExtra = "";
                bool ctrlTec = false;

                if (codTecnico > 0)
                {
                    // The returned text goes straight after "In" in the subquery, so it must
                    // already be a parenthesised SQL list.
                    string EMPCONCILIADORAS = Funcoes.RetornaConciliadas(empresa);

                    // Reads the employee's MobileCtrlEstTec flag from Senhas. Any nonzero value
                    // turns on the technician stock column.
                    ctrlTec = Convert.ToInt16(Funcoes.Pesquisa("MobileCtrlEstTec", "Senhas", "Funcionário=" + codTecnico.ToString(), false)) != 0;

                    if (ctrlTec)
                    {
                        // Stock type id of the technician. ConsultaEstoqueTecnico returns 1 when
                        // the technician has no TiposEstoque row.
                        int strEstoqueTec = ConsultaEstoqueTecnico(codTecnico);
                        // Sums Estoque for this line's product in the technician's stock type
                        // across every company in the list, giving one total per line.
                        selectExtra = " ,(Select Sum(Estoque) From LocalizaProdutos Where CodProduto = op.CodProduto And TipoEstoque = " + strEstoqueTec + " And CodEmpresa In " + EMPCONCILIADORAS + ") As EstoqueTec";
                    }
                }

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand())
                    {
                        // The description is DescrAlternativa only when the unit of the given
                        // company has UsaDescAlterMobile = 1, otherwise the line's own Descrição.
                        // The LEFT JOIN to Produtos keeps lines with no product row, while the
                        // INNER JOIN to OSs drops lines with no order. Tracking rows are joined on
                        // product and order, and a NULL ProdutoARetirar counts as 1, so only rows
                        // explicitly set to 0 match. Several matching tracking rows repeat the
                        // same line, which is why the result is deduplicated after the read.
                        comm.CommandText = string.Format($@"SELECT op.*, 
                                                 CASE WHEN (SELECT UsaDescAlterMobile FROM Unidades WHERE CodUnidade = (SELECT Unidade FROM Empresas WHERE CodEmpresa = {empresa})) = 1 
			                                         THEN p.DescrAlternativa
		                                             ELSE op.Descrição
	                                            END AS DescricaoProduto,
                                                p.CodFabricante, p.ControlaRastreabilidade, PRM.CodRastreio, PRM.CodInterno AS CodInternoRastreabilidade, os.CodInterno as Ordem {selectExtra}
                                        FROM OSProdutos op
                                        LEFT JOIN Produtos p ON p.CodProduto = op.CodProduto
                                        INNER JOIN OSs os ON os.Planílha = op.Planílha
                                        LEFT JOIN ProdutosRastreioMobile PRM ON (p.CodProduto = PRM.CodProduto AND os.CodInterno = PRM.CodOrdem AND ISNULL(PRM.ProdutoARetirar, 1) = 0 )
                                        WHERE op.Planílha = @Planilha ORDER BY op.CodInterno");
                        comm.Connection = conn;
                        // Only the OS number is a parameter. The company and the extra subquery
                        // are already written into the text.
                        comm.Parameters.AddWithValue("@Planilha", planilha);

                        using (SqlDataReader dr = comm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                OSProdutos oosp = new OSProdutos();
                                oosp.codInterno = Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"));
                                oosp.planilha = Convert.ToInt32(Funcoes.DbNull(dr, "Planílha"));
                                oosp.codProduto = Convert.ToInt32(Funcoes.DbNull(dr, "CodProduto"));
                                oosp.codFabricante = Convert.ToString(Funcoes.DbNull(dr, "CodFabricante"));
                                oosp.descricao = Convert.ToString(Funcoes.DbNull(dr, "DescricaoProduto"));
                                oosp.quantidade = Convert.ToDecimal(Funcoes.DbNull(dr, "Quantidade"));
                                oosp.liquido = Convert.ToDecimal(Funcoes.DbNull(dr, "Liquido"));
                                oosp.totalLiquido = Convert.ToDecimal(Funcoes.DbNull(dr, "TotalLiquido"));
                                oosp.custo = Convert.ToDecimal(Funcoes.DbNull(dr, "Custo"));
                                oosp.cobraCliente = Convert.ToBoolean(Funcoes.DbNull(dr, "CobraCliente"));
                                oosp.unitario = Convert.ToDecimal(Funcoes.DbNull(dr, "Unitário"));
                                oosp.total = Convert.ToDecimal(Funcoes.DbNull(dr, "Total"));
                                oosp.entregue = Convert.ToDecimal(Funcoes.DbNull(dr, "Entregue"));
                                oosp.motivo = Convert.ToString(Funcoes.DbNull(dr, "Motivo"));
                                oosp.controlaRastreabilidade = Convert.ToBoolean(Funcoes.DbNull(dr, "ControlaRastreabilidade"));
                                // The raw CodRastreio goes through
                                // OSOrdemServico.ObterCodigoRastreio before it is stored.
                                oosp.codRastreabilidade = OSOrdemServico.ObterCodigoRastreio(Convert.ToString(Funcoes.DbNull(dr, "CodRastreio")));
                                oosp.codInternoRastreabilidade = Convert.ToInt32(Funcoes.DbNull(dr, "CodInternoRastreabilidade"));
                                oosp.codOrdem = Convert.ToInt32(Funcoes.DbNull(dr, "Ordem"));
                                // Copied from the argument rather than from the row, so it always
                                // matches the requested OS.
                                oosp.planilhaOS = planilha;

                                // EstoqueTec exists in the result only when selectExtra added it.
                                // Reading it without ctrlTec would fail on a missing column.
                                if (ctrlTec)
                                {
                                    oosp.estoqueTec = Convert.ToDecimal(Funcoes.DbNull(dr, "EstoqueTec"));
                                }

                                lProdutos.Add(oosp);
                            }
                        }
                    }
                }
                List<OSProdutos> lProdutosFiltro = lProdutos.GroupBy(x => x.codInterno).Select(x => x.First()).ToList();
                return lProdutosFiltro;

            }
            catch (Exception ex)
            {
                // A message naming ProdutosRastreioMobile or ProdutoARetirar means the table or
                // column is missing. The matching schema script runs and the whole listing is
                // retried with the same arguments.
                try
                {
                    if (ex.ToString().Contains("ProdutosRastreioMobile"))
                    {
                        WebApiServiceMobile.Models.Util.AtualizaBancoScripts.AdicionarTabelaProdutosRastreioMobile();

                        return ListaProdutosOS(planilha, codTecnico, empresa);
                    }
                    else if(ex.ToString().Contains("ProdutoARetirar"))
                    {
                        WebApiServiceMobile.Models.Util.AtualizaBancoScripts.AdicionaCampoProdutoARetirar();

                        return ListaProdutosOS(planilha, codTecnico, empresa);
                    }
                }
                catch (Exception erroProcedure)
                {
                    // Failures of the script or of the retried call are logged under this method's
                    // name and class, then rethrown.
                    LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, erroProcedure.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                    throw erroProcedure;
                }
                
                // Any other error reaches the caller as a plain Exception whose message is the
                // original message, " - " and its source.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Resolves a tracking code to its product through ProdutosRastreio and runs the catalog
        /// search for that product alone. Returns null, not an empty list, when no product is
        /// found. Note the argument order: codigoUnidade goes into the codUnidade slot after
        /// codCliente.
        /// </summary>
        internal static List<OSProdutos> BuscaProdutoOSRastreabilidade(int codRastreio, int empresa, int codigoUnidade, int tabelaPreco, int codTecnico, int codCliente, string usuario)
        {
            int codProduto = Convert.ToInt32(Funcoes.Pesquisa("CodProduto", "ProdutosRastreio", string.Format("CodRastreio = {0}", codRastreio), false));
            List<OSProdutos> lProdutos = null;

            if(codProduto > 0)
            {
                // The empty filter is ignored because a nonzero codProduto replaces it with a
                // product-code condition.
                lProdutos = BuscaProdutoExecutaOS("", empresa, tabelaPreco, codTecnico, codCliente, codigoUnidade, usuario, codProduto);
            }

            return lProdutos;
        }

        /// <summary>
        /// Inserts the line when codInterno is 0 and updates it otherwise. Every check runs first
        /// and throws with a message for the user. The net price is then recomputed, the line is
        /// written, a pickup row may be kept, the OS totals are rebuilt and the logs are written.
        /// The return value is the refreshed list from ListaProdutosOS.
        /// </summary>
        public static List<OSProdutos> GravaProdutosOS(OSProdutos produto)
        {
            try
            {
                // Client, company, company unit and technician are read from the OS or its
                // company, one lookup each. They feed the checks and the final listing.
                int codCliente = Convert.ToInt32(Funcoes.Pesquisa("Cliente", "OSs", "Planílha=" + produto.planilha, false));
                int empresa = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "OSs", "Planílha=" + produto.planilha, false));
                int unidadeEmp = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + empresa, false));
                int codTecnico = Convert.ToInt32(Funcoes.Pesquisa("Técnico", "OSs", "Planílha=" + produto.planilha, false));

                bool prodCobraLocado = Convert.ToBoolean(Funcoes.Pesquisa("CobraLocado", "Produtos", "CodProduto=" + produto.codProduto, false));

                // A product flagged CobraLocado may not be given free with the motive "Locado".
                if (prodCobraLocado && !produto.cobraCliente && produto.motivo.Equals("Locado"))
                {
                    throw new Exception("Este produto tem a cobrança obrigatória na locação!");
                }

                // A free "Locado" line needs a client whose Modalidade is not "V" and who has
                // FaturaLote set.
                if (!produto.cobraCliente && produto.motivo.Equals("Locado"))
                {
                    string modalidade = Convert.ToString(Funcoes.Pesquisa("Modalidade", "Clientes", "CodCliente=" + codCliente, false));
                    if (modalidade == "V")
                        throw new Exception("O cliente não é de locação/comodato!");

                    bool clienteAtivoFatLote = Convert.ToBoolean(Funcoes.Pesquisa("FaturaLote", "Clientes", "CodCliente=" + codCliente, false));
                    if (!clienteAtivoFatLote)
                        throw new Exception("O cliente não está ativo para cobrança mensal!");
                }

                // A nonzero code for entity 131 in the unit turns on receivable-based checks. When
                // entity 214 is 0, charged lines are refused outright. Otherwise they are refused
                // only once the OS has a receivable.
                if (Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=131 And Unidade=" + unidadeEmp, false)) != 0)
                {
                    if (Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=214 And Unidade=" + unidadeEmp, false)) == 0)
                    {
                        if (produto.cobraCliente)
                        {
                            throw new Exception("Não é possível incluir o produto diretamente na OS para venda!");
                        }
                    }
                    else
                    {
                        // A receivable counts when it exists in either ContasReceber or
                        // ContasReceberAgrupadas. The second table is read only when the first has
                        // nothing.
                        bool haRecebimento = false;

                        if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceber", "Planílha=" + produto.planilha, false)) != 0)
                        {
                            haRecebimento = true;
                        }

                        if (!haRecebimento)
                        {
                            if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceberAgrupadas", "Planílha=" + produto.planilha, false)) != 0)
                            {
                                haRecebimento = true;
                            }
                        }

                        if (haRecebimento && produto.cobraCliente)
                        {
                            throw new Exception("Não é possível incluir o produto com cobrança após o contas a receber gerado!");
                        }
                    }
                }

                // An OS that has an advance-billing sheet set (nonzero PlanílhaAntecipação)
                // accepts no new or edited charged lines, whatever the entity settings.
                if (Convert.ToInt32(Funcoes.Pesquisa("PlanílhaAntecipação", "OSs", "Planílha=" + produto.planilha, false)) != 0 && produto.cobraCliente)
                {
                    throw new Exception("Não é possível incluir produtos com cobrança após gerar o contas a receber ou NF de antecipação!");
                }

                // Pesquisa by line and order reads the edited line. The checks apply only to
                // edits, because codInterno is greater than 0.
                int jaEntregue = Convert.ToInt32(Funcoes.Pesquisa("Entregue", "OSProdutos", "CodInterno=" + produto.codInterno + " And Planílha=" + produto.planilha, false));
                // With delivered units on an edited line, the charge flag cannot change. For a
                // free line the motive cannot change either. The quantity cannot fall below what
                // was delivered: with 3 delivered, 2 is refused and 3 is accepted.
                if (jaEntregue > 0 && produto.codInterno > 0)
                {
                    bool cobraClienteOld = Convert.ToBoolean(Funcoes.Pesquisa("CobraCliente", "OSProdutos", "CodInterno=" + produto.codInterno + " And Planílha=" + produto.planilha, false));
                    if (produto.cobraCliente != cobraClienteOld)
                    {
                        throw new Exception("Existem produtos entregues, devolva os produtos antes de mudar a situação de cobrança!");
                    }
                    else if (!produto.cobraCliente)
                    {
                        if (Convert.ToString(Funcoes.Pesquisa("Motivo", "OSProdutos", "CodInterno=" + produto.codInterno + " And Planílha=" + produto.planilha, false)) != produto.motivo)
                        {
                            throw new Exception("Existem produtos entregues, devolva os produtos antes de mudar o motivo de não cobrança!");
                        }
                    }

                    if (jaEntregue > produto.quantidade)
                    {
                        throw new Exception("Existem mais peças entregues do que a quantidade informada! Não é possível alterar!");
                    }
                }

                // Uses the OS-wide discount percentage. Example: unitario 100 with PDesconto 10
                // gives liquido 90.00, and with quantidade 3 totalLiquido is 270. Without a
                // discount, totalLiquido takes the total sent by the client without recomputing
                // it.
                decimal pDesconto = Convert.ToDecimal(Funcoes.Pesquisa("PDesconto", "OSs", "Planílha=" + produto.planilha, false));
                if (produto.cobraCliente)
                {
                    if (pDesconto > 0)
                    {
                        produto.liquido = Math.Round(produto.unitario - ((produto.unitario * pDesconto) / 100), 2);
                        produto.totalLiquido = produto.liquido * produto.quantidade;
                    }
                    else
                    {
                        produto.liquido = produto.unitario;
                        produto.totalLiquido = produto.total;
                    }
                }
                else
                {
                    // Free lines carry no net value, so they add nothing to TotalProdutos.
                    produto.liquido = 0;
                    produto.totalLiquido = 0;
                }

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand())
                    {
                        // Snapshot for the change log, taken after the net values were recomputed,
                        // so the logs show the stored figures.
                        Models.V2.LogOsProdutos.OSProdServ osProdServ = new LogOsProdutos.OSProdServ()
                        {
                            codProdServ = produto.codProduto,
                            quantidade = Convert.ToDouble(produto.quantidade),
                            descricao = produto.descricao,
                            unitario = Convert.ToDouble(produto.unitario),
                            total = Convert.ToDouble(produto.total),
                            cobraCliente = produto.cobraCliente,
                            custo = Convert.ToDouble(produto.custo),
                            liquido = Convert.ToDouble(produto.liquido),
                            liquidoTotal = Convert.ToDouble(produto.totalLiquido),
                            entregue = Convert.ToDouble(produto.entregue),
                            planilha = produto.planilha
                        };

                        // Log texts are collected here and written only after every data statement
                        // has run.
                        var logOsProducts = new List<string>();
                        var logOsRetirar = new List<string>();

                        // A codInterno of 0 marks a new line.
                        if (produto.codInterno == 0)
                        {

                            comm.CommandText = @"INSERT INTO OSProdutos (Planílha, CodProduto, Descrição, Quantidade, Liquido, TotalLiquido, Custo, CobraCliente, Unitário, Total, Entregue, Motivo)
                                              VALUES (@Planilha, @CodProduto, @Descricao, @Quantidade, @Liquido, @TotalLiquido, @Custo, @CobraCliente, @Unitario, @Total, @Entregue, @Motivo) ";

                            // An insert is logged as one entry.
                            logOsProducts.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Insert, LogOsProdutos.TipoLog.Produto));

                        }
                        else
                        {
                            // The WHERE clause matches the line by order and CodInterno, so a
                            // line's product can be changed.
                            comm.CommandText = @"UPDATE OSProdutos
                                              SET CodProduto = @CodProduto,
                                                  Descrição = @Descricao,
                                                  Quantidade = @Quantidade,
                                                  Liquido = @Liquido,
                                                  TotalLiquido = @TotalLiquido,
                                                  Custo = @Custo,
                                                  CobraCliente = @CobraCliente,
                                                  Unitário = @Unitario,
                                                  Total = @Total,
                                                  Motivo = @Motivo
                                              WHERE Planílha = @Planilha
                                                AND codInterno = @codInterno ";

                            // An update writes one log entry for each tracked field.
                            logOsProducts.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.Produto, LogOsProdutos.TipoCampo.Quantidade));
                            logOsProducts.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.Produto, LogOsProdutos.TipoCampo.Unitario));
                            logOsProducts.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.Produto, LogOsProdutos.TipoCampo.Total));
                            logOsProducts.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.Produto, LogOsProdutos.TipoCampo.CobraCliente));
                            logOsProducts.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.Produto, LogOsProdutos.TipoCampo.Custo));
                            logOsProducts.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.Produto, LogOsProdutos.TipoCampo.Liquido));
                            logOsProducts.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.Produto, LogOsProdutos.TipoCampo.LiquidoTotal));
                            logOsProducts.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.Produto, LogOsProdutos.TipoCampo.Entregue));

                        }

                        comm.Connection = conn;
                        // Every parameter is added once for both statements. They stay on the
                        // command, so the later OSProdutosRetirar statement reuses @Planilha,
                        // @CodProduto, @Descricao, @Quantidade, @Unitario, @Total, @Entregue and
                        // @Motivo with the same values.
                        comm.Parameters.Add("@Planilha", SqlDbType.Int).Value = produto.planilha;
                        // Only the INSERT uses this value, so new lines always start with nothing
                        // delivered.
                        comm.Parameters.Add("@Entregue", SqlDbType.Real).Value = 0;
                        comm.Parameters.Add("@CodProduto", SqlDbType.Int).Value = produto.codProduto;
                        comm.Parameters.Add("@codInterno", SqlDbType.Int).Value = produto.codInterno;
                        comm.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = produto.descricao;
                        comm.Parameters.Add("@Quantidade", SqlDbType.Real).Value = produto.quantidade;
                        comm.Parameters.Add("@Liquido", SqlDbType.Money).Value = produto.liquido;
                        comm.Parameters.Add("@TotalLiquido", SqlDbType.Money).Value = produto.totalLiquido;
                        comm.Parameters.Add("@Custo", SqlDbType.Money).Value = produto.custo;
                        comm.Parameters.Add("@CobraCliente", SqlDbType.Bit).Value = produto.cobraCliente;
                        comm.Parameters.Add("@Unitario", SqlDbType.Money).Value = produto.unitario;
                        comm.Parameters.Add("@Total", SqlDbType.Money).Value = produto.total;
                        // Stores an empty string instead of NULL when no motive was given.
                        comm.Parameters.Add("@Motivo", SqlDbType.NVarChar).Value = (produto.motivo == null) ? "" : produto.motivo;
                        comm.ExecuteNonQuery();

                        // A nonzero code for entity 135 turns on the pickup list. A free "Locado"
                        // or "Garantia" line gets an OSProdutosRetirar row unless the OS type is
                        // V, A or S or the product is marked SemDevolução. The row is keyed by OS
                        // and product, so saving any line of that product inserts it or overwrites
                        // its quantity, prices and motive.
                        if (Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=135 And Unidade=" + unidadeEmp, false)) != 0)
                        {
                            if (!produto.cobraCliente)
                            {
                                if (produto.motivo.Equals("Locado") || produto.motivo.Equals("Garantia"))
                                {
                                    string tipoOS = Convert.ToString(Funcoes.Pesquisa("Tipo", "OSs", "Planílha=" + produto.planilha, false));
                                    bool sdev = Convert.ToBoolean(Funcoes.Pesquisa("SemDevolução", "Produtos", "CodProduto=" + produto.codProduto, false));
                                    if (tipoOS != "V" && tipoOS != "A" && tipoOS != "S" && !sdev)
                                    {
                                        if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "OSProdutosRetirar", "Planílha=" + produto.planilha + " And CodProduto=" + produto.codProduto, false)) == 0)
                                        {
                                            comm.CommandText = @"INSERT INTO OSProdutosRetirar (Planílha, CodProduto, Descrição, Quantidade, Unitário, Total, Entregue, Motivo)
                                                              VALUES (@Planilha, @CodProduto, @Descricao, @Quantidade, @Unitario, @Total, @Entregue, @Motivo) ";

                                            // The pickup row's changes go to a separate list,
                                            // which is written after the line's own log entries.
                                            logOsRetirar.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Insert, LogOsProdutos.TipoLog.ProdutoRetirar));

                                        }
                                        else
                                        {
                                            comm.CommandText = @"UPDATE OSProdutosRetirar
                                                              SET Quantidade = @Quantidade,
                                                                  Unitário = @Unitario,
                                                                  Total = @Total,
                                                                  Motivo = @Motivo
                                                              WHERE Planílha = @Planilha
                                                                AND CodProduto = @CodProduto ";

                                            logOsRetirar.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.ProdutoRetirar, LogOsProdutos.TipoCampo.Quantidade));
                                            logOsRetirar.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.ProdutoRetirar, LogOsProdutos.TipoCampo.Unitario));
                                            logOsRetirar.Add(LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Update, LogOsProdutos.TipoLog.ProdutoRetirar, LogOsProdutos.TipoCampo.Total));

                                        }
                                        comm.ExecuteNonQuery();
                                    }
                                }
                            }
                        }

                        // Rebuilds the OS product total as the sum of TotalLiquido over charged
                        // lines. An OS with no charged lines gets 0 through ISNULL. The OS number
                        // is part of the statement text.
                        comm.CommandText = @"UPDATE OSs
                                          SET TotalProdutos = ISNULL((SELECT SUM(TotalLiquido)
                                                                      FROM OSProdutos
                                                                      WHERE ISNULL(CobraCliente, 0) <> 0
                                                                        AND OSProdutos.Planílha = OSs.Planílha), 0)
                                          WHERE Planílha = " + produto.planilha;
                        comm.ExecuteNonQuery();

                        // The discount is gross minus net over charged lines. Example: Total 300
                        // and TotalLiquido 270 give Desconto 30. It must run after the line write
                        // so it includes the saved values.
                        comm.CommandText = @"UPDATE OSs
                                          SET Desconto = (ISNULL((SELECT SUM(Total)
                                                                  FROM OSProdutos
                                                                  WHERE ISNULL(CobraCliente, 0) <> 0
                                                                    AND OSProdutos.Planílha = OSs.Planílha), 0) -
                                                          ISNULL((SELECT SUM(TotalLiquido)
                                                                  FROM OSProdutos
                                                                  WHERE ISNULL(CobraCliente, 0) <> 0
                                                                    AND OSProdutos.Planílha = OSs.Planílha), 0))
                                          WHERE Planílha = " + produto.planilha;
                        comm.ExecuteNonQuery();

                        // The logs reuse the open command and connection, so they come last, after
                        // every statement that needs this command's text.
                        for (int i = 0; i < logOsProducts.Count; i++)
                        {
                            LogOsProdutos.GravaLogOsProdutos(comm, produto.planilha, produto.usuario, logOsProducts[i]);
                        }

                        for (int i = 0; i < logOsRetirar.Count; i++)
                        {
                            LogOsProdutos.GravaLogOsProdutos(comm, produto.planilha, produto.usuario, logOsRetirar[i]);
                        }
                    }
                }

                // Passes the OS's own technician and company, so the returned list carries the
                // technician stock and the unit's description choice.
                return ListaProdutosOS(produto.planilha, codTecnico, empresa);
            }
            catch (Exception ex)
            {
                // Any failure, including the check messages, reaches the caller as a plain
                // Exception with " - " and the source added to the message.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Deletes one line by CodInterno, then rebuilds the OS totals and logs the removal. It is
        /// refused after receivables or advance billing, and while the product has delivered or
        /// picked-up units. Returns the OS list without technician stock.
        /// </summary>
        public static List<OSProdutos> DeletarProdutosOS(OSProdutos produto)
        {
            try
            {
                int codCliente = Convert.ToInt32(Funcoes.Pesquisa("Cliente", "OSs", "Planílha=" + produto.planilha, false));
                int empresa = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "OSs", "Planílha=" + produto.planilha, false));
                int unidadeEmp = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + empresa, false));

                // Unlike the save checks, both entity 131 and entity 214 must be nonzero here. A
                // receivable then blocks the deletion whether or not the line is charged.
                if (Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=131 And Unidade=" + unidadeEmp, false)) != 0 && Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodEntidade=214 And Unidade=" + unidadeEmp, false)) != 0)
                {
                    bool haRecebimento = false;

                    if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceber", "Planílha=" + produto.planilha, false)) != 0)
                    {
                        haRecebimento = true;
                    }

                    if (!haRecebimento)
                    {
                        if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "ContasReceberAgrupadas", "Planílha=" + produto.planilha, false)) != 0)
                        {
                            haRecebimento = true;
                        }
                    }

                    if (haRecebimento)
                    {
                        throw new Exception("Não é possível esta operação após o contas a receber gerado!");
                    }
                }

                // An OS with advance billing blocks deletion of any line.
                if (Convert.ToInt32(Funcoes.Pesquisa("PlanílhaAntecipação", "OSs", "Planílha=" + produto.planilha, false)) != 0)
                {
                    throw new Exception("Não é possível esta operação após gerar o contas a receber ou NF de antecipação!");
                }

                //Não deleta se tiver entregue
                int jaEntregue = Convert.ToInt32(Funcoes.Pesquisa("Entregue", "OSProdutos", "CodProduto=" + produto.codProduto + " And Planílha=" + produto.planilha, false));
                // This lookup, and the delivered lookup before it, filter by product and OS rather
                // than by line. A row of the same product on another line can therefore block the
                // deletion.
                int jaRetirado = Convert.ToInt32(Funcoes.Pesquisa("Entregue", "OSProdutosRetirar", "CodProduto=" + produto.codProduto + " And Planílha=" + produto.planilha, false));

                if (jaEntregue > 0)
                {
                    throw new Exception("Existem itens entregues deste produto! Não é possível eliminar da OS!");
                }
                else if (jaRetirado > 0)
                {
                    throw new Exception("Existem itens retirados deste produto! Não é possível eliminar da OS!");
                }

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    // The delete log carries only the quantity. No other snapshot field is filled.
                    Models.V2.LogOsProdutos.OSProdServ osProdServ = new LogOsProdutos.OSProdServ()
                    {
                        quantidade = Convert.ToDouble(produto.quantidade),
                    };

                    string logOsProdutos = LogOsProdutos.GeraLogOsProdutos(osProdServ, LogOsProdutos.TipoEvento.Delete, LogOsProdutos.TipoLog.Produto);

                    conn.Open();
                    using (SqlCommand comm = new SqlCommand())
                    {
                        // The filter is CodInterno alone, written into the text. The OS number
                        // does not take part in it.
                        comm.CommandText = @"DELETE FROM OSProdutos
                                          WHERE CodInterno = " + produto.codInterno;
                        comm.Connection = conn;
                        comm.ExecuteNonQuery();

                        // The totals are rebuilt after the delete, so the removed line no longer
                        // counts.
                        comm.CommandText = @"UPDATE OSs
                                          SET TotalProdutos = ISNULL((SELECT SUM(TotalLiquido)
                                                                      FROM OSProdutos
                                                                      WHERE ISNULL(CobraCliente, 0) <> 0
                                                                        AND OSProdutos.Planílha = OSs.Planílha), 0)
                                          WHERE Planílha = " + produto.planilha;
                        comm.ExecuteNonQuery();

                        comm.CommandText = @"UPDATE OSs
                                          SET Desconto = (ISNULL((SELECT SUM(Total)
                                                                  FROM OSProdutos
                                                                  WHERE ISNULL(CobraCliente, 0) <> 0
                                                                    AND OSProdutos.Planílha = OSs.Planílha), 0) -
                                                          ISNULL((SELECT SUM(TotalLiquido)
                                                                  FROM OSProdutos
                                                                  WHERE ISNULL(CobraCliente, 0) <> 0
                                                                    AND OSProdutos.Planílha = OSs.Planílha), 0))
                                          WHERE Planílha = " + produto.planilha;
                        comm.ExecuteNonQuery();

                        // The log is written last, through the same command.
                        LogOsProdutos.GravaLogOsProdutos(comm, produto.planilha, produto.usuario, logOsProdutos);
                    }
                }

                // Passes no technician or company, so no EstoqueTec column is read and company 0
                // is used for the description choice.
                return ListaProdutosOS(produto.planilha);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        public static double BuscaPrecoProduto(int codProduto, int conciliadora)
        {
            try
            {
                object precoProd = Funcoes.Pesquisa("Preço", "LocalizaProdutos", "CodProduto=" + codProduto + " And TipoEstoque=1 And CodEmpresa=" + conciliadora, false);

                double preco = Convert.ToDouble(precoProd);

                return preco;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the stock type linked to the technician in TiposEstoque, or 1 when there is
        /// none. The callers use the value as TipoEstoque in stock queries.
        /// </summary>
        public static int ConsultaEstoqueTecnico(int codTecnico)
        {
            try
            {
                using (SqlCommand comm = new SqlCommand())
                {
                    using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                    {
                        conn.Open();

                        comm.CommandText = "SELECT TOP 1 CodEstoque FROM TiposEstoque WHERE Técnico = @CodTecnico";
                        comm.Connection = conn;
                        comm.Parameters.Add("@CodTecnico", SqlDbType.Int).Value = codTecnico;

                        using (SqlDataReader dr = comm.ExecuteReader())
                        {
                            // The default of 1 is the stock type the other queries also use when
                            // technician control is off.
                            int tipoEstoque = 1;

                            if (dr.Read())
                            {
                                tipoEstoque = Convert.ToInt32(Funcoes.DbNull(dr, "CodEstoque"));
                            }

                            return tipoEstoque;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Searches the catalog for products to add to an OS. It builds a WHERE filter from free
        /// text or one product code and the unit's rules. The query comes from
        /// GeraSQLConsultaGeral, then price fallback, price table and technician stock are applied
        /// per product. Products without stock can be hidden through a unit setting.
        /// </summary>
        public static List<OSProdutos> BuscaProdutoExecutaOS(string filtro, int empresa, int codTabela, int codTecnico, int codCliente = 0, int codUnidade = 0, string usuario = "", int codProduto = 0)
        {
            try
            {
                bool ctrlMobileDescAlterMobile = false;
                bool ctrlMobileAdmOcultarEstZero = false;

                // Both unit settings stay false when no unit is given, so no alternative
                // description is used and nothing is hidden.
                if (codUnidade > 0)
                {
                    ctrlMobileDescAlterMobile = Funcoes.Pesquisa("ISNULL(UsaDescAlterMobile, 0)", "Unidades", "CodUnidade = " + codUnidade, false).DefaultBoolean();
                    ctrlMobileAdmOcultarEstZero = Funcoes.Pesquisa("ISNULL(OSsOcultarProdEstZero, 0)", "Unidades", "CodUnidade = " + codUnidade, false).DefaultBoolean();
                }

                // A product code replaces any text filter with an exact match.
                if (codProduto > 0)
                {
                    filtro = string.Format("Produtos.CodProduto = {0}", codProduto);
                }
                else
                {
                    // Single quotes are doubled so the text can sit inside the SQL literals.
                    // Example: d'agua becomes d''agua. A null or empty filter gives LIKE '%%',
                    // which matches every product.
                    string filtroSql = (filtro ?? string.Empty).Replace("'", "''");
                    // The same text is matched in description, code, barcode, maker code and maker
                    // model. Description, barcode and alternative description use a case- and
                    // accent-insensitive collation. The alternative description takes part only
                    // when the unit enables it.
                    filtro = string.Format(
                        @"(
                            Produtos.Descriçao COLLATE Latin1_General_CI_AI LIKE '%{0}%'
                            OR Produtos.CodProduto LIKE '%{1}%'
                            OR Produtos.CodigoBarras COLLATE Latin1_General_CI_AI LIKE '%{2}%'
                            {3}
                            OR Produtos.CodFabricante LIKE '%{4}%'
                            OR Produtos.ModeloFabricante LIKE '%{5}%'
                        )",
                        filtroSql,
                        filtroSql,
                        filtroSql,
                        ctrlMobileDescAlterMobile ? string.Format("OR Produtos.DescrAlternativa COLLATE Latin1_General_CI_AI LIKE '%{0}%'", filtroSql) : string.Empty,
                        filtroSql,
                        filtroSql
                    );
                }

                // Keeps products of this unit or of unit 0 and drops products whose
                // UnidadesExcessões lists the unit. Example: unit 5 is dropped when the text
                // contains ";5;". When the hide setting is on, the SQL also requires positive
                // stock.
                filtro += string.Format(@"
                        AND(Produtos.CodUnidade ={0} OR Produtos.CodUnidade = 0) 
                        AND(CHARINDEX(';' + CAST({1} AS NVARCHAR(4))+';', UnidadesExcessões) = 0 OR UnidadesExcessões IS NULL)
                        {2}",
                    codUnidade,
                    codUnidade,
                    ctrlMobileAdmOcultarEstZero ? "AND LocalizaProdutos.Estoque > 0" : ""
                );

                List<OSProdutos> prodInicial = new List<OSProdutos>();
                List<OSProdutos> lProdutos = new List<OSProdutos>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand())
                    {
                        // With no price table given, the client's linked table is used, and 0 when
                        // the client has none.
                        if (codTabela == 0 && codCliente != 0)
                        {
                            codTabela = Convert.ToInt32(Funcoes.Pesquisa("ISNULL(CodTabelaPreçosVinculada, 0)", "Clientes", "CodCliente=" + codCliente, false));
                        }

                        string EMPCONCILIADORAS = Funcoes.RetornaConciliadas(empresa);

                        string usuarioSql = (usuario ?? string.Empty).Replace("'", "''");
                        // Technician stock control and release are read for the employee. When a
                        // user name is given, the lookup also matches the Usuário column.
                        bool ctrlTec = Convert.ToInt16(Funcoes.Pesquisa("MobileCtrlEstTec", "Senhas", string.Format("Funcionário={0}", codTecnico) + (usuario != "" ? string.Format("AND Usuário = '{0}'", usuarioSql) : ""), false)) != 0;
                        bool libTec = Convert.ToInt16(Funcoes.Pesquisa("MobileLibEstTec ", "Senhas", string.Format("Funcionário={0}", codTecnico) + (usuario != "" ? string.Format("AND Usuário = '{0}'", usuarioSql) : ""), false)) != 0;

                        OSProdutos consulta = new OSProdutos();
                        // A code of exactly -1 for entity 194 in the unit sets the hide-zero-price
                        // option on the query builder.
                        consulta.ocultarProdutoPrecoZero = Convert.ToInt16(Funcoes.Pesquisa("Codigo", "DadosEntidades", string.Format("CodEntidade = 194 AND Unidade = {0}", codUnidade), false)) == -1;

                        // The technician's stock type is used only under stock control, otherwise
                        // type 1. The rows come back sorted by description.
                        comm.CommandText = consulta.GeraSQLConsultaGeral(true, filtro, codUnidade, EMPCONCILIADORAS, Funcoes.retornaEmpresaConcilidora(empresa), codTabela, false, true, ctrlTec ? ConsultaEstoqueTecnico(codTecnico) : 1, ctrlTec, libTec, false) + " ORDER BY Produtos.Descriçao ";

                        // The generated text reads the price table through this parameter.
                        comm.Parameters.Add("@codTabela", SqlDbType.Int).Value = codTabela;
                        comm.Connection = conn;

                        using (SqlDataReader dr = comm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                OSProdutos osprod = new OSProdutos();
                                osprod.codProduto = Convert.ToInt32(Funcoes.DbNull(dr, "CodProduto"));
                                // The alternative description is used only when the unit enables
                                // it and the product has non-blank text. Otherwise the regular
                                // description is used.
                                osprod.descricao = ctrlMobileDescAlterMobile && !string.IsNullOrWhiteSpace(Convert.ToString(Funcoes.DbNull(dr, "DescrAlternativa"))) ? Convert.ToString(Funcoes.DbNull(dr, "DescrAlternativa")) : Convert.ToString(Funcoes.DbNull(dr, "Descriçao"));
                                osprod.codFabricante = Convert.ToString(Funcoes.DbNull(dr, "CodFabricante"));
                                osprod.marca = Convert.ToString(Funcoes.DbNull(dr, "Marca"));
                                osprod.forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(dr, "CobraLocado"));
                                // cobraLocado is always set to true, while forcaCobraLocado
                                // carries the product's own CobraLocado flag.
                                osprod.cobraLocado = true;
                                osprod.pontos = Convert.ToDecimal(Funcoes.DbNull(dr, "Pontos"));
                                osprod.custo = Convert.ToDecimal(Funcoes.DbNull(dr, "CustoGerencial"));
                                osprod.preco = Convert.ToDecimal(Funcoes.DbNull(dr, "PreçoVenda"));

                                // A zero sale price falls back to the stock-type-1 price at the
                                // company, keeping its cents.
                                if (osprod.preco == 0)
                                {
                                    // This lookup uses the parameter-array form of
                                    // Funcoes.Pesquisa rather than a text condition.
                                    SqlParameter[] parameters = 
                                    {
                                        new SqlParameter("@CodProduto", osprod.codProduto),
                                        new SqlParameter("@CodEmpresa", empresa),
                                        new SqlParameter("@TipoEstoque", 1)
                                    };

                                    osprod.preco = Convert.ToDecimal(Funcoes.Pesquisa("Preço", "LocalizaProdutos", parameters, false));
                                }

                                osprod.quantidade = Convert.ToDecimal(Funcoes.DbNull(dr, "Quantidade"));

                                // Under both technician control and release, the stock the query
                                // returned is also exposed as estoqueTec.
                                if (ctrlTec && libTec)
                                {
                                    osprod.estoqueTec = osprod.quantidade;
                                }

                                osprod.grupoOrcamento = Convert.ToString(Funcoes.DbNull(dr, "GrupoOrçamento"));

                                // precoVenda is copied after this call, so it takes whatever preco
                                // holds once the table step has run.
                                if (!codTabela.Equals(0))
                                {
                                    osprod.BuscaPrecoTabela(codTabela);
                                }

                                osprod.precoVenda = osprod.preco;

                                prodInicial.Add(osprod);
                            }
                        }

                        // Applies the same hide rule in memory as well: only products with
                        // quantidade above 0 are kept.
                        if (ctrlMobileAdmOcultarEstZero)
                        {
                            foreach (OSProdutos item in prodInicial)
                            {
                                if (item.quantidade > 0)
                                {
                                    lProdutos.Add(item);
                                }
                            }
                        }
                        else
                        {
                            lProdutos.AddRange(prodInicial);
                        }
                    }
                }

                return lProdutos;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Copies the line's data into a new object and fills its tracking fields from the first
        /// ProdutosRastreioMobile row for the same order, product and pickup flag. Codes already in
        /// use are skipped by listing them in whereRastreio. With no match,
        /// codInternoRastreabilidade and codRastreabilidade keep their defaults. A malformed list
        /// throws ArgumentException from ParametrosRastreio before any query runs.
        /// </summary>
        public static OSProdutos VerificarProdutoRastreio(OSProdutos produto, string whereRastreio, bool produtoAretirar = false)
        {

            OSProdutos produtoRastreio = new OSProdutos
            {
                codProduto = produto.codProduto,
                descricao = produto.descricao,
                produto = produto.descricao,
                motivo = produto.motivo,
                quantidade = produto.quantidade,
                entregue = produto.entregue,
                unitario = produto.unitario,
                planilha = produto.planilha,
                controlaRastreabilidade = produto.controlaRastreabilidade,
                codOrdem = produto.codOrdem,
                produtoARetirar = produtoAretirar
            };

            // When whereRastreio is empty, the NOT IN filter is left out. The ProdutoARetirar
            // filter always applies.
            List<SqlParameter> parametrosRastreio = string.IsNullOrEmpty(whereRastreio) ? new List<SqlParameter>() : ParametrosRastreio(whereRastreio);
            // Joins the generated names for the IN list. Example: three codes give "@Rastreio0,
            // @Rastreio1, @Rastreio2".
            string listaRastreio = string.Join(", ", parametrosRastreio.Select(p => p.ParameterName));

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                // The codes never enter the SQL text; only the parameter names do.
                using (SqlCommand comm = new SqlCommand($@" SELECT TOP 1
	                                                                CodInterno, CodRastreio
                                                                FROM
	                                                                ProdutosRastreioMobile
                                                                WHERE CodOrdem = @CodOrdem AND CodProduto = @CodProduto AND ProdutoARetirar = @ProdutoARetirar {(string.IsNullOrEmpty(whereRastreio) ? string.Empty : $"AND CodRastreio NOT IN ({listaRastreio})")} ", conn))
                {
                    // The list parameters are added before the fixed ones. @ProdutoARetirar is
                    // always added.
                    comm.Parameters.AddRange(parametrosRastreio.ToArray());
                    comm.Parameters.Add("@CodOrdem", SqlDbType.Int).Value = produto.codOrdem;
                    comm.Parameters.Add("@CodProduto", SqlDbType.Int).Value = produto.codProduto;
                    comm.Parameters.Add("@ProdutoARetirar", SqlDbType.Bit).Value = produtoAretirar;

                    using (SqlDataReader dr = comm.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            // The tracking code is stored as read, without the conversion the
                            // listing applies.
                            produtoRastreio.codInternoRastreabilidade = Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"));
                            produtoRastreio.codRastreabilidade = Convert.ToString(Funcoes.DbNull(dr, "CodRastreio"));
                        }
                    }
                }
            }

            return produtoRastreio;
        }

        private static List<SqlParameter> ParametrosRastreio(string lista)
        {
            List<SqlParameter> parametros = new List<SqlParameter>();
            int i = 0;

            while (i < lista.Length)
            {
                while (i < lista.Length && char.IsWhiteSpace(lista[i])) i++;
                // Trailing whitespace ends the parse, so an input of only blanks reaches the
                // empty-list check and throws.
                if (i >= lista.Length) break;

                // The name uses the current count, so names run 0, 1, 2 with no gaps.
                string nome = "@Rastreio" + parametros.Count;

                // An N before a quote marks a Unicode literal and is skipped. An N with no quote
                // after it is read as an unquoted token, fails both number parses and throws.
                if ((lista[i] == 'N' || lista[i] == 'n') && i + 1 < lista.Length && lista[i + 1] == '\'') i++;

                if (lista[i] == '\'')
                {
                    StringBuilder valor = new StringBuilder();
                    i++;
                    while (true)
                    {
                        // A quote that is never closed throws instead of reading past the end.
                        if (i >= lista.Length) throw new ArgumentException("Lista de rastreio inválida.");
                        if (lista[i] == '\'')
                        {
                            // Two quotes in a row inside a quoted value stand for one quote
                            // character.
                            if (i + 1 < lista.Length && lista[i + 1] == '\'')
                            {
                                valor.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        valor.Append(lista[i]);
                        i++;
                    }
                    parametros.Add(new SqlParameter(nome, SqlDbType.NVarChar) { Value = valor.ToString() });
                }
                else
                {
                    // An unquoted token runs up to the next comma or whitespace. With two commas
                    // in a row the token is empty, fails parsing and throws.
                    int inicio = i;
                    while (i < lista.Length && lista[i] != ',' && !char.IsWhiteSpace(lista[i])) i++;
                    string token = lista.Substring(inicio, i - inicio);

                    long numero;
                    decimal numeroDecimal;
                    // Integers are tried first and become BigInt. Only a value with a decimal
                    // point falls through to Decimal, such as 2.50. Thousands separators and
                    // exponents are rejected, and the invariant culture makes the dot the only
                    // decimal mark.
                    if (long.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out numero))
                        parametros.Add(new SqlParameter(nome, SqlDbType.BigInt) { Value = numero });
                    else if (decimal.TryParse(token, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out numeroDecimal))
                        parametros.Add(new SqlParameter(nome, SqlDbType.Decimal) { Value = numeroDecimal });
                    else
                        throw new ArgumentException("Lista de rastreio inválida.");
                }

                while (i < lista.Length && char.IsWhiteSpace(lista[i])) i++;
                // After an item only a comma or the end may follow. Example: "1 2" throws, while a
                // trailing comma in "1," ends the loop with one parameter.
                if (i < lista.Length)
                {
                    if (lista[i] != ',') throw new ArgumentException("Lista de rastreio inválida.");
                    i++;
                }
            }

            // A list with no items is rejected, because the IN clause needs at least one value.
            if (parametros.Count == 0) throw new ArgumentException("Lista de rastreio inválida.");

            return parametros;
        }
    }
}
