using Dapper;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices.ComTypes;
using WebApiServiceMobile.Handlers;

using WebApiServiceMobile.Models.DTOs;

namespace WebApiServiceMobile.Models.V2
{ 
    public class Orcamento
    {
        public Orcamento BuscarOrcamento( int numOrcamento, int codEmpresa)
        {
            try
            {
                // emp is the Unidade looked up from Empresas for codEmpresa. It, not codEmpresa,
                // is what the add-on and insurance-plan queries filter by as @codUnidade.
                int emp = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa, false));
                // auxnotas is loaded before any connection is opened and is passed to
                // PopularProdutosOrcamento once the header row has been read.
                Unidade.UnidadeModel auxnotas = Unidade.BuscarUnidadePorEmpresa(codEmpresa);
                // A fresh instance is filled and returned; the instance this method is called on
                // is never modified.
                Orcamento modelo = new Orcamento();
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var command = new SqlCommand())
                    {
                        // The company filter is built by joining integers from
                        // retornaEmpresasConcilidas into an IN list, so the quote number is
                        // matched across every company that list returns. The result is ordered by
                        // Emissão descending and only the first row is read, so the most recently
                        // issued matching quote wins when several companies share a number.
                        command.CommandText = string.Format(@"WITH aceite AS (SELECT MAX(Ace_Codigo) AS Ace_Codigo, Orc_Codigo FROM AceiteDigital GROUP BY Orc_Codigo)
                                            SELECT 
	                                            o.*, 
	                                            (
		                                            SELECT ISNULL(SUM(ValorServiço), 0) FROM OrçamentosServiçosAdicionais WHERE Planílha = o.Planílha 
	                                            ) AS totalServADD,
	                                            ((VeiculosMensal + VeículosComodato + VeículosSeguro + VeículosAssistência) * o.VeiculosQuantidade) as valorRastreamento,
	                                            ad.Ace_Codigo, ad.Ace_Status, ad.Ace_Pdf, Ace_Email,
                                                fp.FormaPagto as FormaPagamentoDescreve, fp.LimiteDesconto, fp.LimiteDescontoServ
                                            FROM Orçamentos o 
	                                            LEFT JOIN aceite uad ON (uad.Orc_Codigo = o.codInterno)
	                                            LEFT JOIN AceiteDigital ad ON (ad.Ace_Codigo = uad.Ace_Codigo)
                                                LEFT JOIN FormasPagto fp ON (fp.CodFormaPagto = o.FormaPagto)
                                            WHERE NumOrçamento = @numOrcamento AND Empresa IN ({0})Order By Emissão Desc", string.Join(",", Funcoes.retornaEmpresasConcilidas(codEmpresa)));

                        command.Parameters.Add("@numOrcamento", SqlDbType.Int).Value = numOrcamento;
                        command.Connection = conn;

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                modelo.codInterno = Convert.ToInt32(Funcoes.DbNull(reader, "CodInterno"));
                                modelo.numOrcamento = Convert.ToInt32(Funcoes.DbNull(reader, "NumOrçamento"));
                                modelo.codCliente = Convert.ToInt32(Funcoes.DbNull(reader, "Cliente"));
                                // ClienteNovo is true only for exactly 1; any other number,
                                // including a null read as zero, means an existing customer.
                                modelo.clienteNovo = Convert.ToInt32(Funcoes.DbNull(reader, "ClienteNovo")) == 1 ? true : false;
                                modelo.codEmpresa = Convert.ToInt32(Funcoes.DbNull(reader, "Empresa"));
                                modelo.emissao = Convert.ToDateTime(reader["Emissão"]);
                                modelo.clienteNome = reader["ClienteNome"].ToString();
                                modelo.codVendedor = Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"));
                                modelo.gecom = Convert.ToInt32(Funcoes.DbNull(reader, "Gecom"));
                                // A Gecom of zero means none is set, so the name lookup is skipped
                                // and an empty name is stored.
                                if (modelo.gecom != 0)
                                {
                                    modelo.gecomNome = Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + modelo.gecom, false));
                                }
                                else
                                {
                                    modelo.gecomNome = "";
                                }


