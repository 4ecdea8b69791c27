namespace Inside.Service.RalteZo.Enums
{
    /// <summary>
    /// Media kind of a message; Texto (0) is the default and means no attachment.
    /// </summary>
    public enum TipoMidia
    {
        Texto = 0,
        Audio = 1,
        Documento = 2,
        Imagem = 3
    }
}
