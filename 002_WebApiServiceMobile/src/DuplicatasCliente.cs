/*
 * Reads a customer's receivables (duplicatas) from SQL Server and turns each row into a
 * DuplicatasCliente object for the portal. For each row it decides whether the row is shown,
 * whether it counts as registered, whether a typeable line is produced and whether card payment is
 * offered. ListarDuplicatas and BuscarDuplicatas run nearly the same query and row logic.
 * BuscarDuplicatas also filters by a situation keyword and by the assessoria setting, fills Pix
 * data and a card status, and sorts by that status; before querying, it calls
 * AtualizarConfiguracoesBancoPortal, which adds a column its SQL reads. BuscarDuplicataPix
 * separately fetches bank credentials for one receivable, and each query opens its own connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.PortalDoCliente;
using MyApp;
using WebApiServiceMobile.Models.Util;
using FluorineFx;
using Newtonsoft.Json;
using WebApiServiceMobile.Models;

/// <summary>
/// FluorineFx's RemotingService attribute exposes this class as a remoting service, so its public
/// methods and public fields form what remote callers see.
/// </summary>
[RemotingService]
public class DuplicatasCliente
{
    public int codInterno;
    public string empresa;
    public int cliente;
    public DateTime dataEmissao;
    public DateTime dataPagamento;
    public int formaPagamento;

    public string numero;
    public DateTime vencimento;
    /// <summary>
    /// Face value of the receivable as stored in ValorDuplicata; unlike saldo, no interest is
    /// added.
    /// </summary>
    public decimal valorDuplicata;
    public decimal valorPago;
    /// <summary>
    /// Open balance plus JurosBoleto when the stored balance is positive, otherwise 0; see the row
    /// mapping for the worked example.
    /// </summary>
    public decimal saldo;
    public int planilha;
    public string usuario;
    public string nossoNumero;
    public string nomeFormaPagto;
    /// <summary>
    /// Days from the due date to the database server's current date, from SQL DATEDIFF; it is
    /// negative for future due dates, so a row due tomorrow gets -1.
    /// </summary>
    public int atraso;
    public int codBanco;
    /// <summary>
    /// Set per row from the bank code, the payment-form and bank settings, and the due date
    /// relative to today; it drives whether the stored or computed typeable line is used.
    /// </summary>
    public bool registrado;
    public string credencial;
    public string linhaDigitavel;
    /// <summary>
    /// True when the bank code, formatted to width 3, is in Boleto.bancosSuportados.
    /// </summary>
    public bool habilitaImpressao;
    public string eventosDuplicata;
    public bool impresso;
    public bool dupProtestada;
    public string pixUrl;

    public string linkBoleto;

    public string idInBoleto;
    public bool vExibeOriginal;
    /// <summary>
    /// Only BuscarDuplicatas fills this, with one of "paga", "venceHoje", "vencida" or "em Aberto";
    /// those four values are the keys of its sort table.
    /// </summary>
    public string situacao;

    public string pedidoNumeroPJ;
    /// <summary>
    /// Result of Boleto.RetornaValorAtualizado, fed with saldo (which already includes
    /// JurosBoleto), the customer's unit, the TaxaBoletos flag and the bank Tarifa.
    /// </summary>
    public decimal valorAtualizado;
    public bool permiteCartaoCredito;

    public DuplicatasCliente()
    {

    }

    /// <summary>
    /// Returns the customer's visible receivables, newest due date first as ordered by the SQL. The
    /// date bounds are optional, and somenteDuplicatasPendentes limits the result to rows with a
    /// positive balance. Rows paid by card through the portal and rows whose payment form is
    /// excluded for the customer's unit never appear.
    /// </summary>
    public List<DuplicatasCliente> ListarDuplicatas(int codCliente, DateTime? dataInicial, DateTime? dataFinal, bool somenteDuplicatasPendentes)
    {
        try
        {
            List<DuplicatasCliente> retorno = new List<DuplicatasCliente>();

            // The customer's unit selects the portal configuration and the card-payment settings
            // used for every row below.
            int unidadeCliente = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Clientes", $"CodCliente = {codCliente}", false));
            // Computed once per call and reused for every row; together with the list on the next
            // line it decides both row inclusion and permiteCartaoCredito.
            bool vPermitePagamentoCartao = PagamentoCartao.permitePagamentoCartaoPortal(unidadeCliente);
            List<int> unidadeFormaPagamentoCartao = PagamentoCartao.possuiFormaPagamentoCartaoUnidade(unidadeCliente);


            using (SqlConnection conBanco = new SqlConnection(Funcoes.ConnString(false)))
            {
                conBanco.Open();

                // When the unit's ConPor_BolEntradaConfirmada is true, only rows with
                // EntradaConfirmada set, or with Bloqueto 900 or 950, are kept. A missing setting
                // is read as FALSE through ISNULL.
                string filtroEntradaConfirmada = Convert.ToBoolean(Funcoes.Pesquisa("ISNULL(ConPor_BolEntradaConfirmada, 'FALSE')", "ConfiguracoesPortal", "Uni_Codigo = (SELECT Unidade FROM Clientes WHERE CodCliente = " + codCliente + ")", false))
                    ? "AND (EntradaConfirmada IS NOT NULL OR f.Bloqueto = 900 OR f.Bloqueto = 950) "
                    : "";


                // Each BancosEmpresa row matching the receivable's payment form and company joins
                // in, so more than one match yields more than one row. When TempoExibirPortal is
                // nonzero, only receivables due on or after today minus that many days pass.
                // Otherwise the comparison is against an empty string and the window does not
                // restrict.
                using (SqlCommand command = new SqlCommand($@"
                    SELECT 
                        c.CodInterno, c.Cliente, c.Número, c.DataEmissão, c.Vencimento, f.FormaPagto, c.ValorDuplicata, c.IDUnicoPJ,
                        ISNULL(c.NossoNumero,'') NossoNumero, ISNULL(f.Bloqueto,'') Bloqueto, c.Saldo, ISNULL(c.JurosBoleto,0) as JurosBoleto, 
                        DATEDIFF(day,Vencimento,GETDATE()) as Atraso, c.saldo,c.Assessoria, BancosEmpresa.Tarifa, cli.TaxaBoletos, cli.Unidade, 
                        c.Empresa, ISNULL(c.BoletoProtestado,'FALSE') BoletoProtestado, c.BoletoLinhaDigitavel, c.IdInBoleto, c.LinkBoleto, 
                        cp.ConPor_BolExibeOriginal,  cp.ConfigPortalVisualizaFaturaCartaoVencida,
                        ISNULL(fpna.CodFormaPagto,0) FormPagNaoAtualiza, c.Debito ValorPago, c.DataPagamento,
                        (SELECT TOP 1 ISNULL(Be.NãoAtualizaPortal,0) FROM BANCOSEMPRESA BE WHERE BE.Empresa=C.Empresa AND BE.CodBanco=f.Bloqueto AND C.FormaPagamento = BE.FormaPagamento) AS NaoAtualizaPortal
                    FROM ContasReceber c 
                    INNER JOIN Clientes cli ON (cli.CodCliente = c.Cliente)
                    INNER JOIN FormasPagto f ON (c.FormaPagamento = f.CodFormaPagto) 
				    LEFT JOIN BancosEmpresa ON BancosEmpresa.FormaPagamento =  c.FormaPagamento AND c.Empresa = BancosEmpresa.Empresa
                    LEFT JOIN PagamentoCartaoPortal pcp ON (pcp.CodDuplicata = c.CodInterno)
                    LEFT JOIN ConfiguracoesPortal cp ON (cli.Unidade = cp.Uni_Codigo)
                    LEFT JOIN ConfiguracoesPortalFormasPagtoNaoAtualiza fpna ON (fpna.Unidade = cli.Unidade AND fpna.CodFormaPagto = f.CodFormaPagto)
                    WHERE pcp.CodDuplicata IS NULL
                        {(somenteDuplicatasPendentes ? "AND c.Saldo > 0.00" : "")}   
                        {(dataInicial != null ? "AND c.Vencimento >= @dataInicial" : "")}
                        {(dataFinal != null ? "AND c.Vencimento <= @dataFinal" : "")}
                    AND  c.FormaPagamento NOT IN (SELECT cpfp.CodFormaPagto from ConfiguracoesPortalFormasPagto cpfp WHERE cpfp.Unidade = cli.Unidade)
                    AND CONVERT(VARCHAR(10), c.Vencimento ,112) >= CASE WHEN BancosEmpresa.TempoExibirPortal <> 0
									                                    THEN GETDATE() - BancosEmpresa.TempoExibirPortal
									                                    ELSE ''
								                                    END
                    AND Cliente = @Cliente  {filtroEntradaConfirmada}
                    ORDER BY c.Vencimento Desc", conBanco))
                {
                    // The timeout is 300 seconds, because the query joins several tables and runs
                    // subqueries per row.
                    command.CommandTimeout = 300;
                    command.Parameters.AddWithValue("@Cliente", codCliente);
                    // Both date parameters are always added; the SQL only refers to them when the
                    // matching clause was put into the text above.
                    command.Parameters.AddWithValue("@dataInicial", Funcoes.truncarData(dataInicial));
                    command.Parameters.AddWithValue("@dataFinal", Funcoes.truncarData(dataFinal, false));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Because && binds tighter than ||, a row is kept when card
                                // payment is enabled and its Empresa is in the unit's card list,
                                // or when it has both a NossoNumero and a non-blank Bloqueto.
                                if ((vPermitePagamentoCartao && unidadeFormaPagamentoCartao.IndexOf(Convert.ToInt32(reader["Empresa"])) > -1 ||
                                     !string.IsNullOrEmpty(Funcoes.DbNull(reader, "NossoNumero").ToString()) &&
                                     !string.IsNullOrEmpty(Funcoes.DbNull(reader, "Bloqueto").ToString().Trim())))
                                {
                                    DuplicatasCliente duplicata = new DuplicatasCliente();
                                    duplicata.codInterno = Convert.ToInt32(reader["CodInterno"]);
                                    duplicata.numero = Convert.ToString(Funcoes.DbNull(reader, "Número"));
                                    duplicata.dataEmissao = Convert.ToDateTime(Funcoes.DbNull(reader, "DataEmissão"));
                                    duplicata.dataPagamento = Convert.ToDateTime(Funcoes.DbNull(reader, "DataPagamento"));
                                    duplicata.vencimento = Convert.ToDateTime(Funcoes.DbNull(reader, "Vencimento"));
                                    duplicata.nomeFormaPagto = Convert.ToString(Funcoes.DbNull(reader, "FormaPagto"));
                                    duplicata.valorDuplicata = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorDuplicata"));
                                    duplicata.valorPago = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorPago"));
                                    // Example: a receivable due two days before the server date
                                    // gives 2, and one due tomorrow gives -1.
                                    duplicata.atraso = Convert.ToInt32(Funcoes.DbNull(reader, "Atraso"));
                                    // Interest is added only to an open balance. Saldo 100.00 with
                                    // JurosBoleto 2.50 gives 102.50, while Saldo 0 or below gives
                                    // 0 whatever the interest.
                                    duplicata.saldo = Convert.ToDecimal(Funcoes.DbNull(reader, "Saldo")) > 0 ? Convert.ToDecimal(Funcoes.DbNull(reader, "Saldo")) + Convert.ToDecimal(Funcoes.DbNull(reader, "JurosBoleto")) : 0;
                                    duplicata.nossoNumero = Convert.ToString(Funcoes.DbNull(reader, "NossoNumero")).Trim();
                                    // A blank Bloqueto becomes bank code 0, which matches none of
                                    // the bank checks below.
                                    duplicata.codBanco = string.IsNullOrEmpty(Funcoes.DbNull(reader, "Bloqueto").ToString().Trim()) ? 0 : Convert.ToInt32(Funcoes.DbNull(reader, "Bloqueto"));
                                    duplicata.cliente = Convert.ToInt32(Funcoes.DbNull(reader, "Cliente"));
                                    // Counts as protested when either the Assessoria flag or
                                    // BoletoProtestado is true.
                                    duplicata.dupProtestada = Convert.ToBoolean(Funcoes.DbNull(reader, "Assessoria")) || Convert.ToBoolean(Funcoes.DbNull(reader, "BoletoProtestado"));
                                    // Starts as true for bank 900 unconditionally. For the listed
                                    // banks it is true only when the payment form has no entry in
                                    // ConfiguracoesPortalFormasPagtoNaoAtualiza for the unit
                                    // (FormPagNaoAtualiza 0) and the bank's NaoAtualizaPortal flag
                                    // is true. Any other code starts false, and later steps can
                                    // only keep or clear it.
                                    duplicata.registrado = (Convert.ToInt32(Funcoes.DbNull(reader, "FormPagNaoAtualiza")) <= 0 && ((
                                                          duplicata.codBanco == 104 || //CAIXA ECONOMICA FEDERAL
                                                          duplicata.codBanco == 341 || //ITAU
                                                          duplicata.codBanco == 748 || //CREDISIS
                                                          duplicata.codBanco == 237 || //BRADESCO
                                                          duplicata.codBanco == 033 || //SANTANDER
                                                          duplicata.codBanco == 756 || //SICOOB
                                                          duplicata.codBanco == 021    //BANESTES
                                                          ) && Convert.ToBoolean(Funcoes.DbNull(reader, "NaoAtualizaPortal")))) || duplicata.codBanco == 900;
                                    // The integer code is formatted to width 3 before the lookup,
                                    // so code 33 is checked in three-character form.
                                    duplicata.habilitaImpressao = Boleto.bancosSuportados.Contains(Funcoes.PadLeft(duplicata.codBanco, 3));
                                    duplicata.vExibeOriginal = Convert.ToBoolean(Funcoes.DbNull(reader, "ConPor_BolExibeOriginal"));
                                    duplicata.idInBoleto = Convert.ToString(Funcoes.DbNull(reader, "IdInBoleto")).Trim();
                                    duplicata.linkBoleto = Convert.ToString(Funcoes.DbNull(reader, "LinkBoleto")).Trim();
                                    duplicata.pedidoNumeroPJ = Convert.ToString(Funcoes.DbNull(reader, "IDUnicoPJ")).Trim();
                                    duplicata.empresa = Convert.ToString(Funcoes.DbNull(reader, "Empresa"));
                                    // Same card test as the first half of the inclusion condition,
                                    // stored so the client can offer card payment.
                                    duplicata.permiteCartaoCredito = (vPermitePagamentoCartao && unidadeFormaPagamentoCartao.IndexOf(Convert.ToInt32(reader["Empresa"])) > -1);

                                    duplicata.valorAtualizado =
                                        Boleto.RetornaValorAtualizado(duplicata.vencimento,
                                            duplicata.saldo,
                                            reader["Unidade"].DefaultInt(),
                                            Convert.ToBoolean(Funcoes.DbNull(reader, "TaxaBoletos")),
                                            Convert.ToDecimal(Funcoes.DbNull(reader, "Tarifa")));

                                    //[12-03-2013] - Se boleto esta registrado permitir 2(dois) dias de atraso. Faz verificação pois skab salva o boleto 2(nois) dias antes do vencimento
                                    if (duplicata.nossoNumero != "" || duplicata.nossoNumero != string.Empty)
                                    {
                                        //[22/01/2014] - Calculo de atraso relativo ao registro no banco, caso cliente tenha realizado acordo, irá recalcular o boleto
                                        if (duplicata.vencimento.Date < DateTime.Now.Date && duplicata.vencimento.DayOfWeek == DayOfWeek.Sunday && duplicata.atraso <= 1)
                                            duplicata.registrado = false;
                                        else if (duplicata.vencimento.Date < DateTime.Now.Date && duplicata.vencimento.DayOfWeek == DayOfWeek.Saturday && duplicata.atraso <= 2)
                                            duplicata.registrado = false;
                                        else duplicata.registrado = (duplicata.registrado && duplicata.vencimento.Date < DateTime.Now.Date);

                                        // Bank 900 uses the typeable line stored in
                                        // BoletoLinhaDigitavel only while registered and an empty
                                        // string otherwise; every other bank gets a line computed
                                        // by Boleto.RetornaLinhaDigitavel. Because the steps above
                                        // clear registrado for any due date not before today, a
                                        // bank 900 row due today or later gets an empty line.
                                        duplicata.linhaDigitavel = (duplicata.codBanco == 900 && !duplicata.registrado)
                                                                   ? "" // nao gerar barras para faturas que nao estao registradas
                                                                   : (duplicata.codBanco == 900)
                                                                        ? Convert.ToString(Funcoes.DbNull(reader, "BoletoLinhaDigitavel")).Trim() // faturas de cartao de credito
                                                                        : new Boleto().RetornaLinhaDigitavel(duplicata.nossoNumero, codCliente, duplicata.codBanco);
                                    }
                                    else
                                    {
                                        // This branch drops the row when its due date is before
                                        // today, unless the bank code is 901 and the unit's
                                        // ConfigPortalVisualizaFaturaCartaoVencida is true.
                                        if (duplicata.vencimento < new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day) && ((duplicata.codBanco != 901) || (duplicata.codBanco == 901 && !Convert.ToBoolean(Funcoes.DbNull(reader, "ConfigPortalVisualizaFaturaCartaoVencida"))))) continue;
                                    }

                                    retorno.Add(duplicata);
                                }
                            }
                        }
                    }
                }
            }

            return retorno;
        }
        catch (Exception ex)
        {
            // An error naming ConfigPortalVisualizaFaturaCartaoVencida means that column is
            // absent. The migration is run and the whole listing is retried with the same
            // arguments.
            if (ex.Message.Contains("ConfigPortalVisualizaFaturaCartaoVencida"))
            {
                AtualizaBancoScripts.MigrationConfigPortalBanco();
                return ListarDuplicatas(codCliente, dataInicial, dataFinal, somenteDuplicatasPendentes);
            }

            // Any other failure is rethrown as a new Exception whose message is the source plus
            // the original message; the original exception is not attached as inner.
            throw new Exception(ex.Source + " - " + ex.Message);
        }
    }

    /// <summary>
    /// Reads the unit's ConPor_BolEntradaConfirmada setting for the customer, returning false when
    /// the unit has no ConfiguracoesPortal row. Errors are logged and rethrown unchanged.
    /// </summary>
    private bool FiltraEntradaConfirmada(int codigoCliente)
    {
        try
        {
            using (SqlConnection conBanco = new SqlConnection(Funcoes.ConnString(false)))
            {
                conBanco.Open();

                using (SqlCommand command = new SqlCommand(@"
                    SELECT ISNULL(ConPor_BolEntradaConfirmada, 'FALSE') EntradaConfirmada
                    FROM ConfiguracoesPortal
                    WHERE Uni_Codigo = (SELECT Unidade FROM Clientes WHERE CodCliente = @CodCliente)
                ", conBanco))
                {
                    command.Parameters.AddWithValue("@CodCliente", codigoCliente);

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Only the first row is read, because return ends the loop on its
                                // first pass.
                                return Convert.ToBoolean(Funcoes.DbNull(reader, "EntradaConfirmada"));
                            }
                        }
                    }
                }
            }
            return false;
        }
        catch (Exception ex)
        {

            // The log records the method and declaring type names; throw without an argument keeps
            // the original stack trace.
            LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw;
        }
    }

    /// <summary>
    /// Portal listing with a situation keyword instead of a pending flag. It adds the assessoria
    /// filter, Pix data and card status, and re-sorts the result so due-today rows come first. A
    /// null situacao throws NullReferenceException at ToLower, which is logged and rethrown.
    /// </summary>
    public List<DuplicatasCliente> BuscarDuplicatas(int codigoCliente, string situacao, DateTime? dataInicial, DateTime? dataFinal)
    {
        try
        {
            // Inicializa as colunas da tabela caso ela não exista
            AtualizarConfiguracoesBancoPortal();

            // Filled in SQL order, then re-sorted before returning.
            var retorno = new List<DuplicatasCliente>();

            List<SqlParameter> parametroConsulta = new List<SqlParameter>
            {
                new SqlParameter("@CodCliente", codigoCliente),
            };

            // Unlike ListarDuplicatas, the customer code here goes through a SqlParameter rather
            // than being written into the filter text.
            int unidadeCliente = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Clientes", parametroConsulta.ToArray(), false));

            bool vPermitePagamentoCartao = PagamentoCartao.permitePagamentoCartaoPortal(unidadeCliente);
            List<int> unidadeFormaPagamentoCartao = PagamentoCartao.possuiFormaPagamentoCartaoUnidade(unidadeCliente);

            string filtroEntradaConfirmada = FiltraEntradaConfirmada(codigoCliente)
                    ? "AND (EntradaConfirmada IS NOT NULL OR f.Bloqueto = 900 OR f.Bloqueto = 950) "
                    : string.Empty;

            situacao = situacao.ToLower(); // faz o tolower da situação antes de enviar para o case, desse jeito a gente só faz o trabalho de tratar/converter a string uma única vez.
            // "todas" adds no balance filter, "pagas" keeps rows with Saldo exactly 0.00, and any
            // other value, including unknown ones, keeps rows with a positive Saldo.
            string filtroSituacao = situacao.Equals("todas")
                ? string.Empty
                : situacao.Equals("pagas")
                    ? " And c.Saldo = 0.00 "
                    : " And c.Saldo > 0.00 ";

            using (SqlConnection conBanco = new SqlConnection(Funcoes.ConnString(false)))
            {
                conBanco.Open();

                // Besides the ListarDuplicatas conditions, this query hides receivables with
                // Assessoria set whenever the unit's ConfigBoletosAssessoria is 1; a 0 or NULL
                // setting shows them all. It also reads PixUrl and PixEmv.
                using (SqlCommand command = new SqlCommand($@"
                    SELECT 
                        c.CodInterno, c.Cliente, c.Número, c.DataEmissão, c.Vencimento, f.FormaPagto, c.ValorDuplicata, c.IDUnicoPJ,
                        ISNULL(c.NossoNumero,'') NossoNumero, ISNULL(f.Bloqueto,'') Bloqueto, c.Saldo, ISNULL(c.JurosBoleto,0) as JurosBoleto, 
                        DATEDIFF(day,Vencimento,GETDATE()) as Atraso, c.saldo,c.Assessoria, BancosEmpresa.Tarifa, cli.TaxaBoletos, cli.Unidade, 
                        c.Empresa, ISNULL(c.BoletoProtestado,'FALSE') BoletoProtestado, c.BoletoLinhaDigitavel, c.IdInBoleto, c.LinkBoleto, 
                        cp.ConPor_BolExibeOriginal,  cp.ConfigPortalVisualizaFaturaCartaoVencida,
                        ISNULL(fpna.CodFormaPagto,0) FormPagNaoAtualiza, c.Debito ValorPago, c.DataPagamento, c.PixUrl, c.PixEmv,
                        (SELECT TOP 1 ISNULL(Be.NãoAtualizaPortal,0) FROM BANCOSEMPRESA BE WHERE BE.Empresa=C.Empresa AND BE.CodBanco=f.Bloqueto AND C.FormaPagamento = BE.FormaPagamento) AS NaoAtualizaPortal
                    FROM ContasReceber c 
                    INNER JOIN Clientes cli ON (cli.CodCliente = c.Cliente)
                    INNER JOIN FormasPagto f ON (c.FormaPagamento = f.CodFormaPagto) 
				    LEFT JOIN BancosEmpresa ON BancosEmpresa.FormaPagamento =  c.FormaPagamento AND c.Empresa = BancosEmpresa.Empresa
                    LEFT JOIN PagamentoCartaoPortal pcp ON (pcp.CodDuplicata = c.CodInterno)
                    LEFT JOIN ConfiguracoesPortal cp ON (cli.Unidade = cp.Uni_Codigo)
                    LEFT JOIN ConfiguracoesPortalFormasPagtoNaoAtualiza fpna ON (fpna.Unidade = cli.Unidade AND fpna.CodFormaPagto = f.CodFormaPagto)
                    WHERE pcp.CodDuplicata IS NULL {filtroSituacao}   
                        {(dataInicial != null ? "AND c.Vencimento >= @DataInicial" : "")}
                        {(dataFinal != null ? "AND c.Vencimento <= @DataFinal" : "")}
                    AND  c.FormaPagamento NOT IN (SELECT cpfp.CodFormaPagto from ConfiguracoesPortalFormasPagto cpfp WHERE cpfp.Unidade = cli.Unidade)
                    AND CONVERT(VARCHAR(10), c.Vencimento ,112) >= CASE WHEN BancosEmpresa.TempoExibirPortal <> 0
									                                    THEN GETDATE() - BancosEmpresa.TempoExibirPortal
									                                    ELSE ''
								                                    END
                    {filtroEntradaConfirmada} AND Cliente = @Cliente
                    AND (cp.ConfigBoletosAssessoria = 0 OR cp.ConfigBoletosAssessoria IS NULL OR (cp.ConfigBoletosAssessoria = 1 AND ISNULL(c.Assessoria, 0) = 0))
                    ORDER BY c.Vencimento Desc", conBanco))
                {
                    // The timeout is 300 seconds, as in ListarDuplicatas; the date parameters are
                    // likewise always added and only used when their clause is present.
                    command.CommandTimeout = 300;
                    command.Parameters.AddWithValue("@Cliente", codigoCliente);
                    command.Parameters.AddWithValue("@DataInicial", Funcoes.truncarData(dataInicial));
                    command.Parameters.AddWithValue("@DataFinal", Funcoes.truncarData(dataFinal, false));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Same inclusion rule as ListarDuplicatas: card-enabled company,
                                // or both NossoNumero and Bloqueto present.
                                if ((vPermitePagamentoCartao && unidadeFormaPagamentoCartao.IndexOf(Convert.ToInt32(reader["Empresa"])) > -1 ||
                                     !string.IsNullOrEmpty(Funcoes.DbNull(reader, "NossoNumero").ToString()) &&
                                     !string.IsNullOrEmpty(Funcoes.DbNull(reader, "Bloqueto").ToString().Trim())))
                                {
                                    DuplicatasCliente duplicata = new DuplicatasCliente();
                                    duplicata.codInterno = Convert.ToInt32(reader["CodInterno"]);
                                    duplicata.numero = Convert.ToString(Funcoes.DbNull(reader, "Número"));
                                    duplicata.dataEmissao = Convert.ToDateTime(Funcoes.DbNull(reader, "DataEmissão"));
                                    duplicata.dataPagamento = Convert.ToDateTime(Funcoes.DbNull(reader, "DataPagamento"));
                                    duplicata.vencimento = Convert.ToDateTime(Funcoes.DbNull(reader, "Vencimento"));
                                    duplicata.nomeFormaPagto = Convert.ToString(Funcoes.DbNull(reader, "FormaPagto"));
                                    duplicata.valorDuplicata = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorDuplicata"));
                                    duplicata.valorPago = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorPago"));
                                    duplicata.atraso = Convert.ToInt32(Funcoes.DbNull(reader, "Atraso"));
                                    duplicata.saldo = Convert.ToDecimal(Funcoes.DbNull(reader, "Saldo")) > 0 ? Convert.ToDecimal(Funcoes.DbNull(reader, "Saldo")) + Convert.ToDecimal(Funcoes.DbNull(reader, "JurosBoleto")) : 0;
                                    duplicata.nossoNumero = Convert.ToString(Funcoes.DbNull(reader, "NossoNumero")).Trim();
                                    duplicata.codBanco = string.IsNullOrEmpty(Funcoes.DbNull(reader, "Bloqueto").ToString().Trim()) ? 0 : Convert.ToInt32(Funcoes.DbNull(reader, "Bloqueto"));
                                    duplicata.cliente = Convert.ToInt32(Funcoes.DbNull(reader, "Cliente"));
                                    duplicata.dupProtestada = Convert.ToBoolean(Funcoes.DbNull(reader, "Assessoria")) || Convert.ToBoolean(Funcoes.DbNull(reader, "BoletoProtestado"));
                                    duplicata.registrado = (Convert.ToInt32(Funcoes.DbNull(reader, "FormPagNaoAtualiza")) <= 0 && ((
                                                          duplicata.codBanco == 104 || //CAIXA ECONOMICA FEDERAL
                                                          duplicata.codBanco == 341 || //ITAU
                                                          duplicata.codBanco == 748 || //CREDISIS
                                                          duplicata.codBanco == 237 || //BRADESCO
                                                          duplicata.codBanco == 033 || //SANTANDER
                                                          duplicata.codBanco == 756 || //SICOOB
                                                          duplicata.codBanco == 021    //BANESTES
                                                          ) && Convert.ToBoolean(Funcoes.DbNull(reader, "NaoAtualizaPortal")))) || duplicata.codBanco == 900;
                                    duplicata.habilitaImpressao = Boleto.bancosSuportados.Contains(Funcoes.PadLeft(duplicata.codBanco, 3));
                                    duplicata.vExibeOriginal = Convert.ToBoolean(Funcoes.DbNull(reader, "ConPor_BolExibeOriginal"));
                                    // PixUrl is read with PixEmv's value passed as the default to
                                    // DefaultString, so the Pix field can carry either column.
                                    duplicata.pixUrl = Funcoes.DbNull(reader, "PixUrl").DefaultString(Funcoes.DbNull(reader, "PixEmv").DefaultString());
                                    duplicata.idInBoleto = Convert.ToString(Funcoes.DbNull(reader, "IdInBoleto")).Trim();
                                    duplicata.pixUrl = Funcoes.DbNull(reader, "PixUrl").DefaultString(Funcoes.DbNull(reader, "PixEmv").DefaultString());
                                    duplicata.linkBoleto = Convert.ToString(Funcoes.DbNull(reader, "LinkBoleto")).Trim();
                                    duplicata.pedidoNumeroPJ = Convert.ToString(Funcoes.DbNull(reader, "IDUnicoPJ")).Trim();
                                    duplicata.empresa = Convert.ToString(Funcoes.DbNull(reader, "Empresa"));
                                    duplicata.permiteCartaoCredito = (vPermitePagamentoCartao && unidadeFormaPagamentoCartao.IndexOf(Convert.ToInt32(reader["Empresa"])) > -1);

                                    // The card status set next is computed from the balance that
                                    // includes interest. Zero gives "paga", a due date of today
                                    // gives "venceHoje", an earlier date gives "vencida", and
                                    // anything else gives "em Aberto".
                                    duplicata.valorAtualizado =
                                        Boleto.RetornaValorAtualizado(duplicata.vencimento,
                                            duplicata.saldo,
                                            reader["Unidade"].DefaultInt(),
                                            Convert.ToBoolean(Funcoes.DbNull(reader, "TaxaBoletos")),
                                            Convert.ToDecimal(Funcoes.DbNull(reader, "Tarifa")));

                                    // situação apenas para os cards
                                    duplicata.situacao = (duplicata.saldo == 0.00M ? "paga" : duplicata.vencimento.Date == DateTime.Today.Date ? "venceHoje" : DateTime.Today > duplicata.vencimento ? "vencida" : "em Aberto");

                                    //[12-03-2013] - Se boleto esta registrado permitir 2(dois) dias de atraso. Faz verificação pois skab salva o boleto 2(nois) dias antes do vencimento
                                    if (duplicata.nossoNumero != "" || duplicata.nossoNumero != string.Empty)
                                    {
                                        //[22/01/2014] - Calculo de atraso relativo ao registro no banco, caso cliente tenha realizado acordo, irá recalcular o boleto
                                        if (duplicata.vencimento.Date < DateTime.Now.Date && duplicata.vencimento.DayOfWeek == DayOfWeek.Sunday && duplicata.atraso <= 1)
                                        {
                                            // Replaces the card status computed above for this
                                            // weekend case, matching the registrado change on the
                                            // next line.
                                            duplicata.situacao = "em Aberto"; // atualiza a situação, pois como o banco já aceitou o boleto ele vai ser debitado da conta do cliente
                                            duplicata.registrado = false;
                                        }
                                        else if (duplicata.vencimento.Date < DateTime.Now.Date && duplicata.vencimento.DayOfWeek == DayOfWeek.Saturday && duplicata.atraso <= 2)
                                        {
                                            duplicata.situacao = "em Aberto"; // atualiza a situação, pois como o banco já aceitou o boleto ele vai ser debitado da conta do cliente
                                            duplicata.registrado = false;
                                        }
                                        else duplicata.registrado = (duplicata.registrado && duplicata.vencimento.Date < DateTime.Now.Date);

                                        // Bank 950 can never be registered at this point, because
                                        // registrado starts true only for 900 and the listed
                                        // banks. So 950 rows always get an empty typeable line,
                                        // and unregistered 900 rows do too.
                                        duplicata.linhaDigitavel = ((duplicata.codBanco == 900 || duplicata.codBanco == 950) && !duplicata.registrado)
                                                                   ? string.Empty // nao gerar barras para faturas que nao estao registradas
                                                                   : (duplicata.codBanco == 900)
                                                                        ? Convert.ToString(Funcoes.DbNull(reader, "BoletoLinhaDigitavel")).Trim() // faturas de cartao de credito
                                                                        : new Boleto().RetornaLinhaDigitavel(duplicata.nossoNumero, codigoCliente, duplicata.codBanco);
                                    }
                                    else
                                    {
                                        // As in ListarDuplicatas, this branch drops past-due rows
                                        // unless the bank code is 901 and the unit allows viewing
                                        // overdue card invoices.
                                        if (duplicata.vencimento < new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day) && ((duplicata.codBanco != 901) || (duplicata.codBanco == 901 && !Convert.ToBoolean(Funcoes.DbNull(reader, "ConfigPortalVisualizaFaturaCartaoVencida"))))) continue;
                                    }

                                    retorno.Add(duplicata);
                                }
                            }
                        }
                    }
                }
            }


            // Every situacao assigned above is one of these four keys, so the lookup in the sort
            // finds a rank for every item. OrderBy is stable, so sorting by due date and then by
            // this rank yields "venceHoje", "vencida", "em Aberto", "paga", each group oldest due
            // date first. This ordering replaces the SQL's descending order.
            var situacaoOrder = new Dictionary<string, int>
            {
                { "venceHoje", 0 },
                { "vencida", 1 },
                { "em Aberto", 2 },
                { "paga", 3 }
            };

            // antes de retornar os dados ordena a lista pra facilitar no app
            return retorno.OrderBy(dup => dup.vencimento).OrderBy(dup => situacaoOrder[dup.situacao]).ToList();
        }
        catch (Exception ex)
        {
            // Logged with method and type name, then rethrown with the original stack.
            LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw;
        }
    }

    /// <summary>
    /// Bank data needed to issue a Pix charge for one receivable; the default value has null
    /// strings and codBanco 0.
    /// </summary>
    public struct BuscarDuplicataPixResult
    {
        public string iDUnicoPJ;
        public string credencial;
        public string chave;
        public int codBanco;
    }
    /// <summary>
    /// Looks up the receivable by CodInterno and returns its IDUnicoPJ with the Credencial, Chave
    /// and CodBanco of the BancosEmpresa row joined by payment form and company. When no receivable
    /// matches, the default struct is returned.
    /// </summary>
    public BuscarDuplicataPixResult BuscarDuplicataPix(int codInterno)
    {
        try
        {
            var retorno = new BuscarDuplicataPixResult();
            using (SqlConnection conBanco = new SqlConnection(Funcoes.ConnString(false)))
            {
                conBanco.Open();

                using (SqlCommand command = new SqlCommand(@"
                    SELECT BancosEmpresa.Credencial, BancosEmpresa.Chave, BancosEmpresa.CodBanco, c.IDUnicoPJ
                    FROM ContasReceber c 
                    INNER JOIN Clientes cli ON (cli.CodCliente = c.Cliente)
                    INNER JOIN FormasPagto f ON (c.FormaPagamento = f.CodFormaPagto) 
				    LEFT JOIN BancosEmpresa ON BancosEmpresa.FormaPagamento =  c.FormaPagamento AND c.Empresa = BancosEmpresa.Empresa
                    WHERE c.CodInterno = @CodInterno
                    ORDER BY c.Vencimento Desc", conBanco))
                {
                    command.CommandTimeout = 300;
                    command.Parameters.AddWithValue("@CodInterno", codInterno);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is used, even when several BancosEmpresa rows match.
                        if (reader.HasRows && reader.Read())
                        {
                            retorno.iDUnicoPJ = Convert.ToString(Funcoes.DbNull(reader, "IDUnicoPJ")).Trim();
                            // When no BancosEmpresa row joins, these columns are DBNull.
                            // Convert.ToString returns an empty string for the text fields, but
                            // Convert.ToInt32 on CodBanco throws, and the exception is logged and
                            // rethrown.
                            retorno.credencial = Convert.ToString(reader["Credencial"]);
                            retorno.chave = Convert.ToString(reader["Chave"]);
                            retorno.codBanco = Convert.ToInt32(reader["CodBanco"]);
                        }
                    }
                }
            }

            return retorno;
        }
        catch (Exception ex)
        {
            LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw;
        }
    }


    /// <summary>
    /// Adds the nullable BIT column ConfigBoletosAssessoria to ConfiguracoesPortal when it is
    /// missing, and does nothing when it exists, so repeated calls are harmless. BuscarDuplicatas
    /// calls it on every request because its query reads that column.
    /// </summary>
    private static void AtualizarConfiguracoesBancoPortal()
    {
        using (var connection = new SqlConnection(Funcoes.ConnString(false)))
        {
            // The connection is opened outside the try, so a failure to connect surfaces as the
            // original exception, not the wrapped one below.
            connection.Open();

            try
            {

                // The column check filters on table and column names only, not on schema. The new
                // column is NULL for existing rows, which the assessoria filter treats like 0.
                var query = @"
                IF NOT EXISTS (
                    SELECT 1 
                    FROM INFORMATION_SCHEMA.COLUMNS 
                    WHERE TABLE_NAME = 'ConfiguracoesPortal' 
                    AND COLUMN_NAME = 'ConfigBoletosAssessoria'
                )
                BEGIN
                    ALTER TABLE ConfiguracoesPortal ADD ConfigBoletosAssessoria BIT NULL
                END";

                using (var command = new SqlCommand(query, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                // Schema errors are rethrown with a Portuguese message naming the table, keeping
                // the SqlException as inner exception.
                throw new Exception($"Erro ao atualizar estrutura da tabela ConfiguracoesPortal: {ex.Message}", ex);
            }
        }
    }
}
