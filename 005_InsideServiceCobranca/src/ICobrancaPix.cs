/*
 * Contract for generating a Pix charge PDF by internal code or by installment key.
 */
using System;

namespace Inside.Service.Cobranca
{
    public interface ICobrancaPix : IDisposable
    {
        void GerarCobrancaPixPDF(int codInterno, string caminhoArquivoPdf);

        void GerarCobrancaPixPDF(string empresa, int cliente, string numeroDuplicata, string letra, string caminhoArquivoPdf);
    }
}
