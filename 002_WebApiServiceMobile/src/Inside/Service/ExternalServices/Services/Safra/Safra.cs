/*
 * Computes check digits and a due-date factor as independent static helpers that share no state.
 * gerarNossoNumero appends a weighted modulo-11 digit to an eight-digit control number, calculaDv
 * returns a modulo-10 digit using alternating weights 2 and 1, and gerarfatorVencimento counts
 * days from a fixed reference date. Any parse or range failure is rethrown as a plain Exception
 * carrying the source and message.
 */
namespace Inside.Service.ExternalServices.Services.Safra
{
   using System;

   /// <summary>
    /// Defines the <see cref="Safra" />.
    /// </summary>
   public class Safra
   {
       /// <summary>
        /// The gerarNossoNumero.
        /// </summary>
        /// <param name="numeroControle">The numeroControle<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
public static string gerarNossoNumero(string numeroControle)
{
    try
    {
        // Weights run from 9 down to 2 across the first eight characters; any further characters
        // are returned but never weighted, and an input shorter than eight characters throws.
        int peso = 9;
        int totalSoma = 0;
        for(int i = 0; i < 8; i ++)
        {
            totalSoma += Convert.ToInt32(numeroControle.Substring(i, 1)) * peso;
            peso --;
        }
        // Example "12345678": 9+16+21+24+25+24+21+16 = 156, 156 % 11 = 2, so the digit is 11 - 2 =
        // 9 and the result is "123456789".
        totalSoma %= 11;
        // Remainder 0 maps to digit 1 and remainder 1 maps to digit 0, so the result is always a
        // single digit.
        if (totalSoma == 0)
            totalSoma = 1;
        else if (totalSoma == 1)
            totalSoma = 0;
        else
            totalSoma = 11 - totalSoma;
        return numeroControle + Convert.ToString(totalSoma);
    }
    catch (Exception ex)
    {
        throw new Exception(ex.Source + " - " + ex.Message);
    }
}

       /// <summary>
        /// The gerarfatorVencimento.
        /// </summary>
        /// <param name="dataVencimento">The dataVencimento<see cref="DateTime"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
private static string gerarfatorVencimento(DateTime dataVencimento)
{
    try
    {
        // TotalDays is a double, so a due date with a time of day yields a fractional factor
        // string.
        TimeSpan tsFator = dataVencimento - Convert.ToDateTime("07/10/1997");
        return Convert.ToString(tsFator.TotalDays);
    }
    catch (Exception ex)
    {
        throw new Exception(ex.Source + ex.Message);
    }
}

       /// <summary>
        /// The calculaDv.
        /// </summary>
        /// <param name="campo">The campo<see cref="string"/>.</param>
        /// <returns>The <see cref="int"/>.</returns>
private static int calculaDv(string campo)
{
    try
    {
        int peso = 2;
        int totalSoma = 0;
        int numero = 0;
        // Walks right to left starting with weight 2; a two-digit product is replaced by the sum
        // of its digits.
        for (int i = campo.Length - 1; i >= 0; i--)
        {
            numero = Convert.ToInt32(campo.Substring(i, 1)) * peso;
            if (numero > 9)
            {
                numero = Convert.ToInt32(Convert.ToString(numero).Substring(0, 1)) + Convert.ToInt32(Convert.ToString(numero).Substring(1, 1));
            }
            totalSoma += numero;
            if (peso == 2)
            {
                peso = 1;
            }
            else
            {
                peso = 2;
            }
        }
        // Both branches give (10 - sum % 10) % 10: "12" gives 4 + 1 = 5, so the digit is 5; "123"
        // gives 6 + 2 + 2 = 10, so the digit is 0. An empty field also yields 0.
        if (totalSoma < 10)
        {
            if (totalSoma != 0)
                totalSoma = 10 - totalSoma;
        }
        else
        {
            totalSoma = totalSoma % 10;
            if (totalSoma != 0)
                totalSoma = 10 - totalSoma;
        }
        return totalSoma;
    }
    catch (Exception ex)
    {
        throw new Exception(ex.Source + " - " + ex.Message);
    }
}
}
}
