namespace Inside.Service.ExternalServices.Services.Sicredi
{
   using FluorineFx;
   using System;
   using WebApiServiceMobile.Models;

   /// <summary>
    /// Defines the <see cref="Sicredi" />.
    /// </summary>
   [RemotingService]
   public class Sicredi 
   {
       #region Propriedades do BoletoFormato2

      /// <summary>
        /// Defines the bolLocalDePagamento.
        /// </summary>
   private string bolLocalDePagamento;

      /// <summary>
        /// Defines the bolNumeroDocumento.
        /// </summary>
   private string bolNumeroDocumento;

      /// <summary>
        /// Defines the bolEspecieDocumento.
        /// </summary>
   private string bolEspecieDocumento;

      /// <summary>
        /// Defines the bolAceite.
        /// </summary>
   private string bolAceite;

      /// <summary>
        /// Defines the bolDataEmissao.
        /// </summary>
   public DateTime bolDataEmissao;

      /// <summary>
        /// Defines the bolDataProcessamento.
        /// </summary>
   private DateTime bolDataProcessamento;

      /// <summary>
        /// Defines the bolDataVencimento.
        /// </summary>
   public DateTime bolDataVencimento;

      /// <summary>
        /// Defines the bolUsoDoBanco.
        /// </summary>
   private string bolUsoDoBanco;

      /// <summary>
        /// Defines the bolMoeda.
        /// </summary>
   public string bolMoeda;

      /// <summary>
        /// Defines the bolEspecieMoeda.
        /// </summary>
   private string bolEspecieMoeda;

      /// <summary>
        /// Defines the bolQuantidadeMoeda.
        /// </summary>
   private string bolQuantidadeMoeda;

      /// <summary>
        /// Defines the bolxValor.
        /// </summary>
   private string bolxValor;

      /// <summary>
        /// Defines the bolInstrucoes.
        /// </summary>
   private string bolInstrucoes;

      /// <summary>
        /// Defines the bolBanco.
        /// </summary>
   private string bolBanco;

      /// <summary>
        /// Defines the bolAgencia.
        /// </summary>
   public string bolAgencia;

      /// <summary>
        /// Defines the bolAgenciaDigito.
        /// </summary>
   private string bolAgenciaDigito;

      /// <summary>
        /// Defines the bolConta.
        /// </summary>
   public string bolConta;

      /// <summary>
        /// Defines the bolContaDigito.
        /// </summary>
   public string bolContaDigito;

      /// <summary>
        /// Defines the bolCarteira.
        /// </summary>
   public string bolCarteira;

      /// <summary>
        /// Defines the bolValor.
        /// </summary>
   public string bolValor;

      /// <summary>
        /// Defines the bolSeuNumero.
        /// </summary>
   private string bolSeuNumero;

      /// <summary>
        /// Defines the bolNossoNumero.
        /// </summary>
   private string bolNossoNumero;

      /// <summary>
        /// Defines the bolNossoNumeroDV.
        /// </summary>
   private string bolNossoNumeroDV;

      /// <summary>
        /// Defines the bolLinhaDigitavel.
        /// </summary>
   private string bolLinhaDigitavel;

      /// <summary>
        /// Defines the bolLinhaDigitavelDV.
        /// </summary>
   private string bolLinhaDigitavelDV;

      /// <summary>
        /// Defines the bolCodigoDeBarras.
        /// </summary>
   private string bolCodigoDeBarras;

      /// <summary>
        /// Defines the bolCodigoDeBarrasDV.
        /// </summary>
   private string bolCodigoDeBarrasDV;

      /// <summary>
        /// Defines the bolSequencia.
        /// </summary>
   public string bolSequencia;

      /// <summary>
        /// Defines the codCedente.
        /// </summary>
   public string codCedente;

      /// <summary>
        /// Defines the bolCampoLivre.
        /// </summary>
   private string bolCampoLivre;

      /// <summary>
        /// Defines the bolFatorDeVencimento.
        /// </summary>
   private string bolFatorDeVencimento;

