namespace WebApiServiceMobile.Enums
{
    /// <summary>
    /// Unidades.TipoEnvioWhats: como a unidade envia WhatsApp.
    /// </summary>
    public enum TipoEnvioWhats
    {
        /// <summary>Syvania (0), que só envia o aceite pela versão oficial da API (template).</summary>
        Desatualizado = 0
    }
}
