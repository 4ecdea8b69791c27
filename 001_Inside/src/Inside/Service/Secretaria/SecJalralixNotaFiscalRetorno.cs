/*
 * Pairs a client confirmed by document and phone with that client's list of invoices.
 */
using System.Collections.Generic;

namespace Inside.Service.Secretaria
{
    public class SecJalralixNotaFiscalRetorno
    {
        public SecJalralixNotaFiscalClienteSegura NotaFiscalSegura { get; set; }
        public List<SecJalralixNotaFiscal> NotasFiscais { get; set; }
    }
}
