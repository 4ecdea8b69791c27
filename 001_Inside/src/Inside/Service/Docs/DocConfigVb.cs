/*
 * Carries flags about office-suite use and a list of error messages.
 */
using System.Collections.Generic;

namespace Inside.Service.Docs
{
    public class DocConfigVb
    {
        public bool UsaMSOffice;
        public bool UsaLibreOffice;
        public bool AbriuDocMSOffice;
        public bool AbriuDocLibreOffice;
        public List<string> Erros;

        public DocConfigVb()
        {
            // Created here so callers can add errors without a null check.
            Erros = new List<string>();
        }
    }
}
