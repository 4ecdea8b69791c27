using System;
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Endereco
    {
        public String endereco;
        public String numero;
        public String bairro;
        public String cidade;
        public String estado;
        public String uf;
        public String cep;
        public String geoLatitude;
        public String geoLongitude;

        /// <summary>
        /// Text fields start as empty strings rather than null; geoLatitude and geoLongitude are
        /// not set here, so they stay null until assigned.
        /// </summary>
        public Endereco()
        {
            this.endereco = "";
            this.numero = "";
            this.bairro = "";
            this.cidade = "";
            this.estado = "";
            this.uf = "";
            this.cep = "";
        }
    }
}
