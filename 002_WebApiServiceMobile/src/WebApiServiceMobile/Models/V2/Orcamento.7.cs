using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Net.Http;
using System.Web.Http;
using System.Threading.Tasks;
using RestSharp;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        public async Task<Orcamento> GravaOrcamento(Orcamento orcamento, bool enviaOrcamento, int codUnidade)
        {
            try
            {
                if (codUnidade.Equals(0))
                {
                    codUnidade = Funcoes.RetornaCodUnidade(orcamento.codEmpresa);
                }

                var detalhaVeiculo = Convert.ToInt16(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade=270 And Unidade={codUnidade}", false).ToString().Trim()) != 0;

                orcamento.validade = DateTime.Now.AddDays(Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade=41 And Unidade={codUnidade}", false).ToString().Trim()));
                orcamento.CalcularTotais();

                // Verifica se existe o cliente
                if (orcamento.numOrcamento.Equals(0) && !orcamento.codCliente.Equals(0) && !orcamento.codCliente.Equals(Convert.ToInt32(Funcoes.Pesquisa("CodCliente", "Clientes", $"Isnull(Consumidor,0)<>0 And Unidade={codUnidade}", false))))
                {
                    orcamento.CGCCPF = Convert.ToString(Funcoes.Pesquisa("CGCCPF", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.inscricao = Convert.ToString(Funcoes.Pesquisa("InscriçãoEstadual", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    if (orcamento.inscricao.Equals(String.Empty))
                    {
                        orcamento.inscricao = (orcamento.CGCCPF.Length.Equals(14) ? String.Empty : "ISENTO");
                    }

                    orcamento.endereco = Convert.ToString(Funcoes.Pesquisa("Endereço", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.numCasa = Convert.ToString(Funcoes.Pesquisa("NumCasa", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.bairro = Convert.ToString(Funcoes.Pesquisa("Bairro", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.cidade = Convert.ToString(Funcoes.Pesquisa("Cidade", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.cep = Convert.ToString(Funcoes.Pesquisa("CEP", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.telefone = Convert.ToString(Funcoes.Pesquisa("Fone1", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.fax = Convert.ToString(Funcoes.Pesquisa("Fax", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.estado = Convert.ToString(Funcoes.Pesquisa("Estado", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                    orcamento.email = Convert.ToString(Funcoes.Pesquisa("Email", "Clientes", $"CodCliente={orcamento.codCliente}", false));
                }
                else if (orcamento.numOrcamento.Equals(0))
                {
                    orcamento.CGCCPF = (orcamento.CGCCPF != "") ? orcamento.CGCCPF : "000.000.000-00";
                    orcamento.inscricao = (orcamento.inscricao.Equals(String.Empty)) ? ((orcamento.CGCCPF.Count().Equals(14)) ? String.Empty : "ISENTO") : orcamento.inscricao;
                    orcamento.endereco = Convert.ToString(Funcoes.Pesquisa("Endereço", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.numCasa = Convert.ToString(Funcoes.Pesquisa("NumCasa", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.bairro = Convert.ToString(Funcoes.Pesquisa("Bairro", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.cidade = Convert.ToString(Funcoes.Pesquisa("Cidade", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.cep = Convert.ToString(Funcoes.Pesquisa("CEP", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.telefone = Convert.ToString(Funcoes.Pesquisa("Fone1", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.fax = Convert.ToString(Funcoes.Pesquisa("Fax", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.estado = Convert.ToString(Funcoes.Pesquisa("Estado", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                    orcamento.email = Convert.ToString(Funcoes.Pesquisa("Email", "Prospects", $"CodProspect={orcamento.codProspect}", false));
                }

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        if (orcamento.codInterno == 0)
                        {
                            orcamento.planilha = Funcoes.addPlanilha();

                            lock (new Object())
                            {
                                orcamento.numOrcamento = Funcoes.addNumOrcamento(orcamento.codEmpresa);
                            }

                            if (orcamento.codCliente == 0)
                            {
                                orcamento.codCliente = Convert.ToInt32(Funcoes.Pesquisa("CodCliente", "Clientes", $"Isnull(Consumidor,0)<>0 And Unidade={codUnidade}", false));
                            }

                            cmd.CommandText = @"Insert Into Orçamentos 
                                                     (NumOrçamento, Cliente, Empresa, Emissão, ClienteNome, CGCCPF, Inscrição, Endereço, Número, Bairro, Cidade, CEP, Fone, Fax, UF, Email, 
                                                     Vendedor, Usuário, Validade, FormaPagto, PréOrçamento, Observ, Status, PDesconto, Desconto, Comissão, ValorMonitoramento, TotalProdutos, 
                                                     TotalServiços, Planílha, Modalidade, CondiçãoPagto, Prospect, CodContato, PDescontoServiços, DescontoServiços, ValorComodato, HoraEmissão, 
                                                     ValorCrea, CodTabela, Titulo, TipoServiço, VeiculosQuantidade, VeiculosMensal, VeículosComodato, Gecom, VeículosSeguro, VeículosAssistência,
                                                     OrgãoEmissorRG, DataEmissãoRG, Pai, Mãe, Naturalidade, EstadoNaturalidade, Nascimento, Gênero, EstadoCivil, MesesRetornoLocação, valorEntrada,
                                                     ClienteNovo, UsuárioAbertura, VencimentoPor, NParcelas, VencInt, VencDias ) 
                                                Values 
                                                     (@NumOrcamento, @Cliente, @Empresa, @Emissao, @ClienteNome, @CGCCPF, @Inscricao, @Endereco, @Numero, @Bairro, @Cidade, @CEP, @Fone, @Fax, @UF, @Email,
                                                     @Vendedor, @Usuario, @Validade, @FormaPagto, @PreOrcamento, @Observacoes, @Status, @PDesconto, @Desconto, @Comissao, @ValorMonitoramento, @TotalProdutos, 
                                                     @TotalServicos, @Planilha, @Modalidade, @CondicaoPagto, @Prospect, @CodContato, @PDescontoServicos, @DescontoServicos, @ValorComodato, @HoraEmissao, 0,
                                                     @CodTabela, @Titulo, @TipoServico, @VeiculosQuantidade, @VeiculosMensal, @VeiculosComodato, @Gecom,  @VeiculosSeguro, @VeiculosAssistencia, @OrgaoEmissorRG,
                                                     @DataEmissaoRG, @Pai, @Mae, @Naturalidade, @EstadoNaturalidade, @Nascimento, @Genero, @EstadoCivil, @MesesRetornoLocacao, @valorEntrada, 0, @UsuarioAbertura,
                                                     @VencimentoPor, @NParcelas, @VencInt, @VencDias)";
                        }
                        else
                        {
                            cmd.CommandText = $@"Update Orçamentos Set FormaPagto=@FormaPagto, Observ=@Observacoes, PDesconto=@PDesconto, Desconto=@Desconto, ValorMonitoramento=@ValorMonitoramento, 
                                TotalProdutos=@TotalProdutos, TotalServiços=@TotalServicos, PréOrçamento = @PreOrcamento,  Modalidade=@Modalidade, CondiçãoPagto=@CondicaoPagto, PDescontoServiços=@PDescontoServicos, 
                                DescontoServiços=@DescontoServicos, ValorComodato=@ValorComodato, CodContato=@CodContato, CodTabela=@CodTabela, Titulo=@Titulo, TipoServiço=@TipoServico, 
                                VeiculosQuantidade=@VeiculosQuantidade, VeiculosMensal=@VeiculosMensal, VeículosComodato=@VeiculosComodato, Gecom=@Gecom, VeículosSeguro = @VeiculosSeguro, 
                                VeículosAssistência = @veiculosAssistencia, OrgãoEmissorRG = @orgaoEmissorRG, DataEmissãoRG = @dataEmissaoRG, Pai = @pai, Mãe = @Mae, Naturalidade = @Naturalidade, 
                                EstadoNaturalidade = @EstadoNaturalidade, Nascimento = @Nascimento, Gênero = @Genero, EstadoCivil = @EstadoCivil, MesesRetornoLocação = @MesesRetornoLocacao, 
                                CGCCPF = @CGCCPF, valorEntrada = @ValorEntrada, VencimentoPor = @VencimentoPor, NParcelas=  @NParcelas, VencInt = @VencInt, VencDias = @VencDias Where CodInterno={orcamento.codInterno}";
                        }

                        cmd.Parameters.Add("@NumOrcamento", SqlDbType.Int).Value = orcamento.numOrcamento;
                        cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = orcamento.codCliente;
                        cmd.Parameters.Add("@Empresa", SqlDbType.Int).Value = orcamento.codEmpresa;
                        cmd.Parameters.Add("@Emissao", SqlDbType.DateTime).Value = DateTime.Now;
                        cmd.Parameters.Add("@HoraEmissao", SqlDbType.DateTime).Value = new DateTime(1900, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                        cmd.Parameters.Add("@ClienteNome", SqlDbType.NVarChar).Value = orcamento.clienteNome;
                        cmd.Parameters.Add("@CGCCPF", SqlDbType.NVarChar).Value = orcamento.CGCCPF;
                        cmd.Parameters.Add("@Inscricao", SqlDbType.NVarChar).Value = (orcamento.inscricao.Equals(String.Empty) ? (orcamento.CGCCPF.Length.Equals(14) ? String.Empty : "ISENTO") : orcamento.inscricao);
                        cmd.Parameters.Add("@Endereco", SqlDbType.NVarChar).Value = orcamento.endereco;
                        cmd.Parameters.Add("@Numero", SqlDbType.NVarChar).Value = orcamento.numCasa;
                        cmd.Parameters.Add("@Bairro", SqlDbType.NVarChar).Value = orcamento.bairro;
                        cmd.Parameters.Add("@Cidade", SqlDbType.NVarChar).Value = orcamento.cidade;
                        cmd.Parameters.Add("@CEP", SqlDbType.NVarChar).Value = orcamento.cep;
                        cmd.Parameters.Add("@Fone", SqlDbType.NVarChar).Value = orcamento.telefone;
                        cmd.Parameters.Add("@Fax", SqlDbType.NVarChar).Value = orcamento.fax;
                        cmd.Parameters.Add("@UF", SqlDbType.NVarChar).Value = orcamento.estado;
                        cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = orcamento.email;
                        cmd.Parameters.Add("@Vendedor", SqlDbType.Int).Value = orcamento.codVendedor;
                        cmd.Parameters.Add("@Usuario", SqlDbType.NVarChar).Value = orcamento.usuario.ToUpper();
                        cmd.Parameters.Add("@UsuarioAbertura", SqlDbType.NVarChar).Value = orcamento.usuario.ToUpper();
                        cmd.Parameters.Add("@Validade", SqlDbType.DateTime).Value = orcamento.validade;
                        cmd.Parameters.Add("@FormaPagto", SqlDbType.Int).Value = orcamento.formaPagamento;
                        cmd.Parameters.Add("@PreOrcamento", SqlDbType.Int).Value = orcamento.preOrcamento;
                        cmd.Parameters.Add("@Observacoes", SqlDbType.NVarChar).Value = orcamento.observacoes;
                        cmd.Parameters.Add("@Status", SqlDbType.NVarChar).Value = orcamento.status;
                        cmd.Parameters.Add("@PDesconto", SqlDbType.Real).Value = orcamento.pDesconto;
                        cmd.Parameters.Add("@Desconto", SqlDbType.Money).Value = orcamento.desconto;
                        cmd.Parameters.Add("@Comissao", SqlDbType.Money).Value = 0;

                        if (orcamento.modalidade.Equals('R'))
                        {
                            cmd.Parameters.Add("@ValorMonitoramento", SqlDbType.Money).Value = Convert.ToDecimal(orcamento.totalRecorrentes - orcamento.valorComodato);
                        }
                        else
                        {
                            cmd.Parameters.Add("@ValorMonitoramento", SqlDbType.Money).Value = orcamento.valorMonitoramento;
                        }

                        //Calcula total de produtos antes e depois do desconto.
                        orcamento.totalProdutos = orcamento.produtos.Sum(x => orcamento.modalidade == 'V' || x.cobraLocado ? x.precoVenda * x.quantidade : decimal.Zero);

                        cmd.Parameters.Add("@ValorComodato", SqlDbType.Money).Value = orcamento.valorComodato;
                        cmd.Parameters.Add("@TotalProdutos", SqlDbType.Money).Value = orcamento.totalProdutos - (orcamento.totalProdutos * (orcamento.pDesconto / 100));
                        cmd.Parameters.Add("@TotalServicos", SqlDbType.Money).Value = orcamento.totalServicos - orcamento.descontoServ;
                        cmd.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                        cmd.Parameters.Add("@Modalidade", SqlDbType.NVarChar).Value = orcamento.modalidade;
                        cmd.Parameters.Add("@CondicaoPagto", SqlDbType.Int).Value = orcamento.condicaoPagamento;
                        cmd.Parameters.Add("@Prospect", SqlDbType.Int).Value = orcamento.codProspect;
                        cmd.Parameters.Add("@CodContato", SqlDbType.Int).Value = orcamento.codContato;
                        cmd.Parameters.Add("@PDescontoServicos", SqlDbType.Real).Value = orcamento.pDescontoServ;
                        cmd.Parameters.Add("@DescontoServicos", SqlDbType.Money).Value = orcamento.descontoServ;
                        cmd.Parameters.Add("@CodTabela", SqlDbType.Int).Value = orcamento.codTabelaPrecos;
                        cmd.Parameters.Add("@Titulo", SqlDbType.NVarChar).Value = orcamento.titulo;
                        cmd.Parameters.Add("@TipoServico", SqlDbType.Int).Value = orcamento.tipoServico;
                        cmd.Parameters.Add("@VeiculosMensal", SqlDbType.Money).Value = !detalhaVeiculo ? orcamento.veiculosMensal : decimal.Zero;
                        cmd.Parameters.Add("@VeiculosComodato", SqlDbType.Money).Value = !detalhaVeiculo ? orcamento.veiculosComodato : decimal.Zero;
                        cmd.Parameters.Add("@VeiculosSeguro", SqlDbType.Money).Value = !detalhaVeiculo ? orcamento.veiculosSeguro : decimal.Zero;
                        cmd.Parameters.Add("@VeiculosAssistencia", SqlDbType.Money).Value = !detalhaVeiculo ? orcamento.veiculosAssistencia : decimal.Zero;
                        cmd.Parameters.Add("@VeiculosQuantidade", SqlDbType.Int).Value = !detalhaVeiculo ? orcamento.veiculosQuantidade : orcamento.veiculos.Count;
                        cmd.Parameters.Add("@Gecom", SqlDbType.Int).Value = orcamento.gecom;
                        cmd.Parameters.Add("@OrgaoEmissorRG", SqlDbType.NVarChar).Value = orcamento.orgaoEmissorRG;
                        cmd.Parameters.Add("@DataEmissaoRG", SqlDbType.DateTime).Value = (orcamento.dataEmissaoRG.ToString().Equals("01/01/0001 00:00:00")) ? new DateTime(1899, 12, 30, 00, 00, 00) : orcamento.dataEmissaoRG;
                        cmd.Parameters.Add("@Pai", SqlDbType.NVarChar).Value = orcamento.pai;
                        cmd.Parameters.Add("@Mae", SqlDbType.NVarChar).Value = orcamento.mae;
                        cmd.Parameters.Add("@Naturalidade", SqlDbType.NVarChar).Value = orcamento.naturalidade;
                        cmd.Parameters.Add("@EstadoNaturalidade", SqlDbType.NVarChar).Value = orcamento.estadoNaturalidade;
                        cmd.Parameters.Add("@Nascimento", SqlDbType.DateTime).Value = (orcamento.nascimento.ToString().Equals("01/01/0001 00:00:00")) ? new DateTime(1899, 12, 30, 00, 00, 00) : orcamento.nascimento;
                        cmd.Parameters.Add("@Genero", SqlDbType.NVarChar).Value = orcamento.genero;
                        cmd.Parameters.Add("@EstadoCivil", SqlDbType.NVarChar).Value = orcamento.estadoCivil;
                        cmd.Parameters.Add("@ValorEntrada", SqlDbType.Money).Value = orcamento.valorEntrada;
                        cmd.Parameters.AddWithValue("@VencimentoPor", orcamento.condicaoFixado ? 2 : 1);
                        cmd.Parameters.AddWithValue("@NParcelas", orcamento.numParcelas == 0 ? 1 : orcamento.numParcelas);
                        cmd.Parameters.AddWithValue("@VencInt", orcamento.vencimentoPorMes ? 2 : 1);
                        if (orcamento.vencimentoPorMes)
                            cmd.Parameters.AddWithValue("@VencDias", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("@VencDias", orcamento.vencimentoEmDias);

                        if ((orcamento.codInterno == 0) && (!Convert.ToInt16(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 313 AND Unidade = {codUnidade}", false)).Equals((short)0))) // Verifica se está ligada.
                        {
                            cmd.Parameters.Add("@MesesRetornoLocacao", SqlDbType.Int).Value = Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", $"codEntidade = 313 And Unidade={codUnidade}", false));
                        }
                        else
                        {
                            cmd.Parameters.Add("@MesesRetornoLocacao", SqlDbType.Int).Value = orcamento.mesesRetornoLocacao;
                        }

                        cmd.ExecuteNonQuery();

                        // ------------------------------------------------------------------------------------------------------------------------
                        // Produtos
                        // ------------------------------------------------------------------------------------------------------------------------
                        cmd.CommandText = "Delete From OrçamentosProdutos Where Planílha=" + orcamento.planilha;
                        cmd.ExecuteNonQuery();

                        using (SqlConnection connPro = new SqlConnection(Funcoes.ConnString(false)))
                        {
                            connPro.Open();

                            orcamento.produtos.ForEach(produto =>
                            {
                                using (SqlCommand cmdPro = new SqlCommand())
                                {
                                    cmdPro.Connection = connPro;

                                    decimal valMonitoramento = produto.precoVenda - (produto.precoVenda * (orcamento.pDesconto / 100));

                                    cmdPro.CommandText = @"
                                        Insert Into OrçamentosProdutos 
                                        (CodProduto, Quantidade, Unitário, Total, Líquido, TotalLíquido, CobraLocado, CustoGerencial, Planílha, Descrição, ContaPontos, QuantidadePontos, GrupoOrçamento, PreçoReal, QtdadeSugerida, LocalInstalação ) Values 
                                        (@CodProduto, @Quantidade, @Unitario, @Total, @Liquido, @TotalLiquido, @CobraLocado, @CustoGerencial, @Planilha, @Descricao, @ContaPontos, @QuantidadePontos, @GrupoOrcamento, @PrecoReal, @QtdadeSugerida, @Observacao)";

                                    cmdPro.Parameters.Add("@CodProduto", SqlDbType.Int).Value = produto.codProduto;
                                    cmdPro.Parameters.Add("@Quantidade", SqlDbType.Real).Value = produto.quantidade;
                                    cmdPro.Parameters.Add("@QtdadeSugerida", SqlDbType.Real).Value = produto.quantidadeSugerida;
                                    cmdPro.Parameters.Add("@Unitario", SqlDbType.Money).Value = produto.precoVenda;
                                    cmdPro.Parameters.Add("@PrecoReal", SqlDbType.Money).Value = produto.unitario;
                                    cmdPro.Parameters.Add("@Total", SqlDbType.Money).Value = produto.precoVenda * produto.quantidade;
                                    cmdPro.Parameters.Add("@Liquido", SqlDbType.Money).Value = produto.cobraLocado ? valMonitoramento : produto.precoVenda;
                                    cmdPro.Parameters.Add("@TotalLiquido", SqlDbType.Money).Value = (produto.cobraLocado ? valMonitoramento : produto.precoVenda) * produto.quantidade;
                                    cmdPro.Parameters.Add("@CobraLocado", SqlDbType.Bit).Value = produto.cobraLocado;
                                    cmdPro.Parameters.Add("@CustoGerencial", SqlDbType.Money).Value = produto.custo;
                                    cmdPro.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                    cmdPro.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = produto.descricao;
                                    cmdPro.Parameters.Add("@GrupoOrcamento", SqlDbType.NVarChar).Value = produto.grupoOrcamento;
                                    cmdPro.Parameters.Add("@Observacao", SqlDbType.NVarChar).Value = produto.observacao ?? "";

                                    if (produto.pontos > 0)
                                    {
                                        cmdPro.Parameters.Add("@ContaPontos", SqlDbType.Bit).Value = true;
                                    }
                                    else
                                    {
                                        cmdPro.Parameters.Add("@ContaPontos", SqlDbType.Bit).Value = false;
                                    }

                                    cmdPro.Parameters.Add("@QuantidadePontos", SqlDbType.Float).Value = produto.pontos;

                                    cmdPro.ExecuteNonQuery();
                                }
                            });
                        }

                        // ------------------------------------------------------------------------------------------------------------------------
                        // Serviços
                        // ------------------------------------------------------------------------------------------------------------------------
                        cmd.CommandText = "Delete From OrçamentoServiços Where Planílha=" + orcamento.planilha;
                        cmd.ExecuteNonQuery();

                        using (SqlConnection connSer = new SqlConnection(Funcoes.ConnString(false)))
                        {
                            connSer.Open();

                            orcamento.servicos.ForEach(servico =>
                            {
                                using (SqlCommand cmdSer = new SqlCommand())
                                {
                                    cmdSer.Connection = connSer;
                                    cmdSer.CommandText = @"Insert Into OrçamentoServiços 
                                                            (CodServiço, Quantidade, Unitário, Total, CobraLocado, Planílha, Descrição, ContaPontos, Custo, CustoTotal, Bruto, TotalBruto, GrupoOrçamento, PreçoReal) Values 
                                                            (@CodServico, @Quantidade, @Unitario, @Total, @CobraLocado, @Planilha, @Descricao, @ContaPontos, @Custo, @CustoTotal, @Bruto, @TotalBruto, @GrupoOrcamento, @PrecoReal)";

                                    cmdSer.Parameters.Add("@CodServico", SqlDbType.Int).Value = servico.codServico;
                                    cmdSer.Parameters.Add("@Quantidade", SqlDbType.Real).Value = servico.quantidade;
                                    cmdSer.Parameters.Add("@Unitario", SqlDbType.Money).Value = servico.precoVenda;
                                    cmdSer.Parameters.Add("@Total", SqlDbType.Money).Value = servico.precoVenda * servico.quantidade;
                                    cmdSer.Parameters.Add("@CobraLocado", SqlDbType.Bit).Value = servico.cobraLocado;
                                    cmdSer.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                    cmdSer.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = servico.descricao;
                                    cmdSer.Parameters.Add("@ContaPontos", SqlDbType.Bit).Value = servico.somaPontos;
                                    cmdSer.Parameters.Add("@Custo", SqlDbType.Money).Value = servico.custo;
                                    cmdSer.Parameters.Add("@CustoTotal", SqlDbType.Money).Value = servico.custo * servico.quantidade;
                                    cmdSer.Parameters.Add("@Bruto", SqlDbType.Money).Value = (servico.bruto == decimal.Zero) ? servico.precoVenda : servico.bruto;
                                    cmdSer.Parameters.Add("@TotalBruto", SqlDbType.Money).Value = ((servico.bruto == decimal.Zero) ? servico.precoVenda : servico.bruto) * servico.quantidade;
                                    cmdSer.Parameters.Add("@GrupoOrcamento", SqlDbType.NVarChar).Value = servico.grupoOrcamento;
                                    cmdSer.Parameters.Add("@PrecoReal", SqlDbType.Money).Value = servico.precoReal;

                                    cmdSer.ExecuteNonQuery();
                                }
                            });
                        }

                        // ------------------------------------------------------------------------------------------------------------------------
                        // Serviços Adicionais
                        // ------------------------------------------------------------------------------------------------------------------------
                        cmd.CommandText = "Delete From OrçamentosServiçosAdicionais Where Planílha=" + orcamento.planilha;
                        cmd.ExecuteNonQuery();

                        using (SqlConnection connSerAd = new SqlConnection(Funcoes.ConnString(false)))
                        {
                            connSerAd.Open();

                            orcamento.servicosAdicionais.ForEach(servAd =>
                            {
                                using (SqlCommand cmdSerAd = new SqlCommand())
                                {
                                    cmdSerAd.Connection = connSerAd;
                                    cmdSerAd.CommandText = "Insert Into OrçamentosServiçosAdicionais (Planílha, CodServiço, ValorServiço, Manutenção, Observações, Quantidade, DescontoTotal) Values (@Planilha, @CodServico, @ValorServico, @Manutencao, @Observacoes, @Quantidade, @DescontoTotal)";

                                    cmdSerAd.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                    cmdSerAd.Parameters.Add("@CodServico", SqlDbType.Int).Value = servAd.codServico;
                                    cmdSerAd.Parameters.Add("@ValorServico", SqlDbType.Money).Value = servAd.valor;
                                    cmdSerAd.Parameters.Add("@Manutencao", SqlDbType.Bit).Value = servAd.manutencao;
                                    cmdSerAd.Parameters.Add("@Observacoes", SqlDbType.NVarChar).Value = servAd.observacao;
                                    cmdSerAd.Parameters.Add("@Quantidade", SqlDbType.Real).Value = servAd.quantidade;
                                    cmdSerAd.Parameters.Add("@DescontoTotal", SqlDbType.Money).Value = servAd.descontoTotal;

                                    cmdSerAd.ExecuteNonQuery();
                                }
                            });
                        }

                        // ------------------------------------------------------------------------------------------------------------------------
                        // Veículos
                        // ------------------------------------------------------------------------------------------------------------------------
                        cmd.CommandText = "Delete From OrçamentosVeículos Where Planílha=" + orcamento.planilha;
                        cmd.ExecuteNonQuery();

                        using (SqlConnection connVeiculo = new SqlConnection(Funcoes.ConnString(false)))
                        {
                            connVeiculo.Open();

                            orcamento.veiculos.ForEach(veiculo =>
                            {
                                using (SqlCommand cmdVeiculo = new SqlCommand())
                                {
                                    //excluir todo os veiculosServiçosAdicionais
                                    cmd.CommandText = $"Delete From OrçamentosVeículosServiçosAdicionais Where Planílha={orcamento.planilha} AND CodVeículoOrc = {veiculo.codInterno}";
                                    cmd.ExecuteNonQuery();

                                    cmdVeiculo.Connection = connVeiculo;
                                    cmdVeiculo.CommandText = @"Insert Into OrçamentosVeículos 
                                                            (Planílha, Placa, Observações, Modelo, Combustível, Ano, Cor, Renavam, Chassis, Panico, DataVencimentoContrato, Seguro, ValorSeguro, 
                                                            Assistência, ValorAssistência, UsaBloqueio, ValorBloqueio, ReleInvertido, ValorRastreamento, ValorLocação, Voltagem, TipoVeículo,
                                                            seguroCodPlano, seguroNomeSegurado, seguroCPFSegurado, seguroNascimentoSegurado, SeguroInícioVigência, SeguroFimVigência, Bloqueio) Values 
                                                            (@planilha, @Placa, @Observacao, @Modelo, @Combustivel, @Ano, @Cor, @Renavam, @Chassis, @Panico, @DataVencimentoContrato, @Seguro, @ValorSeguro, 
                                                            @Assistencia, @ValorAssistencia, @UsaBloqueio, @ValorBloqueio, @ReleInvertido, @ValorRastreamento, @ValorLocacao, @Voltagem, @TipoVeiculo,
                                                            @SeguroCodPlano, @SeguroNomeSegurado, @SeguroCPFSegurado, @SeguroNascimentoSegurado, @SeguroInicioVigencia, @SeguroFimVigencia, @Bloqueio)";

                                    cmdVeiculo.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                    cmdVeiculo.Parameters.Add("@Placa", SqlDbType.NVarChar).Value = veiculo.placa == null ? "" : veiculo.placa.ToUpper();
                                    cmdVeiculo.Parameters.Add("@Observacao", SqlDbType.NVarChar).Value = veiculo.observacao;
                                    cmdVeiculo.Parameters.Add("@Modelo", SqlDbType.NVarChar).Value = veiculo.modelo;
                                    cmdVeiculo.Parameters.Add("@Combustivel", SqlDbType.NVarChar).Value = veiculo.combustivel ?? "";
                                    cmdVeiculo.Parameters.Add("@Ano", SqlDbType.NVarChar).Value = veiculo.ano ?? "";
                                    cmdVeiculo.Parameters.Add("@Cor", SqlDbType.NVarChar).Value = veiculo.cor ?? "";
                                    cmdVeiculo.Parameters.Add("@Chassis", SqlDbType.NVarChar).Value = veiculo.chassis;
                                    cmdVeiculo.Parameters.Add("@Bloqueio", SqlDbType.NVarChar).Value = veiculo.bloqueio;
                                    cmdVeiculo.Parameters.Add("@Panico", SqlDbType.Bit).Value = veiculo.panico;

                                    if (veiculo.vencimentoContrato.ToString().Equals("01/01/0001 00:00:00"))
                                    {
                                        cmdVeiculo.Parameters.Add("@DataVencimentoContrato", SqlDbType.DateTime).Value = DBNull.Value;
                                    }
                                    else
                                    {
                                        cmdVeiculo.Parameters.Add("@DataVencimentoContrato", SqlDbType.DateTime).Value = veiculo.vencimentoContrato;
                                    }

                                    cmdVeiculo.Parameters.Add("@Seguro", SqlDbType.Bit).Value = veiculo.valorSeguro > 0 ? 1 : 0;
                                    cmdVeiculo.Parameters.Add("@ValorSeguro", SqlDbType.Money).Value = detalhaVeiculo ? veiculo.valorSeguro : 0;
                                    cmdVeiculo.Parameters.Add("@Assistencia", SqlDbType.Bit).Value = veiculo.valorAssistencia > 0 ? 1 : 0;
                                    cmdVeiculo.Parameters.Add("@ValorAssistencia", SqlDbType.Money).Value = detalhaVeiculo ? veiculo.valorAssistencia : 0;
                                    cmdVeiculo.Parameters.Add("@UsaBloqueio", SqlDbType.Bit).Value = veiculo.valorBloqueio > 0 ? 1 : 0;
                                    cmdVeiculo.Parameters.Add("@ValorBloqueio", SqlDbType.Money).Value = detalhaVeiculo ? veiculo.valorBloqueio : 0;
                                    cmdVeiculo.Parameters.Add("@ReleInvertido", SqlDbType.Bit).Value = veiculo.releInvertido;
                                    cmdVeiculo.Parameters.Add("@ValorRastreamento", SqlDbType.Money).Value = detalhaVeiculo ? veiculo.valorRastreamento : 0;
                                    cmdVeiculo.Parameters.Add("@ValorLocacao", SqlDbType.Money).Value = detalhaVeiculo ? veiculo.valorLocacao : 0;
                                    cmdVeiculo.Parameters.Add("@Voltagem", SqlDbType.NVarChar).Value = veiculo.voltagem;
                                    cmdVeiculo.Parameters.Add("@Renavam", SqlDbType.NVarChar).Value = veiculo.renavam ?? "";
                                    cmdVeiculo.Parameters.Add("@TipoVeiculo", SqlDbType.Int).Value = veiculo.tipoVeiculo;
                                    cmdVeiculo.Parameters.Add("@SeguroCodPlano", SqlDbType.Int).Value = veiculo.seguroCodPlano;
                                    cmdVeiculo.Parameters.Add("@SeguroNomeSegurado", SqlDbType.NVarChar).Value = veiculo.seguroNomeSegurado ?? "";
                                    cmdVeiculo.Parameters.Add("@SeguroCPFSegurado", SqlDbType.NVarChar).Value = veiculo.seguroCPFSegurado ?? "";

                                    if (veiculo.seguroNascimentoSegurado.ToString().Equals("01/01/0001 00:00:00"))
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroNascimentoSegurado", SqlDbType.DateTime).Value = DBNull.Value;
                                    }
                                    else
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroNascimentoSegurado", SqlDbType.DateTime).Value = veiculo.seguroNascimentoSegurado;
                                    }

                                    if (veiculo.seguroInicioVigencia.ToString().Equals("01/01/0001 00:00:00"))
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroInicioVigencia", SqlDbType.DateTime).Value = DBNull.Value;
                                    }
                                    else
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroInicioVigencia", SqlDbType.DateTime).Value = veiculo.seguroInicioVigencia;
                                    }

                                    if (veiculo.seguroFimVigencia.ToString().Equals("01/01/0001 00:00:00"))
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroFimVigencia", SqlDbType.DateTime).Value = DBNull.Value;
                                    }
                                    else
                                    {
                                        cmdVeiculo.Parameters.Add("@SeguroFimVigencia", SqlDbType.DateTime).Value = veiculo.seguroFimVigencia;
                                    }

                                    cmdVeiculo.ExecuteNonQuery();

                                    if (veiculo.servicosAdicionais.Count > 0)
                                    {
                                        veiculo.codInterno = Convert.ToInt32(Funcoes.Pesquisa("TOP 1 CodInterno", "OrçamentosVeículos", $"Planílha = {orcamento.planilha} ORDER BY CodInterno DESC", false));
                                    }
                                }

                                using (SqlCommand cmdVeiculoSerAd = new SqlCommand())
                                {
                                    cmdVeiculoSerAd.Connection = connVeiculo;
                                    veiculo.servicosAdicionais.ForEach(veiculoServAd =>
                                    {
                                        cmdVeiculoSerAd.CommandText = @"Insert Into OrçamentosVeículosServiçosAdicionais 
                                                        (Planílha, CodVeículoOrc, CodServiço, ValorServiço ) Values 
                                                        (@Planilha, @CodVeiculoOrcamento, @CodServico, @ValorServico)";

                                        cmdVeiculoSerAd.Parameters.Clear();

                                        cmdVeiculoSerAd.Parameters.Add("@Planilha", SqlDbType.Int).Value = veiculoServAd.planilha;
                                        cmdVeiculoSerAd.Parameters.Add("@CodVeiculoOrcamento", SqlDbType.Int).Value = veiculo.codInterno;
                                        cmdVeiculoSerAd.Parameters.Add("@CodServico", SqlDbType.Int).Value = veiculoServAd.codServico;
                                        cmdVeiculoSerAd.Parameters.Add("@ValorServico", SqlDbType.Money).Value = veiculoServAd.valorServico;
                                        cmdVeiculoSerAd.ExecuteNonQuery();
                                    });
                                }
                            });
                        }

                        // ------------------------------------------------------------------------------------------------------------------------
                        // Condições de Pagamento
                        // ------------------------------------------------------------------------------------------------------------------------
                        if (orcamento.condicoesPagamento != null && orcamento.condicoesPagamento.Count > 0)
                        {
                            cmd.CommandText = "Delete From OrçamentosCondições Where Planílha=" + orcamento.planilha;
                            cmd.ExecuteNonQuery();

                            using (SqlConnection connOrcCond = new SqlConnection(Funcoes.ConnString(false)))
                            {
                                connOrcCond.Open();

                                orcamento.condicoesPagamento.ForEach(condicaoPagamento =>
                                {
                                    using (SqlCommand cmdOrcCond = new SqlCommand())
                                    {
                                        cmdOrcCond.Connection = connOrcCond;
                                        cmdOrcCond.CommandText = "Insert Into OrçamentosCondições (Planílha, Condição) Values (@Planilha, @Condicao)";

                                        cmdOrcCond.Parameters.Clear();
                                        cmdOrcCond.Parameters.Add("@Planilha", SqlDbType.Int).Value = orcamento.planilha;
                                        cmdOrcCond.Parameters.Add("@Condicao", SqlDbType.Int).Value = condicaoPagamento.codCondicao;
                                        cmdOrcCond.ExecuteNonQuery();
                                    }
                                });
                            }
                        }
                    }
                }

                if (orcamento.codInterno == 0)
                {
                    Geolocalizacao.registraGeocoder(orcamento.codVendedor, orcamento.latitudeVendedor.ToString(), orcamento.longitudeVendedor.ToString(), orcamento.numOrcamento, orcamento.precisaoVendedor.ToString(), 'O');
                }

                if (orcamento.email != "" & enviaOrcamento)
                {
                    await EnviaOrcamento(orcamento, orcamento.email, true);
                }

                //Grava valores dos analistas
                if (!orcamento.codInterno.Equals(0))
                    OrcamentoEventos.gravarValores(orcamento);

                return (BuscarOrcamento(orcamento.numOrcamento, orcamento.codEmpresa));
            }
            catch (Exception e)
            {
                Handlers.LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
    }
}
