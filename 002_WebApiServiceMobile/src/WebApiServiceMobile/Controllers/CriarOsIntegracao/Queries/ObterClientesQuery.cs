/*
 * Finds customers by document and email for an integration caller. An invalid hash raises
 * ArgumentException before any lookup runs.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Queries
{
    using global::Dapper;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos;
    using WebApiServiceMobile.Controllers.CriarOsIntegracao.Validacoes;
    using WebApiServiceMobile.Exceptions;
    using WebApiServiceMobile.Utils;

    public class ObterClientesQuery
    {
        public string Documento { get; set; } = string.Empty;
        public string Hash { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
    }
    public class ObterClientesQueryHandler
    {
        public async Task<IEnumerable<DadosClienteDto>> Handle(ObterClientesQuery query)
        {
            var hashValido = await ValidarHash.ValidarHashAsync(query.Hash);

            if (!hashValido)
                throw new ArgumentException("O hash informado é inválido.");

            var clientes = await ValidarCriacaoOs.GetDadosClienteAsync(query.Documento, query.Email);

            // Only a null result from the lookup counts as not found. Any non-null sequence, even
            // an empty one, is returned unchanged.
            if (clientes == null)
                throw new NotFoundException("Cliente não foi encontrado.");

            return clientes;
        }
    }
}
