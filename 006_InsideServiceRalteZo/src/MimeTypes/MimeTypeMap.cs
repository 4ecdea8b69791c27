namespace Inside.Service.RalteZo.MimeTypes
{
    public static class MimeTypeMap
    {
        /// <summary>
        /// Tipo MIME pela extensão do nome ou caminho do arquivo (tabela do System.Web);
        /// extensão desconhecida dá application/octet-stream.
        /// </summary>
        public static string GetMimeType(string nomeArquivo)
        {
            return System.Web.MimeMapping.GetMimeMapping(nomeArquivo);
        }
    }
}