                                // Ace_Codigo is null when the quote has no digital acceptance;
                                // DbNull is relied on to turn that into something Convert.ToInt32
                                // accepts.
                                modelo.aceDigitalCodigo = Convert.ToInt32(Funcoes.DbNull(reader, "Ace_Codigo"));

                                string status = Convert.ToString(Funcoes.DbNull(reader, "Ace_Status"));
                                // Maps the single-letter acceptance code to its display text. Any
                                // other value, including the null produced when no acceptance row
                                // was joined, becomes "Sem Aceite".
                                modelo.aceDigitalStatus = status == "A" ? "Aberto" : status == "C" ? "Cancelado" : status == "F" ? "Fechado" : status == "N" ? "Negado" : "Sem Aceite";
                                modelo.aceDigitalPdf = Convert.ToString(Funcoes.DbNull(reader, "Ace_Pdf"));
                                modelo.aceDigitalEmail = Convert.ToString(Funcoes.DbNull(reader, "Ace_Email"));
                                modelo.usuario = reader["Usuário"].ToString();
                                modelo.formaPagamento = Convert.ToInt32(Funcoes.DbNull(reader, "FormaPagto"));
                                modelo.formaPagamentoDescreve = Convert.ToString(Funcoes.DbNull(reader, "FormaPagamentoDescreve")).ToUpper().Trim();
                                modelo.limiteDescontoProduto = Convert.ToDecimal(Funcoes.DbNull(reader, "LimiteDesconto"));
                                modelo.limiteDescontoServico = Convert.ToDecimal(Funcoes.DbNull(reader, "LimiteDescontoServ"));
                                modelo.condicaoPagamento = Convert.ToInt32(Funcoes.DbNull(reader, "CondiçãoPagto"));
                                modelo.preOrcamento = Convert.ToInt32(Funcoes.DbNull(reader, "PréOrçamento"));
                                // The description is looked up by the pre-quote code. An empty
                                // result is replaced with "EM BRANCO" so the field is never blank.
                                modelo.preOrcamentoDescreve = Convert.ToString(Funcoes.Pesquisa("Descrição", "PréOrçamento", "CodInterno=" + modelo.preOrcamento, false)).ToUpper().Trim();
                                if(modelo.preOrcamentoDescreve == "")
                                {
                                    modelo.preOrcamentoDescreve = "EM BRANCO";
                                }
                                modelo.observacoes = reader["Observ"].ToString();
                                modelo.status = reader["Status"].ToString();
                                modelo.valorMonitoramento = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorMonitoramento"));
                                modelo.valorComodato = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorComodato"));
                                modelo.desconto = Convert.ToDecimal(Funcoes.DbNull(reader, "Desconto"));
                                modelo.pDesconto = Convert.ToDecimal(Funcoes.DbNull(reader, "PDesconto"));
                                modelo.modalidade = Convert.ToChar(Funcoes.DbNull(reader, "Modalidade"));
                                // valorRastreamento is computed in the query as (VeiculosMensal +
                                // VeículosComodato + VeículosSeguro + VeículosAssistência) *
                                // VeiculosQuantidade, so 10 + 5 + 3 + 2 per vehicle with 4
                                // vehicles gives 80. Any change to the per-vehicle columns must be
                                // mirrored in that SQL expression.
                                modelo.totalRastreamento = Convert.ToDecimal(Funcoes.DbNull(reader, "valorRastreamento"));

                                // Modality 'R' totals recurring charges from the tracking value.
                                // Every other modality uses monitoring plus loan (comodato). Both
                                // branches add the add-on services total, so they differ only in
                                // which base value is counted.
                                if (modelo.modalidade.Equals('R'))
                                {
                                    // totalServADD is already wrapped in ISNULL(SUM(...), 0) in
                                    // the query, so a quote with no add-on services adds zero here
                                    // instead of failing the conversion.
                                    modelo.totalRecorrentes = Convert.ToDecimal(Funcoes.DbNull(reader, "totalServADD")) + modelo.totalRastreamento;
                                }
                                else
                                {
                                    modelo.totalRecorrentes = Convert.ToDecimal(Funcoes.DbNull(reader, "totalServADD")) + modelo.valorMonitoramento + modelo.valorComodato;
                                }


