using GeradorRelatorios;
using GeradorRelatorios.Report;
using ICSharpCode.SharpZipLib.Zip;
using Inside.Service.Arquivos;
using Inside.Service.Docs.DocumentStore;
using Inside.Service.Docs.Modulos;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;
using static WebApiServiceMobile.Models.Unidade;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        private void CalcularTotais()
        {
            decimal descontoUnit = 0;
            totalProdutos = produtos.Sum(produto =>
            {
                if (modalidade == 'V' || produto.cobraLocado)
                {
                    descontoUnit += produto.desconto;
                    return (produto.unitario == 0 ? produto.precoVenda : produto.unitario > produto.precoVenda ? produto.unitario : produto.precoVenda) * produto.quantidade;
                }
                else
                    return 0;
            });
            totalLiquidoProdutos = (totalProdutos - descontoUnit);
            totalLiquidoProdutos = totalLiquidoProdutos - (totalLiquidoProdutos * ((decimal)pDesconto / 100));
            descontoUnit = 0;
            totalServicos = servicos.Sum(servico =>
            {
                if (modalidade == 'V' || servico.cobraLocado)
                {
                    descontoUnit += servico.desconto;
                    return (servico.bruto != 0 ? servico.bruto : servico.precoVenda) * servico.quantidade;
                }
                else
                    return 0;
            });
            totalLiquidoServicos = totalServicos - (totalServicos * ((decimal)pDescontoServ / 100));
        }

        private void PopularServicoOrcamento()
        {
            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
            {
                try
                {
                    conexao.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = @"SELECT 
	                                                    OrçamentoServiços.CodServiço,
	                                                    OrçamentoServiços.Quantidade,
	                                                    OrçamentoServiços.Unitário,
                                                        OrçamentoServiços.PreçoReal,
	                                                    OrçamentoServiços.CobraLocado,
	                                                    OrçamentoServiços.Descrição,
	                                                    OrçamentoServiços.ContaPontos,
	                                                    OrçamentoServiços.Custo,
	                                                    OrçamentoServiços.Bruto,
	                                                    OrçamentoServiços.GrupoOrçamento,
	                                                    Serviços.CobraLocado AS ForcaCobraLocado,
                                                        Serviços.Unitário as precoOriginal,
	                                                    Serviços.AlteraDescrição
                                                    FROM OrçamentoServiços 
	                                                    INNER JOIN Serviços ON OrçamentoServiços.CodServiço = Serviços.CodServiço
	                                                    WHERE Planílha = @planilha
	                                                    ORDER BY CodInterno";
                        cmd.Parameters.Add("@planilha", SqlDbType.Int).Value = planilha;
                        cmd.Connection = conexao;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                OrcamentoServicos servico = new OrcamentoServicos
                                {
                                    codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodServiço")),
                                    quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade")),
                                    custo = Convert.ToDecimal(Funcoes.DbNull(reader, "Custo")),
                                    unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    precoReal = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    bruto = Convert.ToDecimal(Funcoes.DbNull(reader, "Bruto")),
                                    descricao = Funcoes.DbNull(reader, "Descrição").ToString(),
                                    forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "ForcaCobraLocado")),
                                    cobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraLocado")),
                                    somaPontos = Convert.ToBoolean(Funcoes.DbNull(reader, "ContaPontos")),
                                    alteraDescricao = Convert.ToBoolean(Funcoes.DbNull(reader, "AlteraDescrição")),
                                    precoVenda = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário")),
                                    precoOriginal = Convert.ToDecimal(Funcoes.DbNull(reader, "precoOriginal")),
                                    grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"))
                                };
                                servico.desconto = CalculaDescontoUnitarioServico(servico);
                                if (servico.desconto > 0 && servico.precoVenda > 0)
                                {
                                    servico.pDesconto = servico.bruto / servico.precoVenda;
                                }
                                else
                                    servico.desconto = 0;
                                servicos.Add(servico);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }
        }

        private decimal CalculaDescontoUnitarioServico(OrcamentoServicos serv)
        {
            if (serv.bruto != 0 && serv.bruto < serv.precoVenda)
                return 0;
            else if (serv.bruto < serv.precoReal)
                return (serv.precoReal - serv.precoVenda) * serv.quantidade;
            else
                return (serv.bruto - serv.precoVenda) * serv.quantidade;
        }

        private void PopularProdutosOrcamento(UnidadeModel unidade)
        {
            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
            {
                conexao.Open();
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = @"SELECT 
	                                                OrçamentosProdutos.CodProduto,
	                                                OrçamentosProdutos.Quantidade,
	                                                OrçamentosProdutos.QtdadeSugerida,
	                                                OrçamentosProdutos.Unitário,
                                                    OrçamentosProdutos.PreçoReal,
                                                    ISNULL(Produtos.CodFabricante, 0) AS codFabricante,
	                                                Produtos.CobraLocado AS ForcaCobraLocado,
	                                                OrçamentosProdutos.CobraLocado AS CobraLocado,
	                                                OrçamentosProdutos.CustoGerencial,
	                                                DadosEntidades.Descreve AS Marca,
	                                                OrçamentosProdutos.Descrição,
	                                                OrçamentosProdutos.ContaPontos,
	                                                OrçamentosProdutos.QuantidadePontos,	
	                                                OrçamentosProdutos.GrupoOrçamento,
	                                                OrçamentosProdutos.Líquido,
	                                                OrçamentosProdutos.TotalLíquido,
	                                                OrçamentosProdutos.LocalInstalação ,
	                                                Produtos.ItemGeral,
                                                    Produtos.aplicaçao,
                                                    Produtos.unidade,
                                                    ISNULL(Produtos.ValorComodatoMensal, 0) AS ValorComodatoMensal,
                                                    Produtos.DescrAlternativa AS DescricaoAlternativa,
                                                    LocalizaProdutos.Preço AS precoOriginal,
                                                    LocalizaProdutos.CustoMédio
                                                    FROM OrçamentosProdutos
	                                                    INNER JOIN Produtos ON Produtos.CodProduto = OrçamentosProdutos.CodProduto
	                                                    INNER JOIN DadosEntidades ON Produtos.CodMarca = DadosEntidades.CodInterno
                                                        INNER JOIN LocalizaProdutos ON LocalizaProdutos.CodProduto = OrçamentosProdutos.CodProduto AND 
                                                                                       LocalizaProdutos.TipoEstoque = 1 and CodEmpresa = @codEmpresa
	                                                    WHERE OrçamentosProdutos.Planílha = @planilha
	                                                    ORDER BY OrçamentosProdutos.CodInterno
                                                                    ";
                        cmd.Parameters.Add("@planilha", SqlDbType.Int).Value = planilha;
                        cmd.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = codEmpresa;
                        cmd.Connection = conexao;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                OrcamentosProdutos produtoOrc = new OrcamentosProdutos
                                {
                                    codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto")),
                                    quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade")),
                                    quantidadeSugerida = Convert.ToDecimal(Funcoes.DbNull(reader, "QtdadeSugerida")),
                                    codFabricante = Convert.ToString(Funcoes.DbNull(reader, "codFabricante")),
                                    precoVenda = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário")),
                                    custo = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoGerencial")),
                                    unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    precoReal = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    custoMedio = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoMédio")),
                                    precoOriginal = Convert.ToDecimal(Funcoes.DbNull(reader, "precoOriginal")),
                                    liquido = Convert.ToDecimal(Funcoes.DbNull(reader, "Líquido")),
                                    totalLiquido = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalLíquido")),
                                    forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "ForcaCobraLocado")),
                                    itemGeral = Convert.ToBoolean(Funcoes.DbNull(reader, "ItemGeral")),
                                    marca = Convert.ToString(Funcoes.DbNull(reader, "Marca")),
                                    cobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraLocado")),
                                    ValorComodatoMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorComodatoMensal"))
                                };

                                if (unidade.UsaDescAlternativaOrcamento)
                                {
                                    string descAlt = Convert.ToString(Funcoes.DbNull(reader, "DescricaoAlternativa"));
                                    if (!string.IsNullOrEmpty(descAlt))
                                    {
                                        produtoOrc.descricao = descAlt;
                                    }
                                    else
                                    {
                                        produtoOrc.descricao = Funcoes.DbNull(reader, "Descrição").ToString();
                                    }
                                }
                                else
                                {
                                    produtoOrc.descricao = Funcoes.DbNull(reader, "Descrição").ToString();
                                }

                                produtoOrc.pontos = 0;
                                if (Convert.ToBoolean(Funcoes.DbNull(reader, "ContaPontos")))
                                    produtoOrc.pontos = Convert.ToDecimal(Funcoes.DbNull(reader, "QuantidadePontos"));
                                produtoOrc.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"));
                                // calcula o desconto unitario de cada produto
                                produtoOrc.desconto = CalculaDescontoUnitarioProduto(produtoOrc);
                                if (produtoOrc.desconto > 0)
                                    produtoOrc.pDesconto = produtoOrc.precoVenda / produtoOrc.unitario;
                                produtoOrc.aplicacao = Convert.ToString(Funcoes.DbNull(reader, "aplicaçao"));
                                produtoOrc.unidadeMedida = Convert.ToString(Funcoes.DbNull(reader, "unidade"));
                                produtoOrc.observacao = Convert.ToString(Funcoes.DbNull(reader, "LocalInstalação"));
                                // Trava para garantir que o desconto não fique negativo
                                if (produtoOrc.desconto < 0)
                                    produtoOrc.desconto = 0;
                                produtos.Add(produtoOrc);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }
        }

        private decimal CalculaDescontoUnitarioProduto(OrcamentosProdutos prod)
        {
            if (prod.unitario != 0 && prod.unitario < prod.precoVenda)
                return 0;
            else
                return (prod.unitario - prod.precoVenda) * prod.quantidade;
        }

        private List<OrcamentosProdutos> PopularProdutosOrcamento(int planilha)
        {
            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
            {
                conexao.Open();
                List<OrcamentosProdutos> produtos = new List<OrcamentosProdutos>();
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = @"
                                                    SELECT 
	                                                    op.CodProduto,
	                                                    op.Quantidade,
	                                                    op.Unitário,
                                                        ISNULL(p.CodFabricante, 0) AS codFabricante,
	                                                    p.CobraLocado AS ForcaCobraLocado,
	                                                    op.CobraLocado AS CobraLocado,
	                                                    op.CustoGerencial,
	                                                    de.Descreve AS Marca,
	                                                    op.Descrição,
	                                                    op.ContaPontos,
	                                                    op.QuantidadePontos,	
	                                                    op.GrupoOrçamento,
                                                        op.PreçoReal,
                                                        op.Líquido,
                                                        op.TotalLíquido,
	                                                    p.ItemGeral,
                                                        ISNULL(p.ValorComodatoMensal, 0) AS ValorComodatoMensal
                                                    FROM OrçamentosProdutos op
	                                                    INNER JOIN Produtos p ON p.CodProduto = op.CodProduto
	                                                    INNER JOIN DadosEntidades de ON p.CodMarca = de.CodInterno
	                                                    WHERE op.Planílha = @planilha
	                                                    ORDER BY op.CodInterno
                                                                    ";
                        cmd.Parameters.Add("@planilha", SqlDbType.Int).Value = planilha;
                        cmd.Connection = conexao;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                OrcamentosProdutos produtoOrc = new OrcamentosProdutos
                                {
                                    codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto")),
                                    quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade")),
                                    codFabricante = Convert.ToString(Funcoes.DbNull(reader, "codFabricante")),
                                    preco = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário")),
                                    precoVenda = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário")),
                                    unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    precoReal = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoReal")),
                                    custo = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoGerencial")),
                                    forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "ForcaCobraLocado")),
                                    itemGeral = Convert.ToBoolean(Funcoes.DbNull(reader, "ItemGeral")),
                                    marca = Convert.ToString(Funcoes.DbNull(reader, "Marca")),
                                    totalLiquido = Convert.ToDecimal(Funcoes.DbNull(reader, "TotalLíquido")),
                                    liquido = Convert.ToDecimal(Funcoes.DbNull(reader, "Líquido")),
                                    cobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraLocado")),
                                    descricao = Funcoes.DbNull(reader, "Descrição").ToString(),
                                    pontos = 0,
                                    ValorComodatoMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorComodatoMensal"))
                                };
                                if (Convert.ToBoolean(Funcoes.DbNull(reader, "ContaPontos")))
                                    produtoOrc.pontos = Convert.ToInt32(Funcoes.DbNull(reader, "QuantidadePontos"));
                                produtoOrc.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"));
                                produtos.Add(produtoOrc);
                            }
                        }
                    }
                    return produtos;
                }
                catch (Exception ex)
                {
                    LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conexao.Close();
                }
            }
        }

        public static string DesativarOrcamento(Orcamento orcamento)
        {
            if (Convert.ToInt32(Funcoes.Pesquisa("ExcluiOrçamento", "Senhas", "Usuário='" + (orcamento.usuarioLogado ?? "").Replace("'", "''") + "'")) == 1)
            {
                using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
                {
                    conexao.Open();
                    SqlTransaction trans = conexao.BeginTransaction(IsolationLevel.ReadCommitted);
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand("", conexao, trans))
                        {
                            cmd.CommandText = "UPDATE Orçamentos SET Status = 'C' WHERE CodInterno = @codInterno";
                            cmd.Parameters.Add("@codInterno", SqlDbType.Int).Value = orcamento.codInterno;
                            cmd.ExecuteNonQuery();

                            // Desativa o Aceite Digital do Orçamento que estrá sendo cancelado
                            if (orcamento.aceDigitalCodigo != 0 || orcamento.aceDigitalAtdCodigo != 0)
                            {
                                AceiteDigital ad = new AceiteDigital
                                {
                                    tipo = orcamento.aceDigitalTipo,
                                    cliCodigo = orcamento.codCliente,
                                    adtCodigo = orcamento.aceDigitalAtdCodigo,
                                    orcCodigo = orcamento.codInterno
                                };
                                AceiteDigital.CancelarAceite(ad, orcamento.usuario, "Desativação Orçamento", conexao, trans);
                            }
                        }
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception(ex.Message + " - " + ex.Source);
                    }
                }
            }
            else
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    Content = new StringContent("Usuário sem permissão para desativar o Orçamento, verifique com seu superior!")
                });
            }
            return "";
        }

        public static async Task<string> EnviaOrcamento(Orcamento orcamento, string email = "", bool exibeValores = true, string modeloOrcamento = "", string assuntoEmail = "")
        {
            try
            {
                Orcamento orcAux = new Orcamento();
                OrcamentoVariaveis orcVariaveis = new OrcamentoVariaveis(orcamento);
                orcAux = orcAux.BuscarOrcamento(orcamento.numOrcamento, orcamento.codEmpresa);
                UnidadeModel unidade = Unidade.BuscarUnidadePorEmpresa(orcamento.codEmpresa);
                string textoUsuario = Funcoes.Nz(Funcoes.Pesquisa("Texto", "Texto", $"Unidade= {unidade.CodUnidade} And Identifica='EmailOrc'"), "").ToString();
                string tituloEmail = Funcoes.Nz(Funcoes.Pesquisa("Texto", "Texto", $"Unidade= {unidade.CodUnidade} And Identifica='TEmailOrc'"), "").ToString();

                if (!string.IsNullOrEmpty(tituloEmail))
                    tituloEmail = orcVariaveis.SubstituirVariaveis(tituloEmail);

                var anexo = string.Empty;
                if (unidade.UtilizaOrcamentoPersonalizado)
                    anexo = await ModeloOrcamento.GerarOrcamentoPDF(orcAux, orcamento.codEmpresa, exibeValores, modeloOrcamento);
                else
                {
                    var caminho = ArquivoPortal.FormataDiretorioOrcamentoLocal(orcamento.numOrcamento, ".pdf");
                    anexo = await orcAux.CriarOrcamentoPDF(exibeValores, true, caminho);
                }

                textoUsuario = textoUsuario == "" ? "Anexo o orçamento conforme acordado." : textoUsuario;

                if (!string.IsNullOrEmpty(orcamento.mensagemEmail))
                    textoUsuario += "<br/><br/> " + orcamento.mensagemEmail + "<br/><br/> ";

                if (!anexo.Equals(string.Empty))
                {
                    var emailCopias = Funcoes.Pesquisa("EmailCópias", "Senhas", String.Format("Usuário = '{0}'", orcamento.usuario?.Replace("'", "''")));
                    if (Email.EnviarEmailMailer(
                                orcamento.usuarioLogado,
                                string.IsNullOrEmpty(email) ? string.Empty : email,
                                String.Format("Orçamento nº {0} {1} {2}", orcamento.numOrcamento, string.IsNullOrEmpty(tituloEmail) ? string.Empty : tituloEmail, string.IsNullOrEmpty(assuntoEmail) ? string.Empty : assuntoEmail),
                                orcVariaveis.SubstituirVariaveis(textoUsuario),
                                anexo,
                                emailCopias != null ? emailCopias.ToString() : string.Empty,
                                false)
                                .Equals("sucesso"))
                    {
                        var origem = 0;
                        int.TryParse(Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", String.Format(" CodEntidade = 81 AND Unidade = {0}", unidade.CodUnidade))), out origem);
                        if (origem == 0)
                            GeraAcaoVendaOrcamento(orcamento.codProspect, orcamento.numOrcamento, email);

                        return "Email enviado com sucesso!";
                    }
                    else
                        throw new ErroIntegraService("Ocorreu um erro ao enviar orçamento por email, tente novamente mais tarde!");
                }
                else
                    throw new ErroIntegraService("Ocorreu um erro ao gerar o orçamento, tente novamente mais tarde!");
            }
            catch (ErroIntegraService ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
        public string VerificaEmail()
        {
            var emailRetorno = Funcoes.Pesquisa("email", "ProspectsContatos", "CodContato = " + codContato).ToString();
            if (emailRetorno.Equals(string.Empty))
            {
                if (email.Equals(string.Empty))
                    throw new Exception("Não há e-mail cadastrado no propspect e no contato do orçamento.");
                else
                    emailRetorno = email;
            }
            return emailRetorno;
        }
        private List<PdfPCell> GeraCelulasTotalizadoresGrupo(string grupoOrcamento, iTextSharp.text.Font fontDadosNegrito,bool exibeDescontos, char modalidade, bool calcularProduto = true)
        {
            List<PdfPCell> linhas = new List<PdfPCell>();
            var celula1 = new PdfPCell(new Phrase($"Total de {grupoOrcamento}", fontDadosNegrito)) { Border = 0, HorizontalAlignment = Element.ALIGN_RIGHT, Colspan = 4 };
            linhas.Add(celula1);

            decimal totalSemDesconto = 0, totalDescontoGrupo = 0;
            if (calcularProduto)
            {
                totalSemDesconto = produtos.Where(produto => produto.grupoOrcamento.Equals(grupoOrcamento)).ToList().Aggregate(0.0m, (total, prod) =>
                {
                    if (prod.cobraLocado || modalidade == 'V')
                    {
                        total += prod.unitario == 0 ? prod.precoVenda * prod.quantidade : ((prod.unitario > prod.precoVenda ? prod.unitario : prod.precoVenda) * prod.quantidade);
                        totalDescontoGrupo += prod.desconto;
                    }
                    return total;
                });
            }
            else
            {
                totalSemDesconto = servicos.Where(servico => servico.grupoOrcamento.Equals(grupoOrcamento)).ToList().Aggregate(0.0m, (total, serv) =>
                {
                    if (serv.cobraLocado || modalidade == 'V')
                    {
                        total += ((serv.bruto < serv.precoReal ? serv.precoReal : serv.bruto) * serv.quantidade);
                        totalDescontoGrupo += serv.desconto;
                    }
                    return total;
                });
            }
            var celula2 = new PdfPCell(new Phrase("R$ " + String.Format("{0:0,0.00}", totalSemDesconto), fontDadosNegrito)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
            linhas.Add(celula2);
            var ultimaCelula = celula2;
            if (exibeDescontos)
            {
                var celula3 = new PdfPCell(new Phrase("R$ " + String.Format("{0:0,0.00}", calcularProduto ? totalDescontoGrupo : totalDescontoGrupo), fontDadosNegrito)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
                linhas.Add(celula3);
                ultimaCelula = celula3;
            }
            linhas.Add(ultimaCelula);
            return linhas;
        }
    }
}
