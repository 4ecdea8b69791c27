namespace Inside.Service.ExternalServices.Services.Sicoob
{
   using System;
   using WebApiServiceMobile.Models;

   /// <summary>
    /// Defines the <see cref="Sicoob" />.
    /// </summary>
   public class Sicoob
   {
       /// <summary>
        /// The fatorarVencimento.
        /// </summary>
        /// <param name="dataVencimento">The dataVencimento<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
public static string fatorarVencimento(string dataVencimento)
{
    try
    {
        // Both dates are parsed with the current culture. Subtracting this date and adding 1000
        // gives a factor of 1000 on that date.
        TimeSpan tsFator = Convert.ToDateTime(dataVencimento) - Convert.ToDateTime("03/07/2000");
        return Convert.ToString((tsFator.TotalDays % 9000) + 1000);
    }
    catch (Exception ex)
    {
        throw new Exception(ex.Source + ex.Message);
    }
}

       /// <summary>
        /// The GerarBoletoSicoob.
        /// </summary>
        /// <param name="dadosBoleto">The dadosBoleto<see cref="Boleto"/>.</param>
        /// <returns>The <see cref="Boleto"/>.</returns>
public static Boleto GerarBoletoSicoob(Boleto dadosBoleto)
{
    // The return value is discarded, so this call changes nothing on the slip.
    geraCampoLivre(dadosBoleto.Modalidade, dadosBoleto.cedConta + dadosBoleto.cedContaDigitoCEF, dadosBoleto.bolNossoNumero, "001");
    // The last character of the number is split off after a dash, so "12345678" becomes
    // "1234567-8". An empty number makes Substring throw.
    dadosBoleto.bolNossoNumero = dadosBoleto.bolNossoNumero.Substring(0, dadosBoleto.bolNossoNumero.Length - 1) + "-" + dadosBoleto.bolNossoNumero.Substring(dadosBoleto.bolNossoNumero.Length - 1);
    // The branch is padded to 4 and the account to 7, with the account digit appended directly, no
    // separator.
    dadosBoleto.bolAgenciaCodigoCedente = $"{dadosBoleto.cedAgencia.PadLeft(4, '0')}/{dadosBoleto.cedConta.PadLeft(7, '0')}{dadosBoleto.cedContaDigitoCEF}";
    return dadosBoleto;
}

       /// <summary>
        /// The geraCampoLivre.
        /// </summary>
        /// <param name="modCobranca">The modCobranca<see cref="string"/>.</param>
        /// <param name="codCedente">The codCedente<see cref="string"/>.</param>
        /// <param name="nossoNumero">The nossoNumero<see cref="string"/>.</param>
        /// <param name="numParcela">The numParcela<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
private static string geraCampoLivre(string modCobranca, string codCedente, string nossoNumero, string numParcela)
{
    // PadLeft never truncates, so longer parts stretch the field beyond 2+7+8+3 characters.
    string campo = modCobranca.PadLeft(2, '0') + codCedente.PadLeft(7, '0') + nossoNumero.PadLeft(8, '0') + numParcela;
    return campo;
}

       /// <summary>
        /// Defines the numeroBanco.
        /// </summary>
public string numeroBanco = "756";

       /// <summary>
        /// Defines the dvBarCode.
        /// </summary>
public string dvBarCode = "";

       /// <summary>
        /// Defines the fatorVencimento.
        /// </summary>
public string fatorVencimento = "";

       /// <summary>
        /// Defines the valorNominal.
        /// </summary>
public string valorNominal = "";

       /// <summary>
        /// Defines the codCarteira.
        /// </summary>
public string codCarteira = "";

       /// <summary>
        /// Defines the codAgencia.
        /// </summary>
public string codAgencia = "";

       /// <summary>
        /// Defines the campoLivre.
        /// </summary>
public string campoLivre = "";

       /// <summary>
        /// Defines the nossoNumeroComeco.
        /// </summary>
public string nossoNumeroComeco = DateTime.Now.Year.ToString().Substring(2, 2);

       /// <summary>
        /// Defines the linhaDigitavel.
        /// </summary>
public string linhaDigitavel = "";

       /// <summary>
        /// Defines the dvG1.
        /// </summary>
public string dvG1 = "";

       /// <summary>
        /// Defines the dvG2.
        /// </summary>
public string dvG2 = "";

       /// <summary>
        /// Defines the dvG3.
        /// </summary>
public string dvG3 = "";

       /// <summary>
        /// Defines the codModalidade.
        /// </summary>
public string codModalidade = "";

       /// <summary>
        /// Defines the codCedente.
        /// </summary>
public string codCedente = "";

       /// <summary>
        /// Defines the parcelas.
        /// </summary>
public string parcelas = "";

       /// <summary>
        /// Defines the nossoNumero.
        /// </summary>
public string nossoNumero = "";
}
}
