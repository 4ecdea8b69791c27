/*
 * Prepares a Boleto for printing and holds the check-digit helpers it relies on.
 * GerarBoletoSantander sets the bank check digit from the bank code, pads account, our-number and
 * document number, and builds the agency/assignor text in place on the object it was given,
 * returning that same object. The helpers compute digits independently: a modulo-11 digit for the
 * 43-digit barcode, a modulo-10 digit for typeable-line fields, a modulo-11 digit for the
 * our-number, and a day-count factor.
 */
namespace Inside.Service.ExternalServices.Services.Santander
{
   using System;
   using WebApiServiceMobile.Models;

   /// <summary>
    /// Defines the <see cref="Santander" />.
    /// </summary>
   public class Santander
   {
       /// <summary>
        /// The GerarBoletoSantander.
        /// </summary>
        /// <param name="boleto">The boleto<see cref="Boleto"/>.</param>
        /// <returns>The <see cref="Boleto"/>.</returns>
public static Boleto GerarBoletoSantander(Boleto boleto)
{
    // Bank codes other than "033" and "356" leave cedDigitoBanco unchanged.
    if (boleto.cedBanco == "033")
        boleto.cedDigitoBanco = "7";
    else if (boleto.cedBanco == "356")
        boleto.cedDigitoBanco = "5";
    boleto.cedConta = boleto.cedConta.PadLeft(7, '0');
    // Padding to 13 and splitting after the twelfth character makes the last character the check
    // digit: "12345" becomes "000000001234-5". Longer values keep every character after the
    // twelfth.
    boleto.bolNossoNumero = boleto.bolNossoNumero.PadLeft(13, '0');
    boleto.bolNossoNumero = boleto.bolNossoNumero.Substring(0, 12) + "-" + boleto.bolNossoNumero.Substring(12);
    // Only an empty agency digit triggers the computed digit; a null one is used as it stands.
    // Typical result: "1234-5 / 0012345".
    boleto.bolAgenciaCodigoCedente = boleto.cedAgencia + "-" +
            ((boleto.cedAgenciaDigito == "") ? Funcoes.digitoVerificador11(boleto.cedAgencia, false, "1", 9, true) : boleto.cedAgenciaDigito) + " / " + boleto.cedConta;
    boleto.bolNumeroDocumento = boleto.bolNumeroDocumento.PadLeft(10, '0');
    return boleto;
}

       /// <summary>
        /// The geraDVCodigoDeBarras.
        /// </summary>
        /// <param name="codigoDeBarras43">The codigoDeBarras43<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
private static string geraDVCodigoDeBarras(string codigoDeBarras43)
{
    try
    {
        int peso = 2;
        int totalSoma = 0;
        // Weights cycle 2 to 9 from the rightmost digit.
        for (int i = codigoDeBarras43.Length - 1; i >= 0; i--)
        {
            totalSoma += Convert.ToInt32(codigoDeBarras43.Substring(i, 1)) * peso;
            peso++;
            if (peso > 9)
                peso = 2;
        }
        // Example: a sum of 25 gives 250 % 11 = 8, so the digit is "8"; a sum of 100 gives 1000 %
        // 11 = 10, which becomes "1".
        int DV = (totalSoma * 10) % 11;
        if (DV == 0 || DV == 10)
            return "1";
        else
            return DV.ToString();
    }
    catch (Exception ex)
    {
        throw new Exception(ex.Source + ex.Message);
    }
}

       /// <summary>
        /// The geraDVLinhaDigitavel.
        /// </summary>
        /// <param name="campo">The campo<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
public static string geraDVLinhaDigitavel(string campo)
{
    try
    {
        int multiplicador = 2;
        int totalSomado = 0;
        int auxiliar;
        for (int i = campo.Length - 1; i >= 0; i--)
        {
            auxiliar = Convert.ToInt32(campo.Substring(i, 1)) * multiplicador;
            // The weight alternates 2, 1, 2 from the right; two-digit products add their digits.
            multiplicador = (multiplicador == 2) ? 1 : 2;

            if (auxiliar.ToString().Length == 2)
            {
                int num1 = Convert.ToInt32(auxiliar.ToString().Substring(0, 1));
                int num2 = Convert.ToInt32(auxiliar.ToString().Substring(1, 1));
                totalSomado += num1 + num2;
            }
            else
                totalSomado += auxiliar;
        }
        // Example "123": 6 + 2 + 2 = 10, so the digit is 0; a remainder of r gives 10 - r.
        int DV = (totalSomado % 10) == 0 ? 0 : 10 - (totalSomado % 10);
        return DV.ToString();
    }
    catch (Exception ex)
    {
        throw new Exception(ex.Source + " - " + ex.Message);
    }
}

       /// <summary>
        /// The geraDVNossoNumero.
        /// </summary>
        /// <param name="nossoNumero">The nossoNumero<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
private string geraDVNossoNumero(string nossoNumero)
{
    try
    {
        int peso = 2;
        int totalSoma = 0;
        for (int i = nossoNumero.Length - 1; i >= 0; i--)
        {
            totalSoma += Convert.ToInt32(nossoNumero.Substring(i, 1)) * peso;
            peso++;
            if (peso > 9)
                peso = 2;
        }
        // Example "1234": 8 + 9 + 8 + 5 = 30, 30 % 11 = 8, so the digit is 3. Remainder 10 maps to
        // 1, and remainders 0 and 1 map to 0.
        int divisao = totalSoma % 11;
        int DV1 = 0;
        if (divisao == 10)
            DV1 = 1;
        else if ((divisao == 0) | (divisao == 1))
            DV1 = 0;
        else
            DV1 = 11 - divisao;
        return DV1.ToString();
    }
    catch (Exception ex)
    {
        throw new Exception(ex.Source + ex.Message);
    }
}

       /// <summary>
        /// The geraFatorVencimento.
        /// </summary>
        /// <param name="dataVencimento">The dataVencimento<see cref="DateTime"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
private static string geraFatorVencimento(DateTime dataVencimento)
{
    try
    {
        TimeSpan tsFator = dataVencimento - Convert.ToDateTime("07/10/1997");
        return Convert.ToString(tsFator.TotalDays);
    }
    catch (Exception ex)
    {
        throw new Exception(ex.Source + ex.Message);
    }
}
}
}
