using System;

namespace Inside.Service.Secretaria
{
    /// <summary>
    /// Nota fiscal emitida para o cliente, como a Secretária (SecreJalralix) a devolve.
    /// </summary>
    public class SecJalralixNotaFiscal
    {
        public int CodCliente { get; set; }
        public string Tipo { get; set; }
        public string Numero { get; set; }
        public string Serie { get; set; }
        public DateTime DataEmissao { get; set; }
        public decimal Valor { get; set; }
        public string NumeroNFSe { get; set; }
        public string CodigoVerificacao { get; set; }
        public string Link { get; set; }
    }
}
