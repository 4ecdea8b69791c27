/*
 * Loads one client's boletos whose due date falls in a given range, after checking the request
 * hash. The handler runs one parameterized SQL query over receivables joined to payment forms,
 * clients and company banks. It maps each row to a DadosBoletoDto, adds data from
 * Boleto.ListaDadosBoleto and a digitable line, and keeps only rows with a nosso número other than
 * "0" whose boleto data has a number. Results keep the query's due-date order.
 */
using System;
using WebApiServiceMobile.Models;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WebApiServiceMobile.Controllers.ConsultarBoletos.Dtos;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Utils;

namespace WebApiServiceMobile.Controllers.ConsultarBoletos.Queries
{ 
    /// <summary>
    /// Handler input: client code, due-date bounds, and the raw value of the hash header.
    /// </summary>
    public class ConsultarBoletosQuery
	{
		public int CodCliente { get; set; }

        public DateTime DataInicioVencimento { get; set; }

        public DateTime DataFinalVencimento { get; set; }

        public string Hash { get; set; }
	}

    public class ConsultarBoletosQueryHandler
	{
		/// <summary>
		/// An invalid hash throws ArgumentException, which the controller turns into a 400;
		/// database and conversion errors are not caught here and propagate.
		/// </summary>
		public async Task<List<DadosBoletoDto>> HandleAsync(ConsultarBoletosQuery query)
		{
            if (!await ValidarHash.ValidarHashAsync(query.Hash))
            {
                throw new ArgumentException("O hash informado é inválido.");
            }

            List<DadosBoletoDto> lista = new List<DadosBoletoDto>();
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                await con.OpenAsync();

                // Only rows with a non-empty NossoNumero and a payment form with a Bloqueto bank
                // code qualify. BETWEEN includes both ends, so a final bound at midnight leaves
                // out later times that day. Atraso counts days from the due date to now and is
                // negative before the due date.
                string sqlStr = @"SELECT cli.NaoExibeMySecurity, c.CodInterno, c.Cliente, c.Número, c.DataEmissão, c.Vencimento, f.FormaPagto, c.ValorDuplicata, 
                                   c.NossoNumero, f.Bloqueto, c.Saldo, ISNULL(c.JurosBoleto,0) as JurosBoleto, DATEDIFF(day,Vencimento,GETDATE()) as Atraso, c.saldo,c.Assessoria,
                                    c.Protesto, c.BoletoLinhaDigitavel, c.IdInBoleto, c.LinkBoleto, cli.TaxaBoletos, BancosEmpresa.Tarifa,
                                        (SELECT TOP 1 ISNULL(Be.NãoAtualizaPortal,0) FROM BANCOSEMPRESA BE WHERE BE.Empresa=C.Empresa AND BE.CodBanco=f.Bloqueto AND C.FormaPagamento = BE.FormaPagamento) AS NaoAtualizaPortal
                                   FROM ContasReceber c 
                                   INNER JOIN FormasPagto f ON (c.FormaPagamento = f.CodFormaPagto) 
                                   INNER JOIN Clientes cli ON (cli.CodCliente = c.Cliente)
                                   LEFT JOIN BancosEmpresa ON BancosEmpresa.FormaPagamento =  c.FormaPagamento AND c.Empresa = BancosEmpresa.Empresa
                                   WHERE ISNULL(c.NossoNumero,'') <> '' AND ISNULL(f.BLOQUETO, '')<>'' AND Cliente = @Cliente AND c.Vencimento BETWEEN @DataInicioVencimento AND @DataFinalVencimento
                                   ORDER BY c.Vencimento";

                using (SqlCommand cmd = new SqlCommand(sqlStr, con))
                {
                    cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = query.CodCliente;
                    cmd.Parameters.Add("@DataInicioVencimento", SqlDbType.DateTime).Value = query.DataInicioVencimento;
                    cmd.Parameters.Add("@DataFinalVencimento", SqlDbType.DateTime).Value = query.DataFinalVencimento;

                    using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (dr.HasRows)
                        {
                            while (await dr.ReadAsync())
                            {
                                DadosBoletoDto boleto = new DadosBoletoDto();

                                boleto.Numero = Convert.ToString(Funcoes.DbNull(dr, "Número"));
                                boleto.DataEmissao = Convert.ToDateTime(Funcoes.DbNull(dr, "DataEmissão"));
                                boleto.Vencimento = Convert.ToDateTime(Funcoes.DbNull(dr, "Vencimento"));
                                boleto.NomeFormaPagto = Convert.ToString(Funcoes.DbNull(dr, "FormaPagto"));
                                boleto.ValorDuplicata = Convert.ToDecimal(Funcoes.DbNull(dr, "ValorDuplicata"));
                                boleto.Atraso = Convert.ToInt32(Funcoes.DbNull(dr, "Atraso"));
                                // JurosBoleto is added only when the balance is positive. For
                                // example, a balance of 100.00 with interest 2.50 gives 102.50,
                                // while a zero or negative balance is reported as 0.
                                boleto.Saldo = Convert.ToDecimal(Funcoes.DbNull(dr, "Saldo")) > 0 ? Convert.ToDecimal(Funcoes.DbNull(dr, "Saldo")) + Convert.ToDecimal(Funcoes.DbNull(dr, "JurosBoleto")) : 0;
                                boleto.NossoNumero = Convert.ToString(Funcoes.DbNull(dr, "NossoNumero")).Trim();
                                boleto.CodBanco = Convert.ToInt32(Funcoes.DbNull(dr, "Bloqueto"));
                                boleto.Cliente = Convert.ToInt32(Funcoes.DbNull(dr, "Cliente"));
                                // The duplicata counts as protested when either the Assessoria or
                                // the Protesto column is true.
                                boleto.DupProtestada = Convert.ToBoolean(Funcoes.DbNull(dr, "Assessoria")) || Convert.ToBoolean(Funcoes.DbNull(dr, "Protesto"));
                                // && binds tighter than ||, so bank 900 is always true here. Banks
                                // 104, 341, 748, 237, 33, 756 and 21 need NaoAtualizaPortal to be
                                // true, e.g. 341 with the flag false gives false, and any other
                                // bank gives false.
                                boleto.Registrado = 900.Equals(boleto.CodBanco) || (104.Equals(boleto.CodBanco) || 341.Equals(boleto.CodBanco) || 748.Equals(boleto.CodBanco) || 237.Equals(boleto.CodBanco) || 33.Equals(boleto.CodBanco) || 756.Equals(boleto.CodBanco) || 21.Equals(boleto.CodBanco)) && Convert.ToBoolean(Funcoes.DbNull(dr, "NaoAtualizaPortal"));
                                boleto.IdInBoleto = Convert.ToString(Funcoes.DbNull(dr, "IdInBoleto")).Trim();
                                var linkBoleto = Convert.ToString(Funcoes.DbNull(dr, "LinkBoleto")).Trim();
                                // A non-empty link with no "http" in it is treated as a path and
                                // prefixed with a fixed host. For example, "/b?id=7" becomes that
                                // host followed by "/b?id=7&nunca_atualizar_boleto=1". The suffix
                                // always begins with "&". An empty link stays empty.
                                boleto.LinkBoleto = !string.IsNullOrEmpty(linkBoleto) ? (linkBoleto.IndexOf("http") != -1 ? linkBoleto : "https://contaderecebimento.com.br" + linkBoleto) + "&nunca_atualizar_boleto=1" : linkBoleto;

                                // Runs for every row before the nosso número check below, always
                                // with 0 as the last argument.
                                boleto.Boleto = Boleto.ListaDadosBoleto(boleto.NossoNumero, boleto.Cliente, boleto.CodBanco, 0);

                                // A row whose NossoNumero is empty or "0" is never added to the
                                // result, even though its Boleto lookup has already run.
                                if (boleto.NossoNumero != string.Empty && boleto.NossoNumero != "0")
                                {
                                    // Registrado stays true only when the due date is earlier than
                                    // the current server time.
                                    boleto.Registrado = boleto.Registrado && boleto.Vencimento < DateTime.Now;
                                    try
                                    {
                                        // Bank 900 takes the stored BoletoLinhaDigitavel column;
                                        // other banks compute the line through
                                        // Boleto.RetornaLinhaDigitavel. A failure is only logged
                                        // and leaves LinhaDigitavel null, so the boleto can still
                                        // be added below.
                                        boleto.LinhaDigitavel = boleto.CodBanco == 900 ? Convert.ToString(Funcoes.DbNull(dr, "BoletoLinhaDigitavel")).Trim() : new Boleto().RetornaLinhaDigitavel(
                                            boleto.NossoNumero,
                                            boleto.Cliente,
                                            boleto.CodBanco);
                                    }
                                    catch (Exception ex)
                                    {
                                        // The log entry names the failing method plus the nosso
                                        // número and client, so the row can be identified.
                                        LogHandler.WriteErrorLog(
                                            "RetornaDadosDoBoleto " + ex.TargetSite.Name + " - NN: " + boleto.NossoNumero + " - Cliente: " + boleto.Cliente,
                                            ex.Message,
                                            "ConsultarBoletos");
                                    }
                                    // Only boletos whose slip data has a bolNumero are returned;
                                    // the others are dropped without notice.
                                    if (boleto.Boleto.bolNumero != null)
                                    {
                                        // The logo bytes are replaced with an empty array, so the
                                        // image is not serialized in every item.
                                        boleto.Boleto.cedLogo = new byte[0];
                                        lista.Add(boleto);
                                    }
                                }

                                // Runs for every row, including rows not added to the list. For
                                // bank 900 with no barcode, the slip's digitable line is copied
                                // from the DTO. The DTO was already added by reference, so the
                                // returned item shows the change.
                                if (900.Equals(boleto.CodBanco) && boleto.Boleto.bolCodigoDeBarras == null)
                                {
                                    boleto.Boleto.bolLinhaDigitavel = boleto.LinhaDigitavel;
                                }
                            }
                        }
                    }
                }
            }

            // An empty list when no rows qualify; never null.
            return lista;
        }
    }
}
