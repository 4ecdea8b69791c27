/*
 * Edits the schedule of a service order, found by spreadsheet and order number, and can require an
 * approval record before the edit. Handle checks the request and loads the order with
 * ObterAgendamentoOrdemServico. When validation is requested and the saved agenda date is earlier
 * than the requested start, it inserts a pending row in Liberações through GeraLiberacaoAsync and
 * returns that row's id. The client then sends those ids back on later calls;
 * ObterLiberacoesPendentesAsync reports which are still open, and EditarAgendamento runs only once
 * none are. Each helper opens its own connection, and no transaction spans them.
 */
using System;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Web.WebPages;
using MyApp;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;
using System.Collections.Generic;
using System.Linq;

namespace WebApiServiceMobile.EditarAgendamento
{
  public class EditarAgendamentoCommandHandler
  {
    /// <summary>
    /// When LiberacaoGerada is true, Valor is an approval id, either newly created or the first one
    /// still pending. When it is false, Valor is the row count from the UPDATE. request.Tecnico
    /// must not be null: its CodTec is dereferenced and used only to look up the name stored as
    /// Supervisor.
    /// </summary>
    public async Task<EditarAgendamentoCommandResult> Handle(EditarAgendamentoCommand request, long planilhaOs, long numOs )
    {
      // Equal start and end pass this check and give a zero duration. The check runs before any
      // database access.
      if (request.DataFimAgendamento < request.DataInicioAgendamento)
      {
        throw new ArgumentException("A data fim não pode ser menor que a data início");
      }

      EditarAgendamentoOrdemServicoDto agendamentoDto = await ObterAgendamentoOrdemServico(planilhaOs, numOs , request.Tecnico.CodTec);

      if (agendamentoDto == null)
      {
        throw new NotFoundException("Ordem de serviço não encontrada");
      }

      // The unit's flag decides whether a reason is mandatory. When the flag is off,
      // EditarAgendamento logs an empty reason even if one was sent.
      if (agendamentoDto.SolicitaMotivoAgendamento && string.IsNullOrEmpty(request.MotivoAlteracaoAgenda))
      {
        throw new ArgumentException("É necessário informar o motivo do agendamento");
      }

      //se ValidarAgendamentoSalvar for igual a false então será o primeiro agendamento
      if(!request.ValidarAgendamentoSalvar && request.AgendaOs)
      {
        int valor = await EditarAgendamento(request, agendamentoDto);

        return new EditarAgendamentoCommandResult
        {
          LiberacaoGerada = false,
          Valor = valor
        };
      }
      /*
      Se o parametro ValidarAgendamentoSalvar for igual a true então vamos:
        - Validar a data de agenda atual com a data de agenda inicial vinda no request
        - Caso seja a data atual seja menor que a data de agendamento anterior, validar se já tem liberação
        - Se não tiver a liberação então gerar a liberação e retornar que houve a geração da liberacão
        - Se a liberação já estiver sido gerada(alterar campo LiberacaoGerada para true) retornar que houver a geração da liberação
      */
      else if (request.ValidarAgendamentoSalvar && request.AgendaOs)
      {
        // Example: the saved DataAgenda is day 10 at 00:00 and the requested start is day 12 at
        // 08:00. Day 10 is earlier, so approval is needed. A requested start of day 9 skips this
        // branch and updates directly.
        if (agendamentoDto.DataAgenda < request.DataInicioAgendamento)
        {
          //Significa que é uma segunda validação(Loop).
          //Vamos validar o status da liberação caso ainda esteja sem culpa, vamos retornar que houve a geração para
          //que o frontend fique fazendo um loop até a liberação ficar OK
          if (request.CodInternoLiberacoes.Any())
          {
            // CodInternoLiberacoes must be non-null, since Any is called on it. It is non-empty
            // only on a repeat call that carries ids returned earlier.
            var liberacoesPendentes = await ObterLiberacoesPendentesAsync(request.CodInternoLiberacoes);

            // Any pending id blocks the edit. Only the first pending id is returned, so the client
            // keeps polling with its full list.
            if (liberacoesPendentes.Any())
            {
              return new EditarAgendamentoCommandResult
              {
                LiberacaoGerada = true,
                Valor = liberacoesPendentes.FirstOrDefault()
              };
            }

            // Reached when none of the sent ids is still pending. The saved date is not compared
            // again at this point.
            int valor = await EditarAgendamento(request, agendamentoDto);

            return new EditarAgendamentoCommandResult
            {
              LiberacaoGerada = false,
              Valor = valor
            };
          }

          //Entre aqui se for a primeira validação
          string mensagemLiberacao = $"A OS {agendamentoDto.NumOs} do cliente {agendamentoDto.Cliente} já tem agendamento de " +
                                      $"{agendamentoDto.DataAgenda:dd/MM/yyyy HH:mm:ss} até {agendamentoDto.FimAgenda:dd/MM/yyyy HH:mm:ss}! Solicitar Liberação?";

          // The approval is stored at level 4 under the looked-up Supervisor name and the order's
          // unit. The new id goes back to the client, which must send it in CodInternoLiberacoes
          // on its next call.
          int codInternoLiberacoes = await GeraLiberacaoAsync(agendamentoDto.CodUnidade,
                                                              agendamentoDto.Supervisor,
                                                              mensagemLiberacao, 4);

          return new EditarAgendamentoCommandResult
          {
            LiberacaoGerada = true,
            Valor = codInternoLiberacoes
          };
        }

        // A requested start at or before the saved agenda date needs no approval.
        int retorno = await EditarAgendamento(request, agendamentoDto);

        return new EditarAgendamentoCommandResult
        {
          LiberacaoGerada = false,
          Valor = retorno
        };
      }

      // Reached whenever AgendaOs is false. EditarAgendamento then clears the schedule whatever
      // ValidarAgendamentoSalvar holds.
      return new EditarAgendamentoCommandResult
      {
        LiberacaoGerada = false,
        Valor = await EditarAgendamento(request, agendamentoDto)
      };
    }

