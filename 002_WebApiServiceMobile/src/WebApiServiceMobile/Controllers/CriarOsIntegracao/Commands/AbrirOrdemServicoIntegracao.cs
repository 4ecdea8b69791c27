/*
 * Opens a service order on behalf of an integration caller and returns its order number, worksheet
 * number and internal identity. The handler first checks the hash, loads the company, checks that
 * the customer exists, applies the single-withdrawal rule for type 'R', checks type and priority,
 * and checks delinquency. Only after all of these pass does it open a connection. Inside one
 * transaction it gets the next worksheet number from a stored procedure, increments the unit's
 * order counter, and inserts the OSs row. Any failure in that block rolls back everything the
 * transaction did.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Commands
{
    using global::Dapper;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Threading.Tasks;
    using WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos;
    using WebApiServiceMobile.Controllers.CriarOsIntegracao.Validacoes;
    using WebApiServiceMobile.Utils;

    /// <summary>
    /// Input for opening an order. When the caller omits them, Prioridade defaults to 'N' and Hash
    /// to an empty string, so both still reach validation.
    /// </summary>
    public class AbrirOrdemServicoIntegracaoCommand
    {
        public long CodCliente { get; set; }
        public long CodEmpresa { get; set; }
        public char Tipo { get; set; }
        public char Prioridade { get; set; } = 'N';
        public string Observacoes { get; set; }
        public long? Getec { get; set; }
        public long? Tecnico { get; set; }
        public string Hash { get; set; } = string.Empty;
    }
    public class AbrirOrdemServicoIntegracaoCommandHandler
    {
        public async Task<AbrirOrdemServicoIntegracaoResult> Handle(AbrirOrdemServicoIntegracaoCommand request)
        {
            var hashValido = await ValidarHash.ValidarHashAsync(request.Hash);

            if (!hashValido)
                throw new ArgumentException("O hash informado é inválido.");
            
            var empresa = await ValidarCriacaoOs.GetDadosEmpresaAsync(request.CodEmpresa);
            await ValidarCriacaoOs.ValidarClienteExistenteAsync(request.CodCliente, empresa.CodEmpresa);

            // The open-withdrawal check runs only for type 'R'. It runs before TipoOsPermitido, so
            // a withdrawal request can be rejected for an existing open withdrawal before its type
            // is checked.
            if ('R'.Equals(request.Tipo))
                await ValidarCriacaoOs.PermitirSomenteUmaOsRetiradaAsync(empresa.CodUnidade, request.CodCliente, request.Tipo);

            if (!ValidarCriacaoOs.TipoOsPermitido(request.Tipo))
                throw new ArgumentException("Tipo de OS inválido.");

            if (!ValidarCriacaoOs.PrioridadeOsPermitido(request.Prioridade))
                throw new ArgumentException("Prioridade de OS inválida.");

            await ValidarCriacaoOs.ValidarInadimplenciaClienteAsync(request.CodCliente, empresa.CodUnidade);

            using (var connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        #region Buscar próxima planilha.
                        var planilhaParams = new DynamicParameters();
                        planilhaParams.Add("@pla", dbType: DbType.Int64, direction: ParameterDirection.Output);
                        // The stored procedure returns the new worksheet number through the @pla
                        // output parameter, read on the next line. It runs inside the transaction,
                        // so a later rollback covers whatever it changed in that transaction.
                        await connection.ExecuteAsync("[dbo].[fn_AddPlanilha]", planilhaParams, transaction: transaction, commandType: CommandType.StoredProcedure);
                        long proximaPlanilha = planilhaParams.Get<long>("@pla");
                        #endregion

                        #region Buscar próximo número de Ordem.
                        // Increments the counter row for this unit and reads the new value in one
                        // statement. ROWLOCK and UPDLOCK make concurrent requests for the same
                        // unit queue on that row, so no two orders get the same number. For
                        // example, a stored 41 becomes 42, and 42 is returned. Because the
                        // increment runs inside the transaction, a rollback gives the number back.
                        long proximaOrdem = await connection.ExecuteScalarAsync<long>(
                            @"
                                                            DECLARE @t TABLE (Codigo BIGINT);
                                                            UPDATE DadosEntidades WITH (ROWLOCK, UPDLOCK)
                                                               SET Codigo = Codigo + 1
                                                            OUTPUT INSERTED.Codigo INTO @t
                                                             WHERE CodEntidade = 51
                                                               AND Unidade = @CodUnidade;
                                                            SELECT TOP 1 Codigo FROM @t;",
                            new { CodUnidade = empresa.CodUnidade },
                            transaction,
                            null, null);
                        #endregion

                        // Each DateTime.Now here is read separately, so the opening date, the
                        // event text and the delivery date can differ slightly. DataEntrega is two
                        // days after opening, so an order opened at 09:00 is due at about 09:00
                        // two days later. Null observations become an empty string before
                        // trimming.
                        var inserirOsDto = new InserirOrdemServicoDto
                        {
                            Empresa = empresa.CodEmpresa,
                            Ordem = proximaOrdem,
                            DataAbertura = DateTime.Now,
                            Cliente = request.CodCliente,
                            Status = 'A',
                            Tipo = request.Tipo,
                            Prioridade = request.Prioridade,
                            Planilha = proximaPlanilha,
                            Observacoes = (request.Observacoes ?? string.Empty).Trim(),
                            Usuario = "INTEGRACAO",
                            EventosOs = $"<Integracao {DateTime.Now:dd/MM/yyyy}> OS Criada por meio de Integracao.",
                            Getec = request.Getec,
                            Tecnico = request.Tecnico,
                            DataEntrega = DateTime.Now.AddDays(2)
                        };

                        #region Inserir dados OS tabela.
                        // SCOPE_IDENTITY returns the identity created by this INSERT in the same
                        // scope, so identities from triggers are not picked up. It is cast to INT
                        // here and widened to long in the result.
                        int CodInterno = await connection.QuerySingleAsync<int>(@"
                                                    INSERT INTO OSs
                                                        (Empresa, Ordem, DataAbertura, Cliente, Status, Tipo, Prioridade, [Planílha], [Observações], [Usuário], EventosOs, Getec, [Técnico], DataEntrega)
                                                    VALUES
                                                        (@Empresa, @Ordem, @DataAbertura, @Cliente, @Status, @Tipo, @Prioridade, @Planilha, @Observacoes, @Usuario, @EventosOs, @Getec, @Tecnico, @DataEntrega);
                                                    
                                                    SELECT CAST(SCOPE_IDENTITY() AS INT);",
                                                        inserirOsDto, transaction);
                        #endregion

                        // Commit comes only after the row is inserted, so the worksheet number,
                        // the counter increment and the order are kept together or not at all.
                        transaction.Commit();

                        return new AbrirOrdemServicoIntegracaoResult
                        {
                            Ordem = inserirOsDto.Ordem,
                            Planilha = inserirOsDto.Planilha,
                            CodInterno = CodInterno
                        };
                    }
                    catch (Exception ex)
                    {
                        // Rolling back undoes the counter increment and any insert done so far.
                        transaction.Rollback();
                        // Callers receive a plain Exception carrying only the original message.
                        // Neither the original type nor an inner exception is attached.
                        throw new Exception(ex.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Identifiers of the new order: the per-unit order number, the worksheet number and the OSs
    /// identity value.
    /// </summary>
    public class AbrirOrdemServicoIntegracaoResult
    {
        public long Ordem { get; set; }
        public long Planilha { get; set; }
        public long CodInterno { get; set; }
    }
}