      /// <summary>
        /// Defines the bolUnidadeAtendimento.
        /// </summary>
   public string bolUnidadeAtendimento;
    #endregion

   /// <summary>
        /// The GerarBoletoSicredi.
        /// </summary>
        /// <param name="boleto">The boleto<see cref="Boleto"/>.</param>
        /// <returns>The <see cref="Boleto"/>.</returns>
public static Boleto GerarBoletoSicredi(Boleto boleto)
{
    boleto.bolMoeda = "9";
    var carteira = boleto.cedCobradora;
    // The input needs at least 9 characters: "AA/BBBBBB-rest", for example "241234567" →
    // "24/123456-7".
    boleto.bolNossoNumero = boleto.bolNossoNumero.Substring(0, 2) + "/" + boleto.bolNossoNumero.Substring(2, 6) + "-" + boleto.bolNossoNumero.Substring(8);
    boleto.cedDigitoBanco = "X";
    boleto.bolNumeroDocumento = boleto.bolNumeroDocumento.PadLeft(10, '0');

    // A null portfolio becomes "C", and then falls to "SR" below, since only "A" maps to "CR".
    if(boleto.cedCarteira == null)
    {
        boleto.cedCarteira = "C";
    }

    if (boleto.cedCarteira == "A")
    {
        boleto.cedCarteira = "CR";
    }
            
    else
    {
        boleto.cedCarteira = "SR";
    }
            
    // The field is read from cedCobradora and not from cedCarteira, and it is read before
    // cedCarteira is reassigned. A null value makes PadLeft throw.
    boleto.bolAgenciaCodigoCedente = boleto.cedAgencia.PadLeft(4, '0') + "." + carteira.PadLeft(2, '0') + "." + boleto.cedConta;
    return boleto;
}

       /// <summary>
        /// The formatarNossoNumero.
        /// </summary>
        /// <param name="nossoNumero">The nossoNumero<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
public static string formatarNossoNumero(string nossoNumero)
{
    // The second insert index counts the "/" already added, so "241234567" becomes "24/123456-7".
    return nossoNumero.Insert(2, "/").Insert(9, "-");
}

       /// <summary>
        /// The gerarNossoNumero.
        /// </summary>
        /// <param name="agencia">The agencia<see cref="string"/>.</param>
        /// <param name="posto">The posto<see cref="string"/>.</param>
        /// <param name="cedente">The cedente<see cref="string"/>.</param>
        /// <param name="ano">The ano<see cref="string"/>.</param>
        /// <param name="sequencial">The sequencial<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
public string gerarNossoNumero(string agencia, string posto, string cedente, string ano, string sequencial)
{
    // The literal "2" sits between year and sequence in both the number and the digit input;
    // default digit "0".
    return ano + "2" + sequencial + digitoVerificador11(agencia + posto + cedente + ano + "2" + sequencial, false, "0", 9, true);
}

       /// <summary>
        /// The fatorVencimento.
        /// </summary>
        /// <param name="dataVencimento">The dataVencimento<see cref="DateTime"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
protected static string fatorVencimento(DateTime dataVencimento)
{
    try
    {
        TimeSpan tsFator = Convert.ToDateTime(dataVencimento) - Convert.ToDateTime("07/10/1997");
        return (Convert.ToString(tsFator.TotalDays));
    }
    catch (Exception ex)
    {
        throw new Exception(ex.Source + ex.Message);
    }
}