    /// <summary>
    /// Returns null when no order matches, which Handle turns into NotFoundException. Only the
    /// first row is read. getec is matched against Clientes.CodCliente, and that client's name
    /// becomes Supervisor.
    /// </summary>
    private async Task<EditarAgendamentoOrdemServicoDto> ObterAgendamentoOrdemServico(long planilhaOs, long numOs , long getec)
    {
      using (var connection = new SqlConnection(Funcoes.ConnString(false)))
      {
        await connection.OpenAsync();

        using (var command = new SqlCommand(@"SELECT
                                  O.DataAgenda,
                                  O.DataEntrega,
                                  O.HoraAgenda,
                                  O.DuraçãoAgenda,
                                  O.FimAgenda,
                                  O.Planílha,
                                  O.Ordem,
                                  U.CodUnidade,
                                  ISNULL(U.OSSolicitaMotivoAgenda, 0) AS OSSolicitaMotivoAgenda,
                                  (SELECT TOP 1 C.Nome FROM Clientes C WHERE CodCliente = @Getec) AS Supervisor,
                                  (SELECT TOP 1 C.Nome FROM Clientes C WHERE C.CodCliente = O.Cliente) AS Cliente
                                FROM OSs O WITH(NOLOCK)
                                INNER JOIN Empresas E WITH(NOLOCK) ON E.CodEmpresa = O.Empresa
                                INNER JOIN Unidades U WITH(NOLOCK) ON U.CodUnidade = E.Unidade
                                WHERE O.Planílha = @Planilha AND O.Ordem = @NumOs", connection))
        {
          command.Parameters.AddWithValue("@Planilha", planilhaOs);
          command.Parameters.AddWithValue("@NumOs", numOs);
          command.Parameters.AddWithValue("@Getec", getec);

          using (SqlDataReader reader = await command.ExecuteReaderAsync())
          {
            if (await reader.ReadAsync())
            {
              // Name subqueries that find nothing yield DBNull, whose ToString is an empty string,
              // so Supervisor and Cliente are never null here.
              return new EditarAgendamentoOrdemServicoDto
              {
                DataAgenda = reader["DataAgenda"].DefaultDateTime(),
                DataEntrega = reader["DataEntrega"].DefaultDateTime(),
                DuracaoAgenda = reader["DuraçãoAgenda"].DefaultDateTime(),
                FimAgenda = reader["FimAgenda"].DefaultDateTime(),
                HoraAgenda = reader["HoraAgenda"].DefaultDateTime(),
                NumOs = reader["Ordem"].DefaultLong(),
                Planilha = reader["Planílha"].DefaultLong(),
                CodUnidade = reader["CodUnidade"].DefaultLong(),
                SolicitaMotivoAgendamento = reader["OSSolicitaMotivoAgenda"].DefaultBoolean(false),
                Supervisor = reader["Supervisor"].ToString(),
                Cliente = reader["Cliente"].ToString(),
              };
            }
          }
        }
      }

      return null;
    }
    
    /// <summary>
    /// Writes a new schedule or clears it, and appends a timestamped line to EventosOS in the same
    /// statement. Returns the affected row count, which is 0 if no row matches spreadsheet and
    /// order.
    /// </summary>
    private async Task<int> EditarAgendamento(EditarAgendamentoCommand request, EditarAgendamentoOrdemServicoDto ordemServicoDto)
    {
      using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
      {
        await conn.OpenAsync();

        using (SqlCommand command = new SqlCommand(
           @"UPDATE OSs SET 
                         DataAgenda = @DataAgenda,
                         DataEntrega = @DataEntrega,
                         HoraAgenda = @HoraAgenda,
                         DuraçãoAgenda = @DuracaoAgenda,
                         FimAgenda = @FimAgenda,
                         Agendada = @Agendada,
                         EventosOS = ISNULL(CONVERT(VARCHAR(MAX), EventosOS), '') 
                                     + CHAR(13) + CHAR(10) 
                                     + '<TECNICO ' + @NomeTecnico + ' ' + CONVERT(VARCHAR, GETDATE(), 103) + ' ' + CONVERT(VARCHAR, GETDATE(), 108) + '> Agendamento alterado conforme o motivo: ' + @MotivoAlteracaoAgenda
                     WHERE Planílha = @PlanilhaOs AND Ordem = @NumOs", conn))
        {
          if (request.AgendaOs)
          {
            // The schedule is split into the table's format. DataAgenda holds the day at midnight,
            // HoraAgenda and FimAgenda hold clock times on the 1899-12-30 base date, and
            // DuraçãoAgenda holds the span as an offset from that base. Example: a start at 14:30
            // and an end at 16:00 the same day give HoraAgenda 1899-12-30 14:30:00, DuraçãoAgenda
            // 01:30:00 and FimAgenda 1899-12-30 16:00:00.
            command.Parameters.AddWithValue("@DataAgenda", request.DataInicioAgendamento.ToString("yyyy-MM-dd 00:00:00"));
            command.Parameters.AddWithValue("@DataEntrega", request.DataFimAgendamento);
            command.Parameters.AddWithValue("@HoraAgenda", request.DataInicioAgendamento.ToString("1899-12-30 HH:mm:ss"));
            var duracaoAgenda = request.DataFimAgendamento - request.DataInicioAgendamento;
            // Handle guarantees the span is not negative. A span of a day or more moves the stored
            // value past 1899-12-30.
            var duracaoAgendaUPD = new DateTime(1899, 12, 30).Add(duracaoAgenda);
            command.Parameters.AddWithValue("@DuracaoAgenda", duracaoAgendaUPD);
            // The start time is formatted onto the base date, parsed back with AsDateTime, and the
            // duration is added. A start at 23:00 lasting 2 hours ends at 1899-12-31 01:00:00.
            command.Parameters.AddWithValue("@FimAgenda", request.DataInicioAgendamento.ToString("1899-12-30 HH:mm:ss").AsDateTime().Add(duracaoAgenda));
            command.Parameters.AddWithValue("@Agendada", 1);
          }
          else
          {
            command.Parameters.AddWithValue("@DataAgenda", DBNull.Value);
            // When clearing, the delivery date becomes now plus the value Funcoes.Pesquisa returns
            // for this unit, read as a day count. A non-numeric value makes Convert.ToInt32 throw
            // before the UPDATE runs.
            int prazoOs = Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", $"CodEntidade = 53 AND Codigo = 'N' AND Unidade = {ordemServicoDto.CodUnidade}", conn));
            command.Parameters.AddWithValue("@DataEntrega", DateTime.Now.AddDays(prazoOs));
            command.Parameters.AddWithValue("@HoraAgenda", DBNull.Value);
            command.Parameters.AddWithValue("@DuracaoAgenda", DBNull.Value);
            command.Parameters.AddWithValue("@FimAgenda", DBNull.Value);
            command.Parameters.AddWithValue("@Agendada", 0);
          }

          // A reason is recorded only when the unit requires one. In that case Handle has already
          // rejected a null or empty reason, so the SQL string concatenation gets a value.
          command.Parameters.AddWithValue("@MotivoAlteracaoAgenda", ordemServicoDto.SolicitaMotivoAgendamento ? request.MotivoAlteracaoAgenda : string.Empty);
          // The event line names the person looked up by CodTec, not the client.
          command.Parameters.AddWithValue("@NomeTecnico", (ordemServicoDto.Supervisor ?? "DESCONHECIDO"));
          command.Parameters.AddWithValue("@PlanilhaOs", ordemServicoDto.Planilha);
          command.Parameters.AddWithValue("@NumOs", ordemServicoDto.NumOs);

          return await command.ExecuteNonQueryAsync();
        }
      }
    }
    
    /// <summary>
    /// Inserts an unresolved approval (Ok = 0) dated today at midnight. It returns the new
    /// CodInterno from SCOPE_IDENTITY, read in the same batch.
    /// </summary>
    private async Task<int> GeraLiberacaoAsync(long unidade, string usuario, string mensagem, int nivel)
    {
      try
      {
        DateTime dataAtual = DateTime.Now.Date;

        using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
        {
          await connection.OpenAsync();

          using (SqlCommand command = new SqlCommand())
          {
            command.Connection = connection;
            command.CommandText = @"INSERT INTO Liberações
                                        (Usuário, Data, Mensagem, Nível, Ok, Unidade)
                                        VALUES (@Usuario, @Data, @Mensagem, @Nivel, @Ok, @Unidade);
                                        SELECT CAST(SCOPE_IDENTITY() AS INT);";
            command.Parameters.AddWithValue("@Usuario", usuario);
            command.Parameters.AddWithValue("@Data", dataAtual);
            command.Parameters.AddWithValue("@Mensagem", mensagem);
            command.Parameters.AddWithValue("@Nivel", nivel);
            command.Parameters.AddWithValue("@Ok", 0);
            command.Parameters.AddWithValue("@Unidade", unidade);

            return Convert.ToInt32(await command.ExecuteScalarAsync());
          }
        }
      }
      catch (Exception err)
      {
        // Failures are logged under Liberacoes and then rethrown as a new Exception that carries
        // only the message.
        LogHandler.WriteErrorLog($"GeraLiberacaoAsync", $"{err.Message}", "Liberacoes");
        throw new Exception(err.Message);
      }
    }

    /// <summary>
    /// Runs one lookup per id over a single connection, reusing the command after clearing its
    /// parameters. An id is pending when its row is not Ok and lacks either LiberadoPor or
    /// BloqueadoPor. Ids with no matching row are omitted, the result keeps the input order, and a
    /// duplicated input id appears twice.
    /// </summary>
    private async Task<IEnumerable<int>> ObterLiberacoesPendentesAsync(IEnumerable<int> codInternoLiberacoes)
    {
      List<int> liberacoesPendentes = new List<int>();

      try
      {
        using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
        {
          await connection.OpenAsync();

          using (var command = new SqlCommand(@"SELECT
                                 L.CodInterno
                                 FROM [Liberações] L
                                 WHERE 1=1
                                 AND (ISNULL(L.LiberadoPor , '') = '' OR ISNULL(L.BloqueadoPor , '') = '')
                                 AND ISNULL(L.Ok, 0) = 0
                                 AND L.CodInterno = @CodInterno", connection))
          {
            foreach (var codInterno in codInternoLiberacoes)
            {
              command.Parameters.Clear();
              command.Parameters.AddWithValue("@CodInterno", codInterno);

              using (SqlDataReader reader = await command.ExecuteReaderAsync())
              {
                // ReadAsync positions the reader on the first row so the column can be read.
                // HasRows then shows whether this id matched at all.
                await reader.ReadAsync();

                if (reader.HasRows)
                  liberacoesPendentes.Add(reader["CodInterno"].DefaultInt(0));

              }
            }
          }
        }

        return liberacoesPendentes;
      }
      catch (Exception err)
      {
        // Errors are logged with a null category and rethrown as a new Exception that carries only
        // the message.
        LogHandler.WriteErrorLog($"ObterLiberacoesPendentesAsync", $"{err.Message}", null);
        throw new Exception(err.Message);
      }
    }
  }
}
