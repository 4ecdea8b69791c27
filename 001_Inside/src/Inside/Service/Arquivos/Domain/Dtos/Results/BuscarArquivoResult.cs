/*
 * Holds the keys a bucket listing found; the list starts empty, so it is never null.
 */
using System.Collections.Generic;

namespace Inside.Service.Arquivos.Domain.Dtos.Results
{
    public class BuscarArquivoResult
    {
        public List<ArquivoResult> Arquivos { get; set; } = new List<ArquivoResult>();
    }
}
