using Inside.Service.Commons;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using WebApiServiceMobile.Controllers;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        #region Métodos

        #region Fechar

        public string FechaOrcamento(Orcamento orcamento, bool visualizaPdf = false)
        {
            try
            {
                int unidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + orcamento.codEmpresa, false));
                string textoEvento = Convert.ToString(Funcoes.Pesquisa("EventosOrçamento", "Orçamentos", "CodInterno=" + orcamento.codInterno, false));
                orcamento.CGCCPF = Funcoes.limpaLetras(orcamento.CGCCPF);
                orcamento.cep = Funcoes.limpaLetras(orcamento.cep);
                orcamento.cobCEP = Funcoes.limpaLetras(orcamento.cobCEP);
                orcamento.nfCEP = Funcoes.limpaLetras(orcamento.nfCEP);

                if (orcamento.CGCCPF.Length > 0)
                {
                    if (orcamento.CGCCPF.Length == 11)
                        orcamento.CGCCPF = Convert.ToUInt64(orcamento.CGCCPF).ToString(@"000\.000\.000\-00");
                    else
                        orcamento.CGCCPF = Convert.ToUInt64(orcamento.CGCCPF).ToString(@"00\.000\.000\/0000\-00");
                }


                if (orcamento.cep.Length == 8)
                    orcamento.cep = Convert.ToUInt64(orcamento.cep).ToString(@"00000\-000");

                if (orcamento.cobCEP.Length == 8)
                    orcamento.cobCEP = Convert.ToUInt64(orcamento.cobCEP).ToString(@"00000\-000");

                if (orcamento.nfCEP.Length == 8)
                    orcamento.nfCEP = Convert.ToUInt64(orcamento.nfCEP).ToString(@"00000\-000");

                string Modalidade = "";
                if (orcamento.modalidade.Equals('V'))
                    Modalidade = "Venda";
                else if (orcamento.modalidade.Equals('L'))
                    Modalidade = "Locação";
                else
                    Modalidade = "Rastreamento";

                if (textoEvento != "")
                    textoEvento += "\n";
                textoEvento += "<" + orcamento.usuario + " " + string.Format("{0:dd/MM/yyyy hh:mm:ss}", DateTime.Now) +
                    "> " + "Fechamento de Orçamento - Modalidade: " + Modalidade + " - ProspectMobile";

                using (SqlConnection dbConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    dbConn.Open();
                    using (SqlCommand Cmd = new SqlCommand())
                    {
                        Cmd.Connection = dbConn;
                        Cmd.CommandText = $@"
                            UPDATE Orçamentos
                            SET Cliente = @Cliente, 
                                ClienteNome = @ClienteNome, 
                                Fantasia = @Fantasia,
                                CGCCPF = @CGCCPF,
                                Inscrição = @IE, 
                                InscriçãoMunicipal = @IM,
                                RGCliente = @RGCliente,
                                Endereço = @Endereco,
                                Número = @NumCasa,
                                Bairro = @Bairro,
                                Cidade = @Cidade,
                                CEP = @CEP,
                                Fone = @Fone,
                                UF = @UF,
                                Email = @Email,
                                Status = @Status,
                                EndereçoCobrança = @CobEndereco,
                                NumCasaCobrança = @CobNum,
                                BairroCobrança = @CobBairro,
                                TelefoneCobrança = @CobFone,
                                CidadeCobrança = @CobCidade,
                                EstadoCobrança = @CobUF,
                                CEPCobrança = @CobCep,
                                EmailCobrança = @CobEmail,
                                EndereçoNF = @NFEndereco,
                                NumCasaNF = @NFNum,
                                BairroNF = @NFBairro,
                                CidadeNF = @NFCIdade,
                                EstadoNF = @NFUF,
                                CEPNF = @NFCEP,
                                EmailNotaDigital = @NFEmail,
                                Observações = @Observa,
                                Fechamento = Cast(Convert(nvarchar(10), GetDate(),101)+' 00:00:00' As DateTime),
                                DiaVcto = @DiaVcto,
                                ComplEndereço = @ComplEndereco,
                                Celular = @Celular,
                                ContatoJurídica1 = @Contato,
                                Representante = @Representante,
                                EndereçoRepresentante = @RepEndereco,
                                NumRepresentante = @RepNum,
                                CidadeRepresentante = @RepCidade,
                                RGRepresentante = @RepRG,
                                CPFRepresentante = @RepCPF,
                                EstadoRepresentante = @RepUF,
                                BairroRepresentante = @RepBairro,
                                CepRepresentante = @RepCEP,
                                Telefone = @Telefone,
                                GPRS = @GPRS,
                                Radio = @Radio,
                                Internet = @Internet,
                                HoraTeste = @HoraTeste,
                                TesteRadio = @TesteRadio,
                                TipoInternet = @TipoInternet,
                                Area = @Area,
                                FPgto = @FPgto,
                                Financiado = 0,
                                BrasPagNomeCartão = @CardNome,
                                BrasPagNúmeroCartão = @CardNum,
                                BrasPagCCV = @CardCCV,
                                BrasPagExpiracao = @CardValidade,
                                EventosOrçamento = @Evento,
                                EmiteVenda = @EmiteVenda,
                                EmiteMonitoramento = @EmiteMonitoramento,
                                OrgãoEmissorRG = @OrgaoEmissorRG,
                                DataEmissãoRG = @DataEmissaoRG,
                                Pai = @Pai,
                                Mãe = @Mae,
                                Naturalidade = @Naturalidade,
                                EstadoNaturalidade = @EstadoNaturalidade,
                                Nascimento = @Nascimento,
                                Gênero = @Genero,
                                EstadoCivil = @EstadoCivil,
                                CondiçãoPagto = @CondicaoPgto,
                                ClienteNovo = @ClienteNovo,
                                ComplementoNF = @ComplementoNF,
                                ComplementoEndCobrança = @CompEndCobrança,
                                FaturarVendaDireta = @FaturarVendaDireta
                            WHERE CodInterno = {orcamento.codInterno} ";

                        Cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = orcamento.codCliente;
                        Cmd.Parameters.Add("@ClienteNome", SqlDbType.NVarChar).Value = orcamento.clienteNome;
                        Cmd.Parameters.Add("@Fantasia", SqlDbType.NVarChar).Value = orcamento.fantasia;
                        Cmd.Parameters.Add("@CGCCPF", SqlDbType.NVarChar).Value = orcamento.CGCCPF;

                        //RG
                        if (orcamento.CGCCPF.Length > 14)
                        {
                            Cmd.Parameters.Add("@IE", SqlDbType.NVarChar).Value = orcamento.inscricao;
                            Cmd.Parameters.Add("@IM", SqlDbType.NVarChar).Value = orcamento.inscricaoMunicipal;
                            Cmd.Parameters.Add("@RGCliente", SqlDbType.NVarChar).Value = "";
                        }
                        else
                        {
                            Cmd.Parameters.Add("@IE", SqlDbType.NVarChar).Value = "ISENTO";
                            Cmd.Parameters.Add("@IM", SqlDbType.NVarChar).Value = "";
                            Cmd.Parameters.Add("@RGCliente", SqlDbType.NVarChar).Value = orcamento.inscricao;
                        }

                        Cmd.Parameters.Add("@Endereco", SqlDbType.NVarChar).Value = orcamento.endereco;
                        Cmd.Parameters.Add("@NumCasa", SqlDbType.NVarChar).Value = orcamento.numCasa;
                        Cmd.Parameters.Add("@Bairro", SqlDbType.NVarChar).Value = orcamento.bairro;
                        Cmd.Parameters.Add("@ComplEndereco", SqlDbType.NVarChar).Value = orcamento.complEndereco;
                        Cmd.Parameters.Add("@Cidade", SqlDbType.NVarChar).Value = orcamento.cidade;
                        Cmd.Parameters.Add("@CEP", SqlDbType.NVarChar).Value = orcamento.cep;
                        Cmd.Parameters.Add("@Fone", SqlDbType.NVarChar).Value = orcamento.telefone;
                        Cmd.Parameters.Add("@Celular", SqlDbType.NVarChar).Value = orcamento.celular;
                        Cmd.Parameters.Add("@UF", SqlDbType.NVarChar).Value = orcamento.estado;
                        Cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = orcamento.email;
                        Cmd.Parameters.Add("@OrgaoEmissorRG", SqlDbType.NVarChar).Value = orcamento.orgaoEmissorRG;
                        Cmd.Parameters.Add("@DataEmissaoRG", SqlDbType.DateTime).Value = orcamento.dataEmissaoRG.ToString().Equals("01/01/0001 00:00:00") ? new DateTime(1899, 12, 30, 0, 0, 0) : orcamento.dataEmissaoRG;
                        Cmd.Parameters.Add("@CompEndCobrança", SqlDbType.NVarChar).Value = orcamento.cobComplEndereco ?? string.Empty;
                        Cmd.Parameters.Add("@CobEndereco", SqlDbType.NVarChar).Value = orcamento.cobEndereco;
                        Cmd.Parameters.Add("@CobNum", SqlDbType.NVarChar).Value = orcamento.cobNumCasa;
                        Cmd.Parameters.Add("@CobBairro", SqlDbType.NVarChar).Value = orcamento.cobBairro;
                        Cmd.Parameters.Add("@CobFone", SqlDbType.NVarChar).Value = orcamento.cobFone;
                        Cmd.Parameters.Add("@CobCidade", SqlDbType.NVarChar).Value = orcamento.cobCidade;
                        Cmd.Parameters.Add("@CobUF", SqlDbType.NVarChar).Value = orcamento.cobEstado;
                        Cmd.Parameters.Add("@CobCep", SqlDbType.NVarChar).Value = orcamento.cobCEP;
                        Cmd.Parameters.Add("@CobEmail", SqlDbType.NVarChar).Value = orcamento.cobEmail;

                        Cmd.Parameters.Add("@ComplementoNF", SqlDbType.NVarChar).Value = orcamento.nfComplEndereco ?? string.Empty;
                        Cmd.Parameters.Add("@NFEndereco", SqlDbType.NVarChar).Value = orcamento.nfEndereco;
                        Cmd.Parameters.Add("@NFNum", SqlDbType.NVarChar).Value = orcamento.nfNumCasa;
                        Cmd.Parameters.Add("@NFBairro", SqlDbType.NVarChar).Value = orcamento.nfBairro;
                        Cmd.Parameters.Add("@NFCIdade", SqlDbType.NVarChar).Value = orcamento.nfCidade;
                        Cmd.Parameters.Add("@NFUF", SqlDbType.NVarChar).Value = orcamento.nfEstado;
                        Cmd.Parameters.Add("@NFCEP", SqlDbType.NVarChar).Value = orcamento.nfCEP;
                        Cmd.Parameters.Add("@NFEmail", SqlDbType.NVarChar).Value = orcamento.nfEmail;

                        Cmd.Parameters.Add("@Observa", SqlDbType.NVarChar).Value = orcamento.observacoes;
                        Cmd.Parameters.Add("@DiaVcto", SqlDbType.Int).Value = orcamento.diaVencimento;
                        Cmd.Parameters.Add("@Contato", SqlDbType.NVarChar).Value = orcamento.nomeContato.LimitLength(50);
                        Cmd.Parameters.Add("@Representante", SqlDbType.NVarChar).Value = orcamento.representante;
                        Cmd.Parameters.Add("@RepEndereco", SqlDbType.NVarChar).Value = orcamento.repEndereco;
                        Cmd.Parameters.Add("@RepNum", SqlDbType.NVarChar).Value = orcamento.repNumCasa;
                        Cmd.Parameters.Add("@RepBairro", SqlDbType.NVarChar).Value = orcamento.repBairro;
                        Cmd.Parameters.Add("@RepCidade", SqlDbType.NVarChar).Value = orcamento.repCidade;
                        Cmd.Parameters.Add("@RepUF", SqlDbType.NVarChar).Value = orcamento.repEstado;
                        Cmd.Parameters.Add("@RepCEP", SqlDbType.NVarChar).Value = orcamento.repCEP;
                        Cmd.Parameters.Add("@RepRG", SqlDbType.NVarChar).Value = orcamento.repRG;
                        Cmd.Parameters.Add("@RepCPF", SqlDbType.NVarChar).Value = orcamento.repCPF;
                        Cmd.Parameters.Add("@Telefone", SqlDbType.Bit).Value = orcamento.comuFone;
                        Cmd.Parameters.Add("@GPRS", SqlDbType.Bit).Value = orcamento.comuGPRS;
                        Cmd.Parameters.Add("@Radio", SqlDbType.Bit).Value = orcamento.comuRadio;
                        Cmd.Parameters.Add("@Internet", SqlDbType.Bit).Value = orcamento.comuInternet;
                        Cmd.Parameters.Add("@HoraTeste", SqlDbType.NVarChar).Value = orcamento.comuFoneHoraTeste;
                        Cmd.Parameters.Add("@TesteRadio", SqlDbType.Int).Value = orcamento.comuTesteRadio;
                        Cmd.Parameters.Add("@TipoInternet", SqlDbType.NVarChar).Value = orcamento.comuTipoInternet;
                        Cmd.Parameters.Add("@Area", SqlDbType.NVarChar).Value = orcamento.comuArea;
                        Cmd.Parameters.Add("@FPgto", SqlDbType.NVarChar).Value = orcamento.comuFormaPagto;
                        Cmd.Parameters.Add("@Evento", SqlDbType.NText).Value = textoEvento;
                        Cmd.Parameters.Add("@Pai", SqlDbType.NVarChar).Value = orcamento.pai;
                        Cmd.Parameters.Add("@Mae", SqlDbType.NVarChar).Value = orcamento.mae;
                        Cmd.Parameters.Add("@Naturalidade", SqlDbType.NVarChar).Value = orcamento.naturalidade;
                        Cmd.Parameters.Add("@EstadoNaturalidade", SqlDbType.NVarChar).Value = orcamento.estadoNaturalidade;
                        Cmd.Parameters.Add("@Nascimento", SqlDbType.DateTime).Value = orcamento.nascimento.ToString().Equals("01/01/0001 00:00:00") ? new DateTime(1899, 12, 30, 0, 0, 0) : orcamento.nascimento;
                        Cmd.Parameters.Add("@Genero", SqlDbType.NVarChar).Value = orcamento.genero;
                        Cmd.Parameters.Add("@EstadoCivil", SqlDbType.NVarChar).Value = orcamento.estadoCivil;
                        Cmd.Parameters.Add("@CondicaoPgto", SqlDbType.Int).Value = orcamento.condicaoPagamento;
                        Cmd.Parameters.Add("@EmiteMonitoramento", SqlDbType.Bit).Value = orcamento.nfEmiteMonitoramento;
                        Cmd.Parameters.Add("@EmiteVenda", SqlDbType.Bit).Value = orcamento.nfEmiteVenda;

                        if (orcamento.cardNum1 != "" && orcamento.cardNum1 != null)
                        {
                            Cmd.Parameters.Add("@CardNome", SqlDbType.NVarChar).Value = orcamento.cardNome;
                            Cmd.Parameters.Add("@CardValidade", SqlDbType.NVarChar).Value = orcamento.cardValidade;

                            string cryptText = Funcoes.EncryptTextP(Funcoes.CriptografaSenha(orcamento.cardNum1 + orcamento.cardNum2 + orcamento.cardNum3 + orcamento.cardNum4), orcamento.cardValidade);
                            Cmd.Parameters.Add("@CardNum", SqlDbType.NVarChar).Value = cryptText;
                            string cryptText2 = Funcoes.EncryptTextP(Funcoes.CriptografaSenha(orcamento.cardCCV), orcamento.cardValidade);
                            Cmd.Parameters.Add("@CardCCV", SqlDbType.NVarChar).Value = cryptText2;
                        }
                        else
                        {
                            Cmd.Parameters.Add("@CardNome", SqlDbType.NVarChar).Value = "";
                            Cmd.Parameters.Add("@CardValidade", SqlDbType.NVarChar).Value = "";
                            Cmd.Parameters.Add("@CardNum", SqlDbType.NVarChar).Value = "";
                            Cmd.Parameters.Add("@CardCCV", SqlDbType.NVarChar).Value = "";
                        }

                        Cmd.Parameters.Add("@ClienteNovo", SqlDbType.Bit).Value = orcamento.ValidaClienteNovo();
                        Cmd.Parameters.Add("@FaturarVendaDireta", SqlDbType.Bit).Value = orcamento.faturarVendaDireta;
                        Cmd.Parameters.Add("@Status", SqlDbType.VarChar).Value = "P";
                        
                        Cmd.ExecuteNonQuery();

                        //Adiciona Assinatura Digital
                        if (orcamento.encodeAssinatura != "")
                        {
                            LogHandler.WriteAlertLog(string.Format("Gravando assinatura do orçamento {0}", orcamento.planilha), "FechaOrcamento");
                            GravaAssinatura(orcamento.encodeAssinatura, "ORC" + Funcoes.PadLeft(orcamento.planilha, 10), unidade);
                        }
                    }
                }
                return "Orçamento fechado com sucesso";
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(exc.Message + " - " + exc.Source);
            }
        }

        private int ValidaClienteNovo()
        {
            bool isProspect = IsProspect();

            if (Convert.ToInt16(Funcoes.Pesquisa("COUNT(NumOrçamento)", "Orçamentos", isProspect ?
                $" Prospect = {codProspect} AND ClienteNovo <> 0 AND NumOrçamento <> {numOrcamento}" : $"Cliente = {codCliente} AND ClienteNovo <> 0", false)) > 0)
                return 0;
            else if (valorComodato + valorMonitoramento + servicosAdicionais.Sum(servAdd => servAdd.valor * servAdd.quantidade) > 0M)
                return 1;

            return 0;
        }

        private bool IsProspect()
        {
            using (SqlConnection dbConn = new SqlConnection(Funcoes.ConnString(false)))
            {
                dbConn.Open();
                using (SqlCommand Cmd = new SqlCommand())
                {
                    Cmd.Connection = dbConn;
                    Cmd.CommandText = string.Format("SELECT CodCliente " +
                            " FROM Clientes WHERE" +
                            " Consumidor <> 0 AND " +
                            "Unidade = {0} AND " +
                            " ISNULL(inativo, '0') = 0", codUnidade);

                    using (SqlDataReader readerClient = Cmd.ExecuteReader())
                    {
                        while (readerClient.Read())
                        {
                            if (Convert.ToInt32(Funcoes.DbNull(readerClient, "CodCliente")).Equals(codCliente))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        #endregion Fechar

        #region Atualizar Template

        public async Task<Orcamento> AtualizaModeloOrcamento(
            Orcamento orcamento,
            Login.Usuario usuario,
            int codUnidade,
            int empresa,
            bool decomporkit = false
            )
        {
            try
            {
                if (orcamento.numOrcamento.Equals(0))
                    orcamento.PreModelos(preOrcamento, codUnidade, empresa, codTabelaPrecos, decomporkit);

                //Atualiza as tabelas de preço
                if (!orcamento.codTabelaPrecos.Equals(0) && !orcamento.numOrcamento.Equals(0))
                    orcamento.AtualizarPrecos(empresa);
                else if(!orcamento.numOrcamento.Equals(0))
                    orcamento.AtribuirPrecoPadrao();

                //Soma dados dos itens
                orcamento.SomaTotais(empresa);

                //Custo de locação para cálculo do Montante
                decimal CustoLocado = 0;
                CustoLocado += orcamento.produtos.Sum(x => x.forcaCobraLocado ? (decimal)0 : (x.ValorComodatoMensal > 0 ? x.ValorComodatoMensal : (usuario.usaCustoPadrao ? x.custo : x.precoVenda)) * x.quantidade);
                if (!orcamento.modalidade.Equals('V') && usuario.somaServicos)
                    CustoLocado += orcamento.servicos.Sum(servico => servico.cobraLocado ? 0 : servico.quantidade * (usuario.usaCustoPadrao ? servico.custo : servico.unitario));

                orcamento.AtribuiValorMonitoramento(usuario, CustoLocado);

                if (orcamento.modalidade.Equals('R') && int.Parse(new Entidade().BuscarDadosEntidades(270, usuario.codUnidade)[0].codigo).Equals(0))
                {
                    orcamento.veiculosMensal = Convert.ToDecimal(Funcoes.Pesquisa("ValorPadrãoVeículo", "Unidades", $"CodUnidade = {usuario.codUnidade}", false));
                }

                if (string.IsNullOrEmpty(orcamento.observacoes))
                    orcamento.observacoes = Convert.ToString(Funcoes.Pesquisa("Texto", "Texto",
                        $@"Identifica = 'ORC' AND Unidade = {usuario.codUnidade} AND CodInterno = 
                                            {Convert.ToInt32(Convert.ToString(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade = 114 AND Unidade = {usuario.codUnidade}", false)).Trim().Substring(0, 6))}"
                        , false));
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(exc.Message + " - " + exc.Source);
            }

            //Grava orçamento
            return await GravaOrcamento(orcamento, false, codUnidade);
        }

        private void AtribuiValorMonitoramento(Login.Usuario usuario, decimal custoLocado)
        {
            if ((!usuario.fatorDivisor.Equals(0M) && (modalidade.Equals('R') || !usuario.preencheFator)))
            {
                var montante = custoLocado / usuario.fatorDivisor;

                if (usuario.valorMinimoComodato > 0M && montante < usuario.valorMinimoComodato)
                    montante = usuario.valorMinimoComodato;

                if (valorMonitoramento < montante)
                    valorMonitoramento = montante;
            }
            else
            {
                AtribuiValorComodato(usuario, custoLocado);
            }

            decimal mensalMinimo = CalculaMensalMinimo(usuario);
            //Se não é cliente novo não cobra monitoramento
            if (!clienteNovo)
            {
                this.valorMonitoramento = 0;
                return;
            }

            //Se o valor mensal for menor que o mensal mínimo calculado pelo valor
            //do orçamento, atribui novo mensal.
            if (valorMonitoramento < mensalMinimo)
                this.valorMonitoramento = mensalMinimo;
            else if(valorMonitoramento < usuario.valorMinimoMonitoramento && mensalMinimo > 0)
                valorMonitoramento = mensalMinimo;
        }

        private void AtribuiValorComodato(Login.Usuario usuario, decimal custoLocado)
        {
            if (modalidade.Equals('L') && !usuario.valorMinimoComodato.Equals(0M) && valorMonitoramento <= usuario.valorMinimoComodato)
                this.valorMonitoramento = (this.valorMonitoramento > usuario.valorMinimoComodato) ? this.valorMonitoramento : usuario.valorMinimoComodato;
            else if (!usuario.valorMinimoMonitoramento.Equals(0M) && valorMonitoramento <= usuario.valorMinimoMonitoramento)
                this.valorMonitoramento = (this.valorMonitoramento > usuario.valorMinimoMonitoramento) ? this.valorMonitoramento : usuario.valorMinimoMonitoramento;

            if (!custoLocado.Equals(0M) && !usuario.fatorDivisor.Equals(0M) && !usuario.usaIndiceComodato)
            {
                this.valorComodato = Math.Ceiling((custoLocado / usuario.fatorDivisor) * 100) / 100;
            }
            else if (usuario.usaIndiceComodato)
            {
                try
                {
                    this.valorComodato = Math.Round((custoLocado *
                        (Convert.ToDecimal(usuario.indiceComodato.Find(indice => indice.indice.Equals(
                            usuario.valorIndiceComodato)).valorIndice / 100.0))) * 100) / 100;
                }
                catch (NullReferenceException) { }
            }
        }

        private decimal CalculaMensalMinimo(Login.Usuario usuario)
        {
            try
            {
                decimal TotalOrcamento = CalculaTotalOrcamento(usuario);

                if (TotalOrcamento < usuario.baseValorMinimo
                    || usuario.baseValorMinimo == 0M)
                {
                    switch (this.modalidade)
                    {
                        case 'L': return usuario.valorMinimoComodato;
                        case 'V': return usuario.valorMinimoMonitoramento;
                        default: return 0m;
                    }
                }

                switch (this.modalidade)
                {
                    case 'L': return usuario.valorMinimoComodato * (TotalOrcamento / usuario.baseValorMinimo);
                    case 'V': return usuario.valorMinimoMonitoramento * (TotalOrcamento / usuario.baseValorMinimo);
                    default: return 0m;
                }
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, exc.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(exc.Message + " - " + exc.Source);
            }
        }

        private decimal CalculaTotalOrcamento(Login.Usuario usuario)
        {
            return this.produtos.Sum(produto => produto.quantidade *
                   (usuario.usaCustoPadrao ? produto.custo : produto.custoMedio));
        }

        private void SomaTotais(int empresa)
        {
            this.codEmpresa = empresa;
            this.totalProdutos = 0;
            this.totalServicos = 0;
            this.totalOrcamentos = 0;

            this.totalProdutos = produtos
                .Sum(x => (x.cobraLocado || this.modalidade.Equals('V'))? x.preco * x.quantidade : 0);

            this.totalServicos = servicos
                .Sum(x => x.cobraLocado ? x.unitario * x.quantidade : 0);

            this.totalOrcamentos = this.totalProdutos + this.totalServicos;
        }

        #endregion Atualizar Template

        #endregion Métodos
    }
}
