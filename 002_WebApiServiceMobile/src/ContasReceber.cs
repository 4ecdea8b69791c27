/*
 * Records a portal event on a receivable. It reads the receivable's event-log text, appends a
 * timestamped line describing the boleto action, and writes the text back. When the Inside-boleto
 * flag is set, the same update also stores the new NossoNumero. The record is located by matching
 * CodInterno against bolNumeroDocumento.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using FluorineFx;
using WebApiServiceMobile.Models;

[RemotingService]
public class ContasReceber {

    public static void GravaEventoPortal(Boleto dadosBoleto, bool atualizacaoInsideBoleto)
    {
        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (var cmd = new SqlCommand("", conn))
                {
                    // ISNULL turns a null log into an empty string. If no row matches,
                    // ExecuteScalar returns null and the ToString call fails, which ends in the
                    // catch below.
                    cmd.CommandText = "Select TOP 1 ISNULL(EventosDuplicata, '') EventosDuplicata FROM ContasReceber WHERE CodInterno = @CodInterno";
                    cmd.Parameters.Add("@CodInterno", System.Data.SqlDbType.Int).Value = dadosBoleto.bolNumeroDocumento;
                    string eventosDuplicata = cmd.ExecuteScalar().ToString();
                    // The same command is reused for the update, so its parameter set is reset
                    // before the update's own parameters are added.
                    cmd.Parameters.Clear();

                    // Appending keeps the earlier history. Currency values use the "C2" format,
                    // which follows the current culture.
                    eventosDuplicata += Environment.NewLine + string.Format("<PORTAL {0}> ", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")) +
                        (atualizacaoInsideBoleto ? string.Format("Boleto Inside atualizado pelo portal do cliente: Vencimento - {0} / Valor: {1}",
                        dadosBoleto.bolDataVencimento.ToString("dd/MM/yyyy"),
                        dadosBoleto.bolValor.ToString("C2")) + string.Format(" - Nosso Número {0} - Pedido Número {1}", dadosBoleto.bolNossoNumero, dadosBoleto.bolNumeroDocumento) :
                        string.Format("Boleto impresso pelo Portal - Valor: {0}",
                        dadosBoleto.bolValor.ToString("C2")) + string.Format(" - Nosso Número {0} - Pedido Número {1}", dadosBoleto.bolNossoNumero, dadosBoleto.bolNumeroDocumento));


                    // The NossoNumero assignment appears only when the flag is set, matching the
                    // parameter that is added only in that case.
                    cmd.CommandText = "UPDATE ContasReceber SET EventosDuplicata = @Descricao " + (atualizacaoInsideBoleto ? ", NossoNumero = @NossoNumero" : "") +
                        " WHERE CodInterno = @CodDuplicata";
                    cmd.Parameters.Add("@CodDuplicata", System.Data.SqlDbType.Int).Value = dadosBoleto.bolNumeroDocumento;
                    cmd.Parameters.Add("@Descricao", System.Data.SqlDbType.NText).Value = eventosDuplicata;

                    if (atualizacaoInsideBoleto)
                        cmd.Parameters.Add("@NossoNumero", System.Data.SqlDbType.NVarChar).Value = dadosBoleto.bolNossoNumero;

                    cmd.ExecuteNonQuery();
                }  
            } 
        } catch (Exception e) {
            // Callers receive a plain Exception that carries only the original message, not the
            // original exception type.
            throw new Exception(e.Message);
        }   
    }
}
