namespace Inside.Service.ExternalServices.Services.Itau
{
   using System;
   using WebApiServiceMobile.Models;
   using FluorineFx;

   /// <summary>
    /// Defines the <see cref="Itau" />.
    /// </summary>
   [RemotingService]
public class Itau
{
    #region Variáveis do Boleto
   /// <summary>
        /// Defines the bolLayout.
        /// </summary>
   private string bolLayout;

   /// <summary>
        /// Defines the bolLogo.
        /// </summary>
   private string bolLogo;

   /// <summary>
        /// Defines the bolBanco.
        /// </summary>
   private string bolBanco;

   /// <summary>
        /// Defines the bolBancoDigito.
        /// </summary>
   private string bolBancoDigito;

   /// <summary>
        /// Defines the bolLocalPagamento.
        /// </summary>
   private string bolLocalPagamento;

   /// <summary>
        /// Defines the bolDataVencimento.
        /// </summary>
   private System.DateTime bolDataVencimento;

   /// <summary>
        /// Defines the bolAgencia.
        /// </summary>
   private string bolAgencia;

   /// <summary>
        /// Defines the bolAgenciaDigito.
        /// </summary>
   private string bolAgenciaDigito;

   /// <summary>
        /// Defines the bolConta.
        /// </summary>
   private string bolConta;

   /// <summary>
        /// Defines the bolContaDigito.
        /// </summary>
   private string bolContaDigito;

   /// <summary>
        /// Defines the bolDataEmissao.
        /// </summary>
   private System.DateTime bolDataEmissao;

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
        /// Defines the bolDataProcessamento.
        /// </summary>
   private System.DateTime bolDataProcessamento;

   /// <summary>
        /// Defines the bolUsoBanco.
        /// </summary>
   private string bolUsoBanco;

   /// <summary>
        /// Defines the bolCarteira.
        /// </summary>
   private string bolCarteira;

   /// <summary>
        /// Defines the bolMoeda.
        /// </summary>
   private string bolMoeda;

   /// <summary>
        /// Defines the bolMoedaEspecie.
        /// </summary>
   private string bolMoedaEspecie;

   /// <summary>
        /// Defines the bolMoedaQuantidade.
        /// </summary>
   private string bolMoedaQuantidade;

   /// <summary>
        /// Defines the bolxValor.
        /// </summary>
   private string bolxValor;

   /// <summary>
        /// Defines the bolValorDocumento.
        /// </summary>
   private string bolValorDocumento;

   /// <summary>
        /// Defines the bolInstrucoes.
        /// </summary>
   private string bolInstrucoes;

   /// <summary>
        /// Defines the bolDescontoAbatimento.
        /// </summary>
   private string bolDescontoAbatimento;

   /// <summary>
        /// Defines the bolMoraMulta.
        /// </summary>
   private string bolMoraMulta;

   /// <summary>
        /// Defines the bolValorCobrado.
        /// </summary>
   private string bolValorCobrado;

   /// <summary>
        /// Defines the bolCodigoDeBarrasNumerico.
        /// </summary>
   private string bolCodigoDeBarrasNumerico;

   /// <summary>
        /// Defines the bolCodigoDeBarrasDigito.
        /// </summary>
   private string bolCodigoDeBarrasDigito;

   /// <summary>
        /// Defines the bolNossoNumeroCampo.
        /// </summary>
   private string bolNossoNumeroCampo;

   /// <summary>
        /// Defines the bolNossoNumeroDigito.
        /// </summary>
   private string bolNossoNumeroDigito;

   /// <summary>
        /// Defines the bolLinhaDigitavel.
        /// </summary>
   private string bolLinhaDigitavel;

   /// <summary>
        /// Defines the bolNossoNumero.
        /// </summary>
   private string bolNossoNumero;

   /// <summary>
        /// Defines the bolCodigoCliente.
        /// </summary>
   private string bolCodigoCliente;

   /// <summary>
        /// Defines the bolSeuNumero.
        /// </summary>
   private string bolSeuNumero;

   /// <summary>
        /// Defines the bolAgenciaContaCarteiraNossoNumeroDigito.
        /// </summary>
   private string bolAgenciaContaCarteiraNossoNumeroDigito;

   /// <summary>
        /// Defines the bolAgenciaContaDigito.
        /// </summary>
   private string bolAgenciaContaDigito;

   /// <summary>
        /// Defines the bolCarteiraNossoNumeroSeuNumeroCodigoClienteDigito.
        /// </summary>
   private string bolCarteiraNossoNumeroSeuNumeroCodigoClienteDigito;
    #endregion

