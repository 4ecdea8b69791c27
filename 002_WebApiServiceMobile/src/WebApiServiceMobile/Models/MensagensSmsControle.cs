using System.Collections.Generic;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Mensagens gravadas na fila SMSControle: o código de cada linha e o texto, na mesma ordem.
    /// </summary>
    public class MensagensSmsControle
    {
        public List<int> CodInterno = new List<int>();
        public List<string> Mensagens = new List<string>();
    }
}
