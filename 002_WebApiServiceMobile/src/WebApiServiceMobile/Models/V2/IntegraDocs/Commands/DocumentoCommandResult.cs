namespace WebApiServiceMobile.Models.V2.IntegraDocs.Commands
{
    /// <summary>
    /// One generated IntegraDocs document: the PDF file name (Link), the slip's digitable line
    /// when it is a boleto and the XML file name when it is an NF-e.
    /// </summary>
    public class DocumentoCommandResult
    {
        public string Link { get; set; }
        public string LinhaDigitavel { get; set; }
        public string XML { get; set; }
    }
}