                                modelo.planilha = Convert.ToInt32(Funcoes.DbNull(reader, "Planílha"));
                                modelo.codProspect = Convert.ToInt32(Funcoes.DbNull(reader, "Prospect"));
                                modelo.codContato = Convert.ToInt32(Funcoes.DbNull(reader, "CodContato"));
                                modelo.nomeContato = Convert.ToString(Funcoes.Pesquisa("Nome", "ProspectsContatos", "CodContato=" + modelo.codContato, false)).ToUpper().Trim();
                                modelo.descontoServ = Convert.ToDecimal(Funcoes.DbNull(reader, "DescontoServiços"));
                                modelo.pDescontoServ = Convert.ToDecimal(Funcoes.DbNull(reader, "PDescontoServiços"));
                                modelo.veiculosSeguro = Convert.ToDecimal(Funcoes.DbNull(reader, "VeículosSeguro"));
                                modelo.veiculosAssistencia = Convert.ToDecimal(Funcoes.DbNull(reader, "VeículosAssistência"));
                                modelo.valorEntrada = Convert.ToDouble(Funcoes.DbNull(reader, "valorEntrada"));
                                modelo.CGCCPF = Convert.ToString(Funcoes.DbNull(reader, "CGCCPF"));
                                modelo.inscricao = Convert.ToString(Funcoes.DbNull(reader, "Inscrição"));
                                modelo.endereco = Convert.ToString(Funcoes.DbNull(reader, "Endereço"));
                                modelo.numCasa = Convert.ToString(Funcoes.DbNull(reader, "Número"));
                                modelo.bairro = Convert.ToString(Funcoes.DbNull(reader, "Bairro"));
                                modelo.cidade = Convert.ToString(Funcoes.DbNull(reader, "Cidade"));
                                modelo.estado = Convert.ToString(Funcoes.DbNull(reader, "UF"));
                                modelo.telefone = Convert.ToString(Funcoes.DbNull(reader, "Fone"));
                                modelo.fax = Convert.ToString(Funcoes.DbNull(reader, "Fax"));
                                modelo.celular = Convert.ToString(Funcoes.DbNull(reader, "Celular"));
                                modelo.cep = Convert.ToString(Funcoes.DbNull(reader, "CEP"));
                                // Validade, Fechamento, birth and RG dates go through
                                // Convert.ToDateTime, so a null must come back from DbNull as a
                                // value that converts.
                                modelo.validade = Convert.ToDateTime(Funcoes.DbNull(reader, "Validade"));
                                modelo.orgaoEmissorRG = Convert.ToString(Funcoes.DbNull(reader, "OrgãoEmissorRG"));
                                modelo.dataEmissaoRG = Convert.ToDateTime(Funcoes.DbNull(reader, "DataEmissãoRG"));
                                modelo.mesesRetornoLocacao = Convert.ToInt32(Funcoes.DbNull(reader, "MesesRetornoLocação"));
                                modelo.titulo = Convert.ToString(Funcoes.DbNull(reader, "Titulo"));
                                modelo.tipoServico = Convert.ToInt32(Funcoes.DbNull(reader, "TipoServiço"));
                                // The description for TipoServiço is read from DadosEntidades
                                // entity 249 with the code compared as text. An empty result falls
                                // back to "Monitoramento".
                                modelo.descreveTipoServico = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=249 And Codigo='" + modelo.tipoServico + "'", false)).Trim();
                                if(modelo.descreveTipoServico == "")
                                {
                                    modelo.descreveTipoServico = "Monitoramento";
                                }
                                modelo.fantasia = Convert.ToString(Funcoes.DbNull(reader, "Fantasia"));
                                modelo.inscricaoMunicipal = Convert.ToString(Funcoes.DbNull(reader, "InscriçãoMunicipal"));
                                modelo.complEndereco = Convert.ToString(Funcoes.DbNull(reader, "ComplEndereço"));
                                modelo.email = Convert.ToString(Funcoes.DbNull(reader, "Email"));
                                modelo.cobEndereco = Convert.ToString(Funcoes.DbNull(reader, "EndereçoCobrança"));
                                modelo.cobNumCasa = Convert.ToString(Funcoes.DbNull(reader, "NumCasaCobrança"));
                                modelo.cobBairro = Convert.ToString(Funcoes.DbNull(reader, "BairroCobrança"));
                                modelo.cobFone = Convert.ToString(Funcoes.DbNull(reader, "TelefoneCobrança"));
                                modelo.cobCidade = Convert.ToString(Funcoes.DbNull(reader, "CidadeCobrança"));
                                modelo.cobEstado = Convert.ToString(Funcoes.DbNull(reader, "EstadoCobrança"));
                                modelo.cobCEP = Convert.ToString(Funcoes.DbNull(reader, "CEPCobrança"));
                                modelo.cobEmail = Convert.ToString(Funcoes.DbNull(reader, "EmailCobrança"));
                                modelo.nfEndereco = Convert.ToString(Funcoes.DbNull(reader, "EndereçoNF"));
                                modelo.nfNumCasa = Convert.ToString(Funcoes.DbNull(reader, "NumCasaNF"));
                                modelo.nfBairro = Convert.ToString(Funcoes.DbNull(reader, "BairroNF"));
                                modelo.nfCidade = Convert.ToString(Funcoes.DbNull(reader, "CidadeNF"));
                                modelo.nfEstado = Convert.ToString(Funcoes.DbNull(reader, "EstadoNF"));
                                modelo.nfCEP = Convert.ToString(Funcoes.DbNull(reader, "CEPNF"));
                                modelo.nfEmail = Convert.ToString(Funcoes.DbNull(reader, "EmailNotaDigital"));
                                modelo.representante = Convert.ToString(Funcoes.DbNull(reader, "Representante"));
                                modelo.repEndereco = Convert.ToString(Funcoes.DbNull(reader, "EndereçoRepresentante"));
                                modelo.repNumCasa = Convert.ToString(Funcoes.DbNull(reader, "NumRepresentante"));
                                modelo.repBairro = Convert.ToString(Funcoes.DbNull(reader, "BairroRepresentante"));
                                modelo.repCidade = Convert.ToString(Funcoes.DbNull(reader, "CidadeRepresentante"));
                                modelo.repEstado = Convert.ToString(Funcoes.DbNull(reader, "EstadoRepresentante"));
                                modelo.repRG = Convert.ToString(Funcoes.DbNull(reader, "RGRepresentante"));
                                modelo.repCPF = Convert.ToString(Funcoes.DbNull(reader, "CPFRepresentante"));
                                modelo.repCEP = Convert.ToString(Funcoes.DbNull(reader, "CepRepresentante"));
                                modelo.comuFone = Convert.ToBoolean(Funcoes.DbNull(reader, "Telefone"));
                                modelo.comuGPRS = Convert.ToBoolean(Funcoes.DbNull(reader, "GPRS"));
                                modelo.comuRadio = Convert.ToBoolean(Funcoes.DbNull(reader, "Radio"));
                                modelo.comuInternet = Convert.ToBoolean(Funcoes.DbNull(reader, "Internet"));
                                modelo.comuFoneHoraTeste = Convert.ToString(Funcoes.DbNull(reader, "HoraTeste"));
                                modelo.comuTesteRadio = Convert.ToInt32(Funcoes.DbNull(reader, "TesteRadio"));
                                modelo.comuTipoInternet = Convert.ToString(Funcoes.DbNull(reader, "TipoInternet"));
                                modelo.comuArea = Convert.ToString(Funcoes.DbNull(reader, "Area"));
                                modelo.comuFormaPagto = Convert.ToString(Funcoes.DbNull(reader, "FPgto"));
                                modelo.estadoCivil = Convert.ToString(Funcoes.DbNull(reader, "estadoCivil"));
                                modelo.naturalidade = Convert.ToString(Funcoes.DbNull(reader, "naturalidade"));
                                modelo.genero = Convert.ToString(Funcoes.DbNull(reader, "Gênero"));
                                modelo.nascimento = Convert.ToDateTime(Funcoes.DbNull(reader, "nascimento"));
                                modelo.pai = Convert.ToString(Funcoes.DbNull(reader, "pai"));
                                modelo.mae = Convert.ToString(Funcoes.DbNull(reader, "mãe"));
                                modelo.estadoNaturalidade = Convert.ToString(Funcoes.DbNull(reader, "EstadoNaturalidade"));

