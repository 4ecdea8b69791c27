/*
 * Prepares a Boleto for this bank and offers helpers for the barcode digit, the due-date factor
 * and a formatted nosso número with its check digit. The RemotingService attribute exposes the
 * class through FluorineFx. GerarBoletoBradesco changes the object it is given, and
 * fatorVencimento and geraNossoNumeroCampoBoleto are public statics.
 */
using System;
using System.Web;
using FluorineFx;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de Bradesco
/// </summary>
[RemotingService]
public class Bradesco
{
	public Bradesco()
	{
	}

    #region Boleto Bradesco

    public static Boleto GerarBoletoBradesco(Boleto objBoleto)
    {
        try
        {
            objBoleto.cedAgencia = objBoleto.cedAgencia.PadLeft(4, '0');
            objBoleto.cedConta = objBoleto.cedConta.PadLeft(7, '0');
            objBoleto.cedCarteira = objBoleto.cedCarteira.PadLeft(2, '0');
            objBoleto.cedDigitoBanco = "2";
            // Separators are removed first. A value longer than 11 characters then loses its last
            // character, and a shorter one is padded to 11.
            objBoleto.bolNossoNumero = objBoleto.bolNossoNumero.Replace("/", "").Replace("-", "");

            if (objBoleto.bolNossoNumero.Length > 11)
            {
                objBoleto.bolNossoNumero = objBoleto.bolNossoNumero.Substring(0, objBoleto.bolNossoNumero.Length - 1);
            }
            else
            {
                objBoleto.bolNossoNumero = objBoleto.bolNossoNumero.PadLeft(11, '0');

            }

            // This needs bolCodigoDeBarras to hold at least 43 digits, otherwise the exception
            // leaves through the catch below with a method prefix.
            calculaDVCodigoDeBarras(objBoleto.bolCodigoDeBarras);

            // For example, carteira "09" and nosso número "123" give "09/0000000012-3".
            objBoleto.bolNossoNumero = objBoleto.cedCarteira + "/" + objBoleto.bolNossoNumero.Insert(objBoleto.bolNossoNumero.Length - 1, "-");
            // The agency digit is computed by Funcoes.digitoVerificador11 only when
            // cedAgenciaDigito is an empty string. Otherwise the stored digit is used.
            objBoleto.cedAgencia = objBoleto.cedAgencia + "-" + ((objBoleto.cedAgenciaDigito == "") ? Funcoes.digitoVerificador11(objBoleto.cedAgencia, false, "1", 9, true) : objBoleto.cedAgenciaDigito);
            objBoleto.bolAgenciaCodigoCedente = objBoleto.cedAgencia + "/" + objBoleto.cedConta.PadLeft(7, '0') + "-" + objBoleto.cedContaDigito;

            return objBoleto;
        }
        catch (Exception ex)
        {
            throw new Exception("GErarBoletoBradesco => " + ex.Message);
        }
    }

    #region Métodos de apoio

    /// <summary>
    /// Modulo 11 over the first 43 positions with weights 2 to 9 from the right. Results of 0, 10
    /// and 11 become 1.
    /// </summary>
    private static int calculaDVCodigoDeBarras(string codigoDeBarras)
    {
        try
        {
            int intMultiplicador = 2;
            int intTotal = 0;
            for (int intPos = 42; intPos >= 0; intPos--)
            {
                if (intMultiplicador > 9)
                {
                    intMultiplicador = 2;
                }
                intTotal += Convert.ToInt32(codigoDeBarras.Substring(intPos, 1)) * intMultiplicador;
                intMultiplicador++;
            }

            int intRestoDivisao = 11 - (intTotal % 11);
            switch (intRestoDivisao)
            {
                case 0:
                case 10:
                case 11:
                    return 1;
            }
            return intRestoDivisao;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Source + ex.Message);
        }
    }

    /// <summary>
    /// Takes the date as a string. The day count is folded into 1000..9999 once it passes 9999, so
    /// 10000 days gives 1000.
    /// </summary>
    public static string fatorVencimento(string data)
    {
        try
        {
            TimeSpan timeSpan = Convert.ToDateTime(data) - Convert.ToDateTime("07/10/1997");
            return Convert.ToString(timeSpan.TotalDays > 9999 ? (timeSpan.TotalDays - 1000) % 9000 + 1000 : timeSpan.TotalDays);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Source + ex.Message);
        }
    }
    #endregion

    /// <summary>
    /// The carteira plus the 11-digit counter must make exactly 13 characters, read from index 12
    /// down to 0 with weights 2 to 7. A remainder of 0 gives 0, and 1 gives 10, shown as "P". Other
    /// remainders r give 11 − r.
    /// </summary>
    public static string geraNossoNumeroCampoBoleto(string contador, string carteira)
    {
        contador = contador.PadLeft(11, '0');
        string strNossoNumeroCalculo = carteira + contador;
        string dvNossoNumero = "";

        int intTotalCalcDV = 0;
        int intPosMultiplicador = 2;

        for (int intCont = 12; intCont >= 0; intCont--)
        {
            intTotalCalcDV += (Convert.ToInt32(strNossoNumeroCalculo.Substring(intCont, 1)) * intPosMultiplicador);
            intPosMultiplicador++;
            if (intPosMultiplicador > 7)
            {
                intPosMultiplicador = 2;
            }
        }

        int intRestoDivisao = intTotalCalcDV % 11;

        if (intRestoDivisao > 0)
        {
            intRestoDivisao = 11 - intRestoDivisao;
        }

        if (intRestoDivisao == 10)
        {
            dvNossoNumero = "P";
        }
        else
        {
            dvNossoNumero = intRestoDivisao.ToString();
        }

        // The output has the form carteira/counter-digit, for example "09/00000000123-" followed
        // by the digit.
        strNossoNumeroCalculo = carteira + "/" + contador + "-" + dvNossoNumero;

        return strNossoNumeroCalculo;
    }
    #endregion
}
