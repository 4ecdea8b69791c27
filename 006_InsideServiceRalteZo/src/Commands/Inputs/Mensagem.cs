using Inside.Service.RalteZo.Enums;

namespace Inside.Service.RalteZo.Commands.Inputs
{
    /// <summary>
    /// Caller-facing message input; TipoMidia defaults to Texto, meaning a text-only message unless
    /// media is set.
    /// </summary>
    public class Mensagem
    {
        public Mensagem()
        {
            TipoMidia = TipoMidia.Texto;
        }

        public string Telefone { get; set; }
        public string Corpo { get; set; }
        public TipoMidia TipoMidia { get; set; }
        public string CaminhoMidia { get; set; }
        public string IdFila { get; set; }
    }
}