   /// <summary>
        /// Initializes a new instance of the <see cref="Itau"/> class.
        /// </summary>
   public Itau()
   {
        }

   /// <summary>
        /// The GerarBoletoItau.
        /// </summary>
        /// <param name="objBoleto">The objBoleto<see cref="Boleto"/>.</param>
        /// <returns>The <see cref="Boleto"/>.</returns>
   public static Boleto GerarBoletoItau(Boleto objBoleto)
   {
       // The branch is cut to its last 4 digits after padding, so "123" becomes "0123" and
       // "123456" becomes "3456".
       string agencia = objBoleto.cedAgencia.PadLeft(4, '0');
       agencia = agencia.Substring(agencia.Length - 4);
       // The account is likewise forced to exactly 5 digits, keeping the rightmost ones when
       // longer.
       string conta = objBoleto.cedConta.PadLeft(5, '0');
       conta = conta.Substring(conta.Length - 5);
       // The padded portfolio is written back to the slip, so callers see "12" as "012"
       // afterwards.
       string carteira = objBoleto.cedCarteira.PadLeft(3, '0');
       objBoleto.cedCarteira = carteira;
       string numeroDocumento = objBoleto.bolNumeroDocumento;
       // The branch/account check digit is taken from the 4-digit and 5-digit forms, so trimming
       // must happen first.
       string agenciaContaDigito = geraAgenciaContaDV(agencia, conta);
       // PadLeft never shortens, so a number longer than 8 digits stays long and takes the else
       // branch below.
       string nossoNumero = objBoleto.bolNossoNumero.PadLeft(8, '0');
       DateTime bolDataVencimento = objBoleto.bolDataVencimento;
       string value = nossoNumero.Trim();
       // Exactly 8 digits means no check digit was supplied and one is computed here; anything
       // longer is treated as digits plus check digit.
       if (value.Length == 8)
       {
           // Portfolios 126, 131, 146, 150 and 168 compute the digit over portfolio and number
           // alone; every other portfolio also includes branch and account.
           if (!(carteira == "126" || carteira == "131" || carteira == "146" || carteira == "150" || carteira == "168"))
           {
               objBoleto.bolNossoNumero = string.Format("{0}/{1}-{2}", carteira, value, objBoleto.Modulo10(agencia + conta + carteira + value.PadLeft(8, '0')));
           }
           else
           {
               objBoleto.bolNossoNumero = string.Format("{0}/{1}-{2}", carteira, value, objBoleto.Modulo10(carteira + value.PadLeft(8, '0')));
           }
       }
       else
           objBoleto.bolNossoNumero = string.Format("{0}/{1}-{2}", carteira, value.Substring(0, 8), value.Substring(8));
       // Gives "branch/account-digit", for example "0123/04567-8".
       objBoleto.bolAgenciaCodigoCedente = agencia + "/" + conta + "-" + agenciaContaDigito;
       objBoleto.bolNumeroDocumento = numeroDocumento.PadLeft(10, '0');
       // The bank check digit shown on the slip is fixed here regardless of input.
       objBoleto.cedDigitoBanco = "7";
       return objBoleto;
   }

   /// <summary>
        /// The geraAgenciaContaCarteiraNossoNumeroDV.
        /// </summary>
        /// <param name="agencia">The agencia<see cref="string"/>.</param>
        /// <param name="conta">The conta<see cref="string"/>.</param>
        /// <param name="carteira">The carteira<see cref="string"/>.</param>
        /// <param name="nossoNumero">The nossoNumero<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
   private string geraAgenciaContaCarteiraNossoNumeroDV(
       string agencia,
       string conta,
       string carteira,
       string nossoNumero)
   {
       try
       {
           string composto = "";
           int soma = 0;
           int peso = 2;
           // For these portfolios only portfolio and number feed the digit; all others also prefix
           // branch and account.
           if (carteira == "126" || carteira == "131" || carteira == "146" || carteira == "150" || carteira == "168")
               composto = carteira + nossoNumero;
           else
               composto = agencia + conta + carteira + nossoNumero;
           // Mod-10 with weights 2,1,2,… from the rightmost digit; two-digit products add their
           // digits, so 7*2=14 counts as 5.
           for (int i = composto.Length - 1; i >= 0; --i)
           {
               int produto = Convert.ToInt32(composto.Substring(i, 1)) * peso;
               peso = peso == 2 ? 1 : 2;
               if (produto.ToString().Length == 2)
               {
                   int dezena = Convert.ToInt32(produto.ToString().Substring(0, 1));
                   int unidade = Convert.ToInt32(produto.ToString().Substring(1, 1));
                   soma += dezena + unidade;
               }
               else
                   soma += produto;
           }
           // A sum divisible by 10 gives "10" here, because no case folds it to 0.
           return (10 - soma % 10).ToString();
       }
       catch (Exception ex)
       {
           // Any non-digit character makes Convert.ToInt32 throw, and that ends up here.
           throw new Exception(ex.Source + ex.Message);
       }
   }

