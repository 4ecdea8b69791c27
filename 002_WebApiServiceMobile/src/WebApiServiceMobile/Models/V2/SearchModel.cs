/*
 * Structs returned for search filters: a message with its type, the DadosFiltros bundle of lookup
 * lists, and the manager and company entries that bundle holds.
 */
using System.Collections.Generic;
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct Mensagem
    {
        public string mensagem;
        public string tipo;
    }

    /// <summary>
    /// Each list is null until filled, since a struct's reference fields default to null.
    /// </summary>
    public struct DadosFiltros
    {
        public List<TecnicoV2> tecnicos;
        public List<VendedorFiltroV2> vendedores;
        public List<GerenteV2> gerentes;
        public List<ModalidadeOs> modalidadesOs;
        public List<EmpresaV2> empresas;
        public List<AtividadesCliente> atividades;
        public List<DefeitoOS> defeitosOs;
        public List<string> cidades;
        /// <summary>
        /// Cities and neighbourhoods are plain strings here, unlike the Bairro list in
        /// DadosRoteirizacao.
        /// </summary>
        public List<string> bairros;
        public List<Area> areas;
        public List<SubArea> subAreas;
    }

    /// <summary>
    /// Each manager carries a unit code as well as its own code, and tipo is a free string rather
    /// than an enum.
    /// </summary>
    public struct GerenteV2
    {
        public int codigoUnidade;
        public int codigo;
        public string nome;
        public string tipo;
    }

    public struct EmpresaV2
    {
        public int codigo;
        public string nome;
        public string fantasia;
        public string logo;
        /// <summary>
        /// Names the Endereco type through the HorusModels namespace.
        /// </summary>
        public HorusModels.Endereco endereco;
        public int codigoUnidade;
    }
}
