/*
 * Value struct for a client record with numeric codes, name and contact strings, and its
 * addresses.
 */
using System.Collections.Generic;
using System.Web;
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct ClienteV2
    {
        public long codigoCliente;
        public long codigoUnidade;
        public string celular;
        public long codigoEmpresa;
        public string modalidade;
        public string nome;
        public string nomeFantasia;
        public string tipoCadastro;
        public string telefone;
        /// <summary>
        /// Declared as IEnumerable, so it may be null or a lazily evaluated sequence.
        /// </summary>
        public IEnumerable<Endereco> enderecos;
    }
}
