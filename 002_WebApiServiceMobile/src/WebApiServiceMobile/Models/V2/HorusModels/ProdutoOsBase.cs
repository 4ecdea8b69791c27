/*
 * Shared product fields plus two static mappers from a DataRow. MapToDto builds a ProdutoOs with
 * unit, brand and several yes/no flags. MapToSimpleDto builds a ProdutoDetalheOs for a product
 * line on an order and zeroes its price when the customer is not charged.
 */
using MyApp;
using System;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public class ProdutoOsBase
    {
        public int codigo;
        public int codigoProduto;
        public string descricao;


        /// <summary>
        /// Each boolean flag is true only when its column reads exactly 1, so a value such as 2
        /// gives false; Unidade and Descricao are read with "UN" and "Não informado" as
        /// DefaultString arguments.
        /// </summary>
        public static ProdutoOs MapToDto(System.Data.DataRow dataRow)
        {
            return new ProdutoOs()
            {
                codigoProduto = dataRow["CodProduto"].DefaultInt(),
                unidadeMedida = dataRow["Unidade"].DefaultString("UN"),
                cobraLocado = dataRow["CobraLocado"].DefaultInt() == 1,
                descricao = dataRow["Descricao"].DefaultString("Não informado"),
                codFabricante = dataRow["CodFabricante"].DefaultString(),
                controlaRastreabilidade = dataRow["ControlaRastreabilidade"].DefaultInt() == 1,
                marca = dataRow["Marca"].DefaultString(),
                vendaNegativa = dataRow["VendaNegativa"].DefaultInt() == 1,
                produtoBloqueado = dataRow["ProdutoBloqueado"].DefaultInt() == 1,
                produtoKit = dataRow["ProdutoKit"].DefaultInt() == 1,
                descricaoAlternativa = dataRow["DescricaoAlternativa"].DefaultString()
            };
        }

        public static ProdutoDetalheOs MapToSimpleDto(System.Data.DataRow dataRow)
        {
            var detalheProdutoOs = new ProdutoDetalheOs()
            {
                codigo = dataRow["CodInterno"].DefaultInt(),
                codigoProduto = dataRow["CodProduto"].DefaultInt(),
                quantidade = Math.Round(dataRow["Quantidade"].DefaultDouble(), 2, MidpointRounding.AwayFromZero),
                cobraCliente = dataRow["CobraCliente"].DefaultInt() == 1,
                valorUnitario = dataRow["Unitário"].DefaultDouble(),
                descricao = dataRow["Descrição"].DefaultString("Não informado"),
                motivo = dataRow["Motivo"].DefaultString("Venda")
            };

            // Runs after construction, so it overrides the Unitário value already read: an item
            // not billed to the customer always reports a unit price of 0.
            if (!detalheProdutoOs.cobraCliente)
            {
                detalheProdutoOs.valorUnitario = 0;
            }

            return detalheProdutoOs;
        }
    }
}
