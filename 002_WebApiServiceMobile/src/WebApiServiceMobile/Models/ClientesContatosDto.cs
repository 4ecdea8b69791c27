using System.Collections.Generic;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Contacts found for a portal e-mail and password; Contato tells whether any was found.
    /// </summary>
    public class ClientesContatosDto
    {
        public List<DadosContatoDto> ClientesContato { get; set; }
        public bool Contato { get; set; }
    }
}
