/*
 * Login result: the user, the chosen company and unit, access level and visibility flags, plus
 * related companies, units and messages. Coordinates are strings. The lists are null in a default
 * instance, so readers must handle null as well as empty.
 */
using System.Collections.Generic;

namespace WebApiServiceMobile.Models.V2
{
    public struct UsuarioLogado
    {
        public string usuario;

        public string empresaLoginNome;

        public string latitude;

        public string longitude;

        public string versaoApp;

        public long empresaLogin;

        public long unidadeLogin;

        public long nivelLiberacao;

        public bool visualizaVendedores;

        public bool visualizaTecnico;

        public bool visualizaOs;

        public bool acessaRoteirizacaoOs;

        public List<EmpresasConciliadoras> conciliadoras;

        public List<UnidadesLogin> unidadesLogin;

        public List<Mensagem> mensagensLogin;
    }
}
