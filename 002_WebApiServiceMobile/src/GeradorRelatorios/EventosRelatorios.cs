/*
 * iText page-event handler whose start-page and end-page overrides only call the base handler, so
 * page behaviour comes unchanged from the library class.
 */
using iTextSharp.text;


namespace GeradorRelatorios
{
    class EventosRelatorios : GeradorRelatoriosDLL.EventosRelatorios
    {
        public override void OnStartPage(iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.Document document)
        {
            base.OnStartPage(writer, document);
        }

        public override void OnEndPage(iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.Document document)
        {
            base.OnEndPage(writer, document);
        }

    }
}
