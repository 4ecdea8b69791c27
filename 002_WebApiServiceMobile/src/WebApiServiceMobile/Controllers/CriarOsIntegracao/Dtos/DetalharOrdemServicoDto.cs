/*
 * Describes one service order in detail for JSON output through Newtonsoft.Json, together with its
 * customer, monitoring key, address, visits, services, products and products to withdraw.
 * Properties marked with NullValueHandling.Ignore are left out of the JSON when null, so clients
 * must treat a missing field as having no value. Unmarked properties are always written.
 * Non-nullable numbers appear even when zero, and unset nested objects appear as null.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class DetalharOrdemServicoDto
    {
        /// <summary>
        /// Planilha, Empresa and Ordem are int here but long in the insert and listing types, so
        /// values beyond the int range cannot be held in this type.
        /// </summary>
        public int Planilha { get; set; }        
        public int Empresa { get; set; }
        
        /// <summary>
        /// Status, Tipo and Prioridade are strings here, while the insert stores them as single
        /// chars.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Status { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Tipo { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Prioridade { get; set; }
        /// <summary>
        /// Ordem has no ignore attribute and is non-nullable, so it is always written and defaults
        /// to 0 when unset.
        /// </summary>
        public int Ordem { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DataAbertura { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DataFechamento { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Observacoes { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ObservacoesFechamento { get; set; }
        
        /// <summary>
        /// The totals are nullable decimals, so an order with no products or services can omit the
        /// field instead of showing 0.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TotalProdutos { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TotalServicos { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Tecnico { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Getec { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Solicitante { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DefeitoOs { get; set; }
        
        /// <summary>
        /// These three nested objects carry no ignore attribute, so an unset one is written as null
        /// rather than omitted.
        /// </summary>
        public ClienteOsDto Cliente { get; set; }
        public ChaveOsDto ChaveOs { get; set; }
        public EnderecoOsDto EnderecoOs { get; set; }        
        /// <summary>
        /// Each list starts empty, so an order with no entries serializes as [] and never as null
        /// unless a caller assigns null.
        /// </summary>
        public List<AtendimentoOsDto> Atendimentos { get; set; } = new List<AtendimentoOsDto>();
        public List<ServicoOsDto> Servicos { get; set; } = new List<ServicoOsDto>();
        public List<ProdutoOsDto> Produtos { get; set; } = new List<ProdutoOsDto>();
        public List<ProdutoRetirarOsDto> ProdutosRetirar { get; set; } = new List<ProdutoRetirarOsDto>();
    }

    /// <summary>
    /// Customer summary. CodCliente is always written, while name, trade name and document are
    /// omitted when null.
    /// </summary>
    public class ClienteOsDto
    {
        public long CodCliente { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Nome { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Fantasia { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Documento { get; set; }
    }

    /// <summary>
    /// The monitoring key with its company and partition. All three are omitted when null, so an
    /// order without a key serializes as an empty object.
    /// </summary>
    public class ChaveOsDto
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Chave { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Empresa { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Particao { get; set; }
    }

    /// <summary>
    /// Order address. Every field, including the numeric code, is omitted when null.
    /// </summary>
    public class EnderecoOsDto
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? CodEndereco { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Endereco { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string NumCasa { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Bairro { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Cidade { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Estado { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CEP { get; set; }
    }

    /// <summary>
    /// A single visit on the order. The start and end times are kept as strings, not as time
    /// values, so their format is whatever the source supplies.
    /// </summary>
    public class AtendimentoOsDto
    {        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DataAtendimento { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string HoraInicial { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string HoraFinal { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? CodTecnico { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string NomeTecnico { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Observacoes { get; set; }
    }

    /// <summary>
    /// A service line. Quantity, unit price and total are independent nullable values, and nothing
    /// in this type computes the total from the other two.
    /// </summary>
    public class ServicoOsDto
    {        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? CodServico { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Descricao { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Quantidade { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Unitario { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Total { get; set; }
    }

    /// <summary>
    /// A product used on the order. It has the same shape as a product to withdraw, including
    /// Motivo.
    /// </summary>
    public class ProdutoOsDto
    {        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? CodProduto { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Descricao { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Quantidade { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Unitario { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Total { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Motivo { get; set; }
    }

    /// <summary>
    /// A product to be withdrawn. It is kept as a separate type from ProdutoOsDto even though the
    /// members match.
    /// </summary>
    public class ProdutoRetirarOsDto
    {        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? CodProduto { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Descricao { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Quantidade { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Unitario { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Total { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Motivo { get; set; }
    }
}
