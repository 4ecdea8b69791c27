namespace Inside.Service.Secretaria
{
    /// <summary>
    /// Cliente confirmado pelo documento e pelo telefone, a quem a nota pode ir protegida por
    /// senha.
    /// </summary>
    public class SecJalralixNotaFiscalClienteSegura
    {
        public int CodCliente { get; set; }
        public string Nome { get; set; }
        public string Documento { get; set; }
        public string Telefone { get; set; }
    }
}