                                //add na lista de produtos
                                modelo.produtos = new List<OrcamentosProdutos>();

                                //add na lista de servicos
                                modelo.servicos = new List<OrcamentoServicos>();

                                //add na lista de servicos adicionais
                                modelo.servicosAdicionais = new List<ServicosAdicionais>();

                                //add na lista de veiculos
                                modelo.veiculos = new List<Veiculo>();

                                modelo.condicoesPagamento = new List<FormaPagamento.CondicoesPagamento>();

                                modelo.codTabelaPrecos = Convert.ToInt32(Funcoes.DbNull(reader, "CodTabela"));

                                // Price table code zero stands for the default table, which has no
                                // row in ProdutosTabelas, so its name is set directly.
                                if (modelo.codTabelaPrecos == 0)
                                {
                                    modelo.nomeTabelaPrecos = "PADRÃO";
                                }
                                else
                                {
                                    modelo.nomeTabelaPrecos = Convert.ToString(Funcoes.Pesquisa("Nome", "ProdutosTabelas", "CodInterno=" + modelo.codTabelaPrecos, false));
                                }

                                modelo.veiculosQuantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "VeiculosQuantidade"));
                                modelo.veiculosMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "VeiculosMensal"));
                                modelo.veiculosComodato = Convert.ToDecimal(Funcoes.DbNull(reader, "VeículosComodato"));
                                modelo.contatoJuridica1 = Convert.ToString(Funcoes.DbNull(reader, "ContatoJurídica1"));
                                modelo.fechamento = Convert.ToDateTime(Funcoes.DbNull(reader, "Fechamento"));
                                // VencimentoPor equal to 2 marks a fixed due-date condition; every
                                // other value, zero included, is not fixed.
                                modelo.condicaoFixado = Convert.ToInt32(Funcoes.DbNull(reader, "VencimentoPor")) == 2;
                                modelo.numParcelas = Convert.ToInt32(Funcoes.DbNull(reader, "NParcelas"));
                                // VencInt equal to 2 means due dates are counted by month;
                                // otherwise vencimentoEmDias holds the interval in days.
                                modelo.vencimentoPorMes = Convert.ToInt32(Funcoes.DbNull(reader, "VencInt")) == 2 ? true : false;
                                modelo.vencimentoEmDias = Convert.ToInt32(Funcoes.DbNull(reader, "VencDias"));

                                // Products and services are populated before CalcularTotais runs,
                                // so the totals see the item lists. Keep this order if new item
                                // loaders are added.
                                modelo.PopularProdutosOrcamento(auxnotas);

                                modelo.PopularServicoOrcamento();

                                // Totals are calculated before the add-on services and vehicles
                                // below are loaded, so those lists are still empty at this point.
                                modelo.CalcularTotais();

                                // captura os serviços adicionais do orçamento
                                using (var conn2 = new SqlConnection(Funcoes.ConnString(false)))
                                {
                                    conn2.Open();

                                    using (var command2 = new SqlCommand())
                                    {

                                        // The description and minimum price come from correlated
                                        // subqueries. An add-on with no minimum configured for
                                        // this unit yields a null valorMinimo, which is read below
                                        // as the DbNull default.
                                        command2.CommandText = @"Select *, 
                                                                    (Select Descrição From ServiçosAdicionais Where CodInterno=OrçamentosServiçosAdicionais.CodServiço) As Descreve,
                                                                    (Select ValorMínimo From ServiçosAdicionaisMínimo Where CodServiço=OrçamentosServiçosAdicionais.CodServiço AND Unidade = @codUnidade) As valorMinimo From OrçamentosServiçosAdicionais WHERE Planílha=@planilha Order By CodInterno";

                                        command2.Parameters.Add("@codUnidade", SqlDbType.Int).Value = emp;
                                        command2.Parameters.Add("@planilha", SqlDbType.Int).Value = modelo.planilha;
                                        command2.Connection = conn2;

                                        using (var reader2 = command2.ExecuteReader())
                                        {
                                            while (reader2.Read())
                                            {
                                                ServicosAdicionais s = new ServicosAdicionais();

                                                s.codServico = Convert.ToInt32(Funcoes.DbNull(reader2, "CodServiço"));
                                                s.descreve = Funcoes.DbNull(reader2, "Descreve").ToString();
                                                s.valor = Convert.ToDecimal(Funcoes.DbNull(reader2, "ValorServiço"));
                                                s.manutencao = Convert.ToBoolean(Funcoes.DbNull(reader2, "Manutenção"));
                                                s.observacao = Funcoes.DbNull(reader2, "Observações").ToString();
                                                s.descontoTotal = Convert.ToDecimal(Funcoes.DbNull(reader2, "DescontoTotal"));
                                                s.quantidade = Convert.ToDecimal(Funcoes.DbNull(reader2, "Quantidade"));
                                                // valorMinimo is the minimum price for this service
                                                // at the unit held in emp, not at codEmpresa.
                                                s.valorMinimo = Convert.ToDecimal(Funcoes.DbNull(reader2, "valorMinimo"));
                                                modelo.servicosAdicionais.Add(s);
                                            }

                                        }

                                    }
                                }

                                // captura os veiculos do orçamento
                                using (var conn3 = new SqlConnection(Funcoes.ConnString(false)))
                                {
                                    conn3.Open();

                                    using (var command3 = new SqlCommand())
                                    {

                                        // Vehicles and their add-ons are keyed by the quote's
                                        // Planílha, not by the quote number, so every quote
                                        // sharing a worksheet sees the same vehicles.
                                        command3.CommandText = @"SELECT CodInterno, Planílha, Placa, Observações, Modelo, Combustível, Ano, Cor, Renavam, Chassis, Bloqueio, Panico, DataVencimentoContrato, Seguro, ValorSeguro, 
                                                                    Assistência, ValorAssistência, UsaBloqueio, ValorBloqueio, ReleInvertido, ValorRastreamento, ValorLocação, Voltagem, TipoVeículo,
                                                                    seguroCodPlano, seguroNomeSegurado, seguroCPFSegurado, seguroNascimentoSegurado, SeguroInícioVigência, SeguroFimVigência
                                                                    FROM OrçamentosVeículos WHERE Planílha=@planilha Order By CodInterno";

                                        command3.Parameters.Add("@planilha", SqlDbType.Int).Value = modelo.planilha;
                                        command3.Connection = conn3;

                                        using (var reader3 = command3.ExecuteReader())
                                        {
                                            while (reader3.Read())
                                            {
                                                Veiculo v = new Veiculo();

                                                v.codInterno = Convert.ToInt32(Funcoes.DbNull(reader3, "codInterno"));
                                                v.planilha = Convert.ToInt32(Funcoes.DbNull(reader3, "Planílha"));
                                                v.placa = Convert.ToString(Funcoes.DbNull(reader3, "Placa"));
                                                v.observacao = Convert.ToString(Funcoes.DbNull(reader3, "Observações"));
                                                v.modelo = Convert.ToString(Funcoes.DbNull(reader3, "Modelo"));
                                                v.combustivel = Convert.ToString(Funcoes.DbNull(reader3, "Combustível"));
                                                v.ano = Convert.ToString(Funcoes.DbNull(reader3, "Ano"));
                                                v.cor = Convert.ToString(Funcoes.DbNull(reader3, "Cor"));
                                                v.renavam = Convert.ToString(Funcoes.DbNull(reader3, "Renavam"));
                                                v.chassis = Convert.ToString(Funcoes.DbNull(reader3, "Chassis"));
                                                v.bloqueio = Convert.ToInt32(Funcoes.DbNull(reader3, "Bloqueio"));
                                                v.panico = Convert.ToInt32(Funcoes.DbNull(reader3, "Panico"));
                                                v.vencimentoContrato = Convert.ToDateTime(Funcoes.DbNull(reader3, "DataVencimentoContrato"));
                                                v.seguro = Convert.ToInt32(Funcoes.DbNull(reader3, "Seguro"));
                                                v.valorSeguro = Convert.ToDouble(Funcoes.DbNull(reader3, "ValorSeguro"));
                                                v.assistencia = Convert.ToInt32(Funcoes.DbNull(reader3, "Assistência"));
                                                v.valorAssistencia = Convert.ToDouble(Funcoes.DbNull(reader3, "ValorAssistência"));
                                                v.tipoVeiculo = Convert.ToInt32(Funcoes.DbNull(reader3, "TipoVeículo"));
                                                v.usaBloqueio = Convert.ToInt32(Funcoes.DbNull(reader3, "UsaBloqueio"));
                                                v.valorBloqueio = Convert.ToDouble(Funcoes.DbNull(reader3, "ValorBloqueio"));
                                                v.releInvertido = Convert.ToInt32(Funcoes.DbNull(reader3, "ReleInvertido"));
                                                v.valorRastreamento = Convert.ToDouble(Funcoes.DbNull(reader3, "ValorRastreamento"));
                                                v.valorLocacao = Convert.ToDouble(Funcoes.DbNull(reader3, "ValorLocação"));
                                                v.voltagem = Convert.ToString(Funcoes.DbNull(reader3, "Voltagem"));
                                                // tipoVeiculo is assigned a second time from the
                                                // same column, so the value is unchanged.
                                                v.tipoVeiculo = Convert.ToInt32(Funcoes.DbNull(reader3, "TipoVeículo"));
                                                v.seguroNomeSegurado = Convert.ToString(Funcoes.DbNull(reader3, "seguroNomeSegurado"));
                                                v.seguroCPFSegurado = Convert.ToString(Funcoes.DbNull(reader3, "seguroCPFSegurado"));
                                                v.seguroNascimentoSegurado = Convert.ToDateTime(Funcoes.DbNull(reader3, "seguroNascimentoSegurado"));
                                                v.seguroInicioVigencia = Convert.ToDateTime(Funcoes.DbNull(reader3, "SeguroInícioVigência"));
                                                v.seguroFimVigencia = Convert.ToDateTime(Funcoes.DbNull(reader3, "SeguroFimVigência"));

                                                // captura os serviços adicionais dos veiculos
                                                v.servicosAdicionais = new List<Veiculo.VeiculoServicosAdicionais>();

                                                // One extra connection and query run per vehicle, so
                                                // a quote with n vehicles issues n add-on queries.
                                                using (var conn4 = new SqlConnection(Funcoes.ConnString(false)))
                                                {
                                                    conn4.Open();

                                                    using (var command4 = new SqlCommand())
                                                    {
                                                        command4.CommandText = @"SELECT sa.Descrição, osa.codInterno, osa.Planílha, osa.CodVeículoOrc, osa.CodServiço, osa.ValorServiço,
                                                                                                     sp.codInterno AS codPlanoSeguradora, sp.Descrição as descricaoPlano, sp.valor as valorPlano, 
                                                                                                     sp.Seguradora as codSeguradora, sp.ProdutoSeguradora, sp.PlanoProduto, sp.Ativo as planoAtivo, 
                                                                                                     sp.Unidade as unidadePlano, sp.SeguroLimiteIdade, sp.SeguroLimiteAnoVeículo
                                                                                              FROM OrçamentosVeículosServiçosAdicionais osa
                                                                                              INNER JOIN ServiçosAdicionais sa on (sa.CodInterno = osa.CodServiço)
                                                                                              LEFT JOIN SeguradorasPlanos sp ON (sa.CodPlanoSeguradora = sp.CodInterno AND sp.Unidade = @codUnidade)
                                                                                              WHERE osa.Planílha = @planilha AND osa.CodVeículoOrc = @codVeiculo";

                                                        command4.Parameters.AddWithValue("@codUnidade", emp);
                                                        command4.Parameters.AddWithValue("@planilha", modelo.planilha);
                                                        command4.Parameters.AddWithValue("@codVeiculo", v.codInterno);

                                                        command4.Connection = conn4;

                                                        using (var reader4 = command4.ExecuteReader())
                                                        {
                                                            while (reader4.Read())
                                                            {
                                                                Veiculo.VeiculoServicosAdicionais vSA = new Veiculo.VeiculoServicosAdicionais
                                                                {
                                                                    descricao = Convert.ToString(Funcoes.DbNull(reader4, "Descrição")),
                                                                    codInterno = Convert.ToInt32(Funcoes.DbNull(reader4, "codInterno")),
                                                                    planilha = Convert.ToInt32(Funcoes.DbNull(reader4, "Planílha")),
                                                                    codVeiculoOrc = Convert.ToInt32(Funcoes.DbNull(reader4, "CodVeículoOrc")),
                                                                    codServico = Convert.ToInt32(Funcoes.DbNull(reader4, "CodServiço")),
                                                                    valorServico = Convert.ToInt32(Funcoes.DbNull(reader4, "ValorServiço")),
                                                                    seguradoraPlano = new ServicosAdicionais.SeguradoraPlano()
                                                                    {
                                                                        codInterno = Convert.ToInt32(Funcoes.DbNull(reader4, "codPlanoSeguradora")),
                                                                        descricao = Convert.ToString(Funcoes.DbNull(reader4, "descricaoPlano")),
                                                                        valor = Convert.ToDecimal(Funcoes.DbNull(reader4, "valorPlano")),
                                                                        codSeguradora = Convert.ToInt32(Funcoes.DbNull(reader4, "codSeguradora")),
                                                                        produtoSeguradora = Convert.ToString(Funcoes.DbNull(reader4, "ProdutoSeguradora")),
                                                                        planoProduto = Convert.ToString(Funcoes.DbNull(reader4, "PlanoProduto")),
                                                                        ativo = Convert.ToBoolean(Funcoes.DbNull(reader4, "planoAtivo")),
                                                                        unidade = Convert.ToInt32(Funcoes.DbNull(reader4, "unidadePlano")),
                                                                        seguroLimiteIdade = Convert.ToInt32(Funcoes.DbNull(reader4, "SeguroLimiteIdade")),
                                                                        seguroLimiteAnoVeiculo = Convert.ToInt32(Funcoes.DbNull(reader4, "SeguroLimiteAnoVeículo")),
                                                                    },
                                                                };

                                                                v.servicosAdicionais.Add(vSA);
                                                            }
                                                        }
                                                    }
                                                }

                                                modelo.veiculos.Add(v);
                                            }
                                        }
                                    }
                                }



                                // Loads contract values from the linked customer record. When no
                                // customer matches codCliente, cliente is left unset rather than
                                // filled with an empty object.
                                using (var conn3 = new SqlConnection(Funcoes.ConnString(false)))
                                {
                                    conn3.Open();

                                    using (var command3 = new SqlCommand())
                                    {

                                        // The select list names valorComodato twice; only one
                                        // ValorComodato value is read below.
                                        command3.CommandText = @"SELECT ValorME,ValorComodato,ValorNF, valorComodato, PrimeiroFaturamento, ContatoRepresentante, MotivoCancelamento, ListaChaves, OrçamentoOrigem
                                                                             FROM Clientes WHERE CodCliente= @CodCliente";

                                        command3.Connection = conn3;
                                        command3.Parameters.Add("@CodCliente", SqlDbType.Int).Value = modelo.codCliente;

                                        using (var reader3 = command3.ExecuteReader())
                                        {
                                            if (reader3.Read())
                                            {
                                                modelo.cliente = new Cliente {
                                                    valorMonitoramento = Convert.ToDecimal(Funcoes.DbNull(reader3, "ValorME")),
                                                    valorComodato = Convert.ToDecimal(Funcoes.DbNull(reader3, "ValorComodato")),
                                                    valorNF = Convert.ToDecimal(Funcoes.DbNull(reader3, "ValorNF")),
                                                    primeiroFaturamento = Convert.ToDateTime(Funcoes.DbNull(reader3, "primeiroFaturamento")),
                                                    contatoRepresentante = Convert.ToString(Funcoes.DbNull(reader3, "ContatoRepresentante")),
                                                    motivoCancelamento = Convert.ToString(Funcoes.DbNull(reader3, "MotivoCancelamento")),
                                                    listaChaves = Convert.ToString(Funcoes.DbNull(reader3, "ListaChaves")),
                                                    origem = Convert.ToInt32(Funcoes.DbNull(reader3, "OrçamentoOrigem")),
                                                };
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An unknown quote number, or one outside the listed companies,
                                // returns null rather than throwing, so callers must check for
                                // null.
                                return null;
                            }
                        }
                    }
                }

                // Payment conditions are listed after every connection has been disposed. This
                // step is skipped when the quote is not found, because of the early return above.
                modelo.ListaCondicoesPagamento();

                return modelo;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The error is logged under this method and class name, then rethrown as a plain
                // Exception holding only the message and source. The original exception type and
                // stack trace do not reach the caller.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
    }
}