       /// <summary>
        /// The digitoVerificador11.
        /// </summary>
        /// <param name="codigo">The codigo<see cref="string"/>.</param>
        /// <param name="aproveitamentoTotal">The aproveitamentoTotal<see cref="bool"/>.</param>
        /// <param name="valorPadrao">The valorPadrao<see cref="string"/>.</param>
        /// <param name="baseCalculo">The baseCalculo<see cref="int"/>.</param>
        /// <param name="ordemAscendente">The ordemAscendente<see cref="bool"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
protected static string digitoVerificador11(string codigo, bool aproveitamentoTotal, string valorPadrao, int baseCalculo, bool ordemAscendente)
{
    // Ascending runs from 2 on the right up to baseCalculo and then wraps; descending runs the
    // other way.
    int iPesoDir = (ordemAscendente ? 2 : baseCalculo);
    int iPesoEsq = (ordemAscendente ? baseCalculo : 2);
    int iPeso = iPesoDir;
    int iSoma = 0;
    string iDV = "";
    for (int i = codigo.Length - 1; i >= 0; i--)
    {
        iSoma += Convert.ToInt32(codigo[i].ToString()) * iPeso;
        if (iPeso == iPesoEsq)
            iPeso = iPesoDir;
        else if (ordemAscendente)
            iPeso++;
        else
            iPeso--;
    }
    // 11 minus the remainder: a remainder of 0 gives 11 and a remainder of 1 gives 10, both
    // replaced by valorPadrao. "0" cannot occur here.
    iDV = (11 - (iSoma % 11)).ToString();

    if (iDV == "0" || Convert.ToInt32(iDV) > 9)
        iDV = valorPadrao;
    // With aproveitamentoTotal, remainders 0 and 1 force the default, which the check above
    // already does.
    if (aproveitamentoTotal)
    {
        if (((iSoma % 11) == 0) || (((iSoma) % 11) == 1))
            iDV = valorPadrao;

    }
    return iDV;
}

       /// <summary>
        /// The geraCampoLivre.
        /// </summary>
        /// <param name="tipoCobranca">The tipoCobranca<see cref="string"/>.</param>
        /// <param name="carteira">The carteira<see cref="string"/>.</param>
        /// <param name="nossoNumero">The nossoNumero<see cref="string"/>.</param>
        /// <param name="agencia">The agencia<see cref="string"/>.</param>
        /// <param name="undAtendimento">The undAtendimento<see cref="string"/>.</param>
        /// <param name="codCedente">The codCedente<see cref="string"/>.</param>
        /// <param name="valorDocumento">The valorDocumento<see cref="bool"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
protected static string geraCampoLivre(string tipoCobranca, string carteira, string nossoNumero, string agencia, string undAtendimento, string codCedente, bool valorDocumento)
{
    string fixo = (tipoCobranca == "A" ? "1" : "3");
    // The field is assembled in this order: type digit ("1" for A, else "3"), portfolio, number
    // without separators, branch(4), unit(2), assignor(5), value flag, "0".
    string campoLivreSemDV = fixo + carteira + nossoNumero.Replace("/", "").Replace("-", "") + (agencia.PadLeft(4, '0')) + (undAtendimento.PadLeft(2, '0')) + codCedente.PadLeft(5, '0') + (valorDocumento ? "1" : "0") + "0";
    return campoLivreSemDV + digitoVerificador11(campoLivreSemDV, true, "0", 9, true);
}

       /// <summary>
        /// The digitoVerificador10.
        /// </summary>
        /// <param name="codigo">The codigo<see cref="string"/>.</param>
        /// <returns>The <see cref="int"/>.</returns>
protected static int digitoVerificador10(string codigo)
{
    int iPeso = 2;
    int iSoma = 0;
    int iDV = 0;
    for (int i = codigo.Length - 1; i >= 0; i--)
    {
        // iSoma holds only the current product here; the running total is iDV.
        iSoma = Convert.ToInt32(codigo[i].ToString()) * iPeso;
        if (iSoma > 9)
            iSoma = Convert.ToInt32(iSoma.ToString()[0].ToString()) + Convert.ToInt32(iSoma.ToString()[1].ToString());
        iDV += iSoma;
        iPeso = (iPeso == 2 ? 1 : 2);
    }

    // Rounds up to the next multiple of 10, for example 23 → 30-23 = 7; a multiple of 10 gives 0.
    if ((iDV % 10) != 0)
        iSoma = (iDV + 10) - ((iDV + 10) % 10) - iDV;
    else
        iSoma = 0;
    return iSoma;
}
}
}
