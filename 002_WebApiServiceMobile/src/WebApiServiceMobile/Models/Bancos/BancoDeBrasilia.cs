namespace WebApiServiceMobile.Models.Bancos
{
    /// <summary>
    /// Boleto do BRB - Banco de Brasília (070): o boleto é registrado no banco (linha digitável e
    /// código de barras vêm da cobrança); aqui só se formatam os campos impressos.
    /// </summary>
    public class BancoDeBrasilia
    {
        public static Boleto GerarBoletoBancoBrasilia(Boleto boleto)
        {
            // Carteira 1 (cobrança registrada) quando não informada.
            boleto.cedCarteira = string.IsNullOrWhiteSpace(boleto.cedCarteira) ? "1" : boleto.cedCarteira.Trim();
            boleto.bolNossoNumero = Boleto.AcertoDG(boleto.bolNossoNumero.Trim(), "0", 1, 13);
            boleto.bolAgenciaCodigoCedente = boleto.cedAgencia.PadLeft(3, '0') + "/" + boleto.cedConta.PadLeft(7, '0');
            return boleto;
        }
    }
}