   /// <summary>
        /// The geraAgenciaContaDV.
        /// </summary>
        /// <param name="agencia">The agencia<see cref="string"/>.</param>
        /// <param name="conta">The conta<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
   private static string geraAgenciaContaDV(string agencia, string conta)
   {
       try
       {
           string agenciaConta = agencia + conta;
           int peso = 2;
           int soma = 0;
           // Same mod-10 rule: weights alternate 2,1 from the right, and two-digit products are
           // digit-summed.
           for (int i = agenciaConta.Length - 1; i >= 0; --i)
           {
               int produto = Convert.ToInt32(agenciaConta.Substring(i, 1)) * peso;
               peso = peso == 2 ? 1 : 2;
               if (produto.ToString().Length == 2)
               {
                   int dezena = Convert.ToInt32(produto.ToString().Substring(0, 1));
                   int unidade = Convert.ToInt32(produto.ToString().Substring(1, 1));
                   soma += dezena + unidade;
               }
               else
                   soma += produto;
           }
           // A sum of 23 gives 10-3=7; a multiple of 10 gives 10, which is folded to 0.
           int digito = 10 - soma % 10;
           if (digito == 10)
               digito = 0;
           return digito.ToString();
       }
       catch (Exception ex)
       {
           throw new Exception(ex.Source + " - " + ex.Message);
       }
   }

   /// <summary>
        /// The geraCarteiraNossoNumeroSeuNumeroCodigoClienteDV.
        /// </summary>
        /// <param name="aux">The aux<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
   private static string geraCarteiraNossoNumeroSeuNumeroCodigoClienteDV(string aux)
   {
       try
       {
           int peso = 2;
           int soma = 0;
           // Mod-10 over the whole string, weights 2,1 alternating from the right, products above
           // 9 digit-summed.
           for (int i = aux.Length - 1; i >= 0; --i)
           {
               int produto = Convert.ToInt32(aux.Substring(i, 1)) * peso;
               peso = peso == 2 ? 1 : 2;
               if (produto.ToString().Length == 2)
               {
                   int dezena = Convert.ToInt32(produto.ToString().Substring(0, 1));
                   int unidade = Convert.ToInt32(produto.ToString().Substring(1, 1));
                   soma += dezena + unidade;
               }
               else
                   soma += produto;
           }
           // The result is always a single digit 0–9, since 10 is folded to 0.
           int digito = 10 - soma % 10;
           if (digito == 10)
               digito = 0;
           return digito.ToString();
       }
       catch (Exception ex)
       {
           throw new Exception(ex.Source + " - " + ex.Message);
       }
   }

   /// <summary>
        /// The geraCodigoDeBarrasDV.
        /// </summary>
        /// <param name="codigoDeBarras">The codigoDeBarras<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
   private static string geraCodigoDeBarrasDV(string codigoDeBarras)
   {
       try
       {
           int peso = 2;
           int soma = 0;
           // Only positions 0–42 are read, so the input needs at least 43 digits, or Substring
           // throws.
           for (int i = 42; i >= 0; --i)
           {
               // Weights cycle 2..9 from the right end and restart at 2 after 9.
               soma += Convert.ToInt32(codigoDeBarras.Substring(i, 1)) * peso;
               ++peso;
               if (peso > 9)
                   peso = 2;
           }
           // A remainder of 0 gives 11 and a remainder of 1 gives 10; both, and 0, are mapped to
           // "1".
           int digito = 11 - soma % 11;
           switch (digito)
           {
               case 0:
               case 10:
               case 11:
                   return "1";
               default:
                   return digito.ToString();
           }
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
           // The parse of this fixed date string depends on the current culture's date order.
           TimeSpan timeSpan = dataVencimento - Convert.ToDateTime("07/10/1997");
           // TotalDays is a double, so any time part on the due date gives a fractional result and
           // not a whole-day factor.
           return Convert.ToString(timeSpan.TotalDays);
       }
       catch (Exception ex)
       {
           throw new Exception(ex.Source + ex.Message);
       }
   }
}
}
