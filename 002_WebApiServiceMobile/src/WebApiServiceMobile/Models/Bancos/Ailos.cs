/*
 * Fills the Ailos-specific fields of a Boleto in place: the due-date factor, the our-number with
 * its check digit, the agency/beneficiary line and a two-digit wallet. GerarBoleto runs these
 * steps in order and returns the same instance it received.
 */
namespace WebApiServiceMobile.Models.Bancos
{
    /// <summary>
    /// Classe para geração de boleto Ailos
    /// </summary>
    public class Ailos
    {
        //código de banco para o Ailos
        private static string codigoBanco = "085";
        private static string codigoMoeda = "9";

        /// <summary>
        /// Gera um boleto a partir dos dados fornecidos
        /// </summary>
        /// <param name="boleto">Dados do boleto</param>
        public static Boleto GerarBoleto(Boleto boleto)
        {
            boleto.GeraFatorVencimento();
            gerarNossoNumero(boleto);
            boleto.bolAgenciaCodigoCedente = gerarAgenciaCodigoBeneficiario(boleto);
            boleto.cedCarteira = boleto.cedCarteira.PadLeft(2, '0');

            return boleto;
        }

        private static string gerarAgenciaCodigoBeneficiario(Boleto boleto)
        {
            // cedCobradora and cedConta both end with their own check digit. For example, "1234"
            // and "987655" produce "0123-4/0098765-5". Either value being empty makes Substring
            // throw.
            string codigoCobradora = boleto.cedCobradora.Substring(0, boleto.cedCobradora.Length - 1).PadLeft(4, '0');
            string digitoCobradora = boleto.cedCobradora.Substring(boleto.cedCobradora.Length - 1);

            string codigoCedente = boleto.cedConta.Substring(0, boleto.cedConta.Length - 1).PadLeft(7, '0');
            string digitoCedente = boleto.cedConta.Substring(boleto.cedConta.Length - 1);
            
            return string.Format("{0}-{1}/{2}-{3}", codigoCobradora, digitoCobradora, codigoCedente, digitoCedente);
        }

        private static void gerarNossoNumero(Boleto boleto)
        {
            // Prefixes the account text to whatever AcertoDG returns for the our-number padded to
            // nine digits.
            boleto.bolNossoNumero = boleto.cedConta + Boleto.AcertoDG(boleto.bolNossoNumero.PadLeft(9, '0'), "0", 0, 9, false);
        }

        private static string gerarDvCodigoBarras(string codigoBarras)
        {
            return Funcoes.digitoVerificador11(codigoBarras, false, "1", 9, true);
        }
    }
}
