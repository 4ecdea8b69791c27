namespace Inside.Service.RalteZo.Enums
{
    /// <summary>
    /// Media kind of a message; None (0) is the default and means no attachment.
    /// </summary>
    public enum TipoMidia
    {
        None = 0,
        Audio = 1,
        Document = 2,
        Image = 3
    }
}
