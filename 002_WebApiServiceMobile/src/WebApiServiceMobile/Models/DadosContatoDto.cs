/*
 * Carries a contact's code, name, CPF and other text fields, plus an integer StatusContato and a
 * long Unidade.
 */
using System.Web;

namespace WebApiServiceMobile.Models
{
    public class DadosContatoDto
    {
        public long CodContato { get; set; }
        public string NomeContato { get; set; }
        public string ContatoCPF { get; set; }
        public string Celular { get; set; }
        public string Funcao { get; set; }
        public string Observacoes { get; set; }
        /// <summary>
        /// No range is enforced here.
        /// </summary>
        public int StatusContato { get; set; }
        public long Unidade { get; set; }
    }
}
