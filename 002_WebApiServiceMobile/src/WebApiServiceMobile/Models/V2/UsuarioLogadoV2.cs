/*
 * V2 login result. Unlike UsuarioLogado, it holds the company as one EmpresaV2 rather than numeric
 * codes and a unit list, and it adds flags such as permiteAcessoHorus. Coordinates stay strings.
 */
using System.Collections.Generic;

namespace WebApiServiceMobile.Models.V2
{
    public struct UsuarioLogadoV2
    {
        public string usuario;
        public string emailCadastro;
        public string latitude;
        public string longitude;
        public long nivelLiberacao;
        public bool permiteAcessoHorus;
        public bool visualizaTecnico;
        public bool visualizaVendedor;
        public bool visualizaOs;
        public bool acessaRoteirizacaoOs;
        public bool HorusOcultaValores;
        public List<Mensagem> mensagensLogin;
        public EmpresaV2 empresaLogin;
    }
}
