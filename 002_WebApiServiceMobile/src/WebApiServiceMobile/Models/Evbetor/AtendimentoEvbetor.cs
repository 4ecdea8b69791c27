/*
 * Takes a visit reported by the Evbetor platform, checks its required fields and inserts it among
 * the visits of the matching local order. ValidateParams is meant to run first. InsertAtendimento
 * then resolves the platform's order id to the local Planílha and hands the visit to
 * OSAtendimentos.InsertAtendimento on the same open command.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.Evbetor
{
    /// <summary>
    /// A visit recorded on the Evbetor platform for one of its orders (idOS = OSs.EvbetorPK),
    /// stored as an OSAtendimentos row of that order.
    /// </summary>
    public class AtendimentoEvbetor
    {
        public string idOS;
        public int tecnico;
        public DateTime data;
        public DateTime horaInicio;
        public DateTime horaFim;
        public string observacao;
        public string responsavel;

        /// <summary>
        /// A technician of 0, or a date or time left at its default (DateTime.MinValue, as when the
        /// field is absent from the request), counts as missing. observacao and responsavel are
        /// optional and become "" on insert.
        /// </summary>
        public void ValidateParams()
        {
            if (string.IsNullOrWhiteSpace(idOS))
                throw new Exception("Campo ID da OS é obrigatório!");
            if (tecnico == 0)
                throw new Exception("Campo Código do técnico é obrigatório!");
            if (data == DateTime.MinValue)
                throw new Exception("Campo Data do Atendimento é obrigatório!");
            if (horaInicio == DateTime.MinValue)
                throw new Exception("Campo Hora Inicial do Atendimento é obrigatório!");
            if (horaFim == DateTime.MinValue)
                throw new Exception("Campo Hora Final do Atendimento é obrigatório!");
        }

        public bool InsertAtendimento()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT Planílha FROM OSs WHERE EvbetorPK = @IdOS", conn))
                    {
                        cmd.Parameters.AddWithValue("@IdOS", idOS);
                        // ExecuteScalar returns null when no order has this EvbetorPK, and
                        // Convert.ToInt64(null) gives 0, which the next check turns into the
                        // not-found error.
                        long planilha = Convert.ToInt64(cmd.ExecuteScalar());
                        if (planilha == 0)
                            throw new Exception("OS não encontrada para o ID informado.");

                        // The command is reused for the insert, so the @IdOS parameter is cleared
                        // first.
                        cmd.Parameters.Clear();
                        return OSAtendimentos.InsertAtendimento(cmd, new OSAtendimentos
                        {
                            planilha = planilha,
                            data = data,
                            hrInicio = horaInicio,
                            hrFim = horaFim,
                            codTecnico = tecnico,
                            observacoes = observacao ?? "",
                            responsavel = responsavel ?? "",
                            usuario = "EVBETOR"
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Every failure, the not-found case included, is logged and rethrown with a
                // prefix, e.g. "InsertAtendimento: OS não encontrada para o ID informado.".
                throw new Exception($"InsertAtendimento: {ex.Message}");
            }
        }
    }
}
