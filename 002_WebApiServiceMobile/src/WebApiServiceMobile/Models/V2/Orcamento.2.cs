namespace WebApiServiceMobile.Models.V2
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Net.Http;
    using System.ServiceModel;
    using System.Reflection;
    using System.Security.Cryptography;
    using WebApiServiceMobile.Handlers;

    public partial class Orcamento
    {
        /// <summary>
        /// Builds the SET list for a customer update from boolean flags; an absent flag counts as
        /// not selected. Returns an empty string when no flag is set, so callers must not append it
        /// to an UPDATE without checking.
        /// </summary>
        private static string GerarInformacoesAtualizar(dynamic itensAtualizar)
        {
            List<string> campos = new List<string>();

            // The `?.` chain yields null for a missing field, and a null dynamic in an if throws
            // at run time, so each flag must be present as a boolean or be fully absent.
            if (itensAtualizar?.cpf?.Value)
            {
                campos.Add("CGCCPF = @cpf");
            }

            if (itensAtualizar?.endereco?.Value)
            {
                // One address flag writes all six address columns, so every one of these
                // parameters must be supplied together.
                campos.Add(@"Endereço = @endereco, Número = @numero, Bairro = @bairro, Cidade = @cidade, CEP = @cep, UF = @uf");
            }

            if (itensAtualizar?.email?.Value)
            {
                campos.Add("Email = @email");
            }

            if (itensAtualizar?.telefone?.Value)
            {
                campos.Add("Fone = @telefone");
            }

            if (itensAtualizar?.nome?.Value)
            {
                campos.Add("ClienteNome = @nome");
            }

            if (!campos.Any())
            {
                return string.Empty;
            }

            return string.Join(", ", campos);
        }

        /// <summary>
        /// Returns the internal codes of the prospect's quotes with status 'A'; an empty list means
        /// none are open.
        /// </summary>
        static private List<int> RetornaOrcamentosAbertos(int codProspect)
        {
            try
            {
                List<int> orcamentos = new List<int>();
                using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();
                    using (SqlCommand cm = new SqlCommand())
                    {
                        cm.Connection = cn;
                        cm.CommandText = @"SELECT 
	                                            CodInterno
                                            FROM Orçamentos
	                                            WHERE Prospect = @codProspect
		                                              AND Status = 'A'";
                        cm.Parameters.Add("@codProspect", System.Data.SqlDbType.Int).Value = codProspect;
                        using (SqlDataReader dr = cm.ExecuteReader())
                        {
                            while (dr.Read()) 
                            {
                                // A null CodInterno goes through DbNull before conversion, so a
                                // null row is never passed raw to Convert.
                                orcamentos.Add(Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno")));
                            }
                        }
                    }
                }
                return orcamentos;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Rethrows with only message and source text, so callers lose the original
                // exception type and stack trace.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        public List<OrcamentosProdutos> BuscaProdutoExecuta(string filtroProd, int empresa, int codTabela, int paginacao = 0, int unidade = 0, bool pesquisaPreco = false)
        {
            try
            {
                // Zero means no unit was given, so the company's unit is looked up instead.
                if (unidade == 0)
                {
                    unidade = Funcoes.RetornaCodUnidade(empresa);
                }

                // The unit clause is added only for a nonzero unit; products with CodUnidade 0
                // match every unit. The collation makes description and brand matches ignore case
                // and accents.
                string sWhere = string.Format(
                    @"(Produtos.Descriçao COLLATE Latin1_General_CI_AI LIKE @filtroProduto OR 
                                    Produtos.CodProduto LIKE @filtroProduto OR 
                                    Marca.Descreve COLLATE Latin1_General_CI_AI Like @filtroProduto OR
                                    Produtos.CodigoBarras LIKE @filtroProduto)
                                    {0}", !unidade.Equals(0) ? String.Format(" AND (Produtos.CodUnidade= @codUnidade OR Produtos.CodUnidade = 0)") : string.Empty);

                return new OrcamentosProdutos(Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + empresa, false)), pesquisaPreco)
                    .RetornaProdutos(sWhere, codTabela, true, unidade, Funcoes.retornaEmpresaConcilidora(empresa), filtroProd, paginacao);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        public List<OrcamentosProdutos> BuscaProdutoExecutaV2(int codFuncionario, string filtroProd, int empresa, int codTabela, int paginacao = 0, int unidade = 0, bool pesquisaPreco = false)
        {
            try
            {
                if (unidade == 0)
                {
                    unidade = Funcoes.RetornaCodUnidade(empresa);
                }

                string sWhere = string.Format(
                    @"(Produtos.Descriçao COLLATE Latin1_General_CI_AI LIKE @filtroProduto OR 
                                    Produtos.CodProduto LIKE @filtroProduto OR 
                                    Marca.Descreve COLLATE Latin1_General_CI_AI Like @filtroProduto OR
                                    Produtos.CodigoBarras LIKE @filtroProduto)
                                    {0}", !unidade.Equals(0) ? @" AND (Produtos.CodUnidade= @codUnidade OR Produtos.CodUnidade = 0) AND ';' + ISNULL(Produtos.UnidadesExcessões, '') + ';' NOT LIKE '%;' + CAST(@codUnidade AS VARCHAR) + ';%'" : string.Empty);

                return new OrcamentosProdutos(Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + empresa, false)), pesquisaPreco)
                    .RetornaProdutosV2(codFuncionario, sWhere, codTabela, true, unidade, Funcoes.retornaEmpresaConcilidora(empresa), filtroProd, paginacao );
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        #region Private Methods
        /// <summary>
        /// Returns an IN clause over the chosen status letters, or an empty string when none is
        /// chosen, which leaves status unfiltered.
        /// </summary>
        private string RetornarFiltroStatusOrcamento(bool abertos, bool cancelados, bool encerrados, bool fechados, bool liberados, bool pendenteLiberacao)
        {
            List<string> status = new List<string>();

            if (abertos)
            {
                status.Add("'A'");
            }

            if (cancelados)
            {
                status.Add("'C'");
            }

            if (encerrados)
            {
                status.Add("'E'");
            }

            if (fechados)
            {
                status.Add("'F'");
            }

            if (liberados)
            {
                status.Add("'L'");
            }

            if (pendenteLiberacao)
            {
                status.Add("'P'");
            }

            if (!status.Any())
            {
                return string.Empty;
            }

            return string.Format(" AND Orçamentos.Status IN({0}) ", string.Join(",", status));
        }

        /// <summary>
        /// The sort letter is case-insensitive; any letter not listed falls back to newest emission
        /// first.
        /// </summary>
        private string RetornaFiltroOrdem(char ordenacao)
        {
            switch (ordenacao.ToString().ToUpper())
            {
                case "C":
                    return " pc.Nome ASC";
                case "P": //Prospect
                    return " ClienteNome ASC";
                case "E": //Emissão
                    return " Emissão ASC ";
                default:
                    return " Emissão DESC ";
            }
        }

        /// <summary>
        /// Order matters only in that each piece starts with AND, so the caller must prefix the
        /// result with a leading condition.
        /// </summary>
        private string RetornaCondicoesOrcamento(bool abertos, bool cancelados, bool encerrados, bool fechados, bool liberados, bool pendenteLiberacao, string filtro, int codProspect, int codVendedor, int codUnidade, int codEmpresa)
        {
            string condicoes = RetornarFiltroStatusOrcamento(abertos, cancelados, encerrados, fechados, liberados, pendenteLiberacao);

            if (codProspect > 0)
            {
                // p must be joined in the caller's query, since this clause refers to
                // p.CodCliente.
                condicoes += " AND (Orçamentos.Prospect = @codProspect OR Orçamentos.Cliente = p.CodCliente) ";
            }

            // Limits quotes to the companies linked to the given one.
            condicoes += string.Format(" AND Orçamentos.Empresa IN({0})", string.Join(",", Funcoes.retornaEmpresasConcilidas(codEmpresa)));

            if (codVendedor > 0)
            {
                condicoes += @"  AND Orçamentos.Vendedor = (SELECT CodCliente FROM Clientes WHERE codCliente = @Codvendedor) ";
            }

            if (filtro != null && filtro.Length > 0)
            {
                condicoes += " AND (ClienteNome LIKE @filtro COLLATE Latin1_General_CI_AI ";

                int nInt;
                // A numeric filter also matches the quote number; the value is an int from
                // TryParse, so only digits reach the SQL text. A non-numeric filter searches
                // client names only.
                if (int.TryParse(filtro, out nInt))
                {
                    condicoes += "OR NumOrçamento = " + nInt + ")";
                }
                else
                {
                    condicoes += ")";
                }
            }

            // Reads the extra validity days for the unit from entity 42; zero turns the validity
            // filter off.
            int diasValidade = Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", string.Format("CodEntidade = 42 AND Unidade = {0}", codUnidade), false));

            if (!diasValidade.Equals(0))
            {
                // A validity in year 9999 gets no extra days, so those quotes stay listed.
                // Otherwise, with 5 extra days, a quote valid until day 10 shows until day 15.
                condicoes += string.Format(" AND DATEADD(DAY, (CASE YEAR(Orçamentos.Validade) WHEN 9999 THEN 0 ELSE {0} END), Orçamentos.Validade) > GETDATE()", diasValidade);
            }

            return condicoes;
        }

        /// <summary>
        /// Maps a status letter to its label; E and F share "fechado", and unknown letters read as
        /// "ativo".
        /// </summary>
        private string RetornaStatusOrcamento(string status)
        {
            switch (status)
            {
                case "A":
                    return "ativo";
                case "C":
                    return "cancelado";
                case "E":
                case "F":
                    return "fechado";
                case "L":
                    return "liberado";
                case "P":
                    return "pendenteLiberacao";
                default:
                    return "ativo";
            }
        }

        #endregion
    }
}
