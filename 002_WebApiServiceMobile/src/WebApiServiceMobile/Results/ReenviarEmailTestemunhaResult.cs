using System.Collections.Generic;

namespace WebApiServiceMobile.Results
{
    /// <summary>
    /// Resultado do reenvio do aceite digital aos assinantes pendentes: a situação, a mensagem e
    /// os e-mails enviados.
    /// </summary>
    public class ReenviarEmailTestemunhaResult
    {
        public string Status { get; set; }
        public string Mensagem { get; set; }
        public List<DadosEmailTestemunhaResult> Dados { get; set; }
    }

    public class DadosEmailTestemunhaResult
    {
        public string Email { get; set; }
        public string NumeroDocumento { get; set; }
    }
}
