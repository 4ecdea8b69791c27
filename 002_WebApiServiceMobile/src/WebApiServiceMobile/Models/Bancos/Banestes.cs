/*
 * Holds Banestes boleto helpers. GerarBoletoBanestes formats Boleto fields in place,
 * fatorarVencimento turns a due date into a day-count factor, and two routines compute modulo 10
 * and modulo 11 check digits. The instance fields are plain string holders with defaults.
 * nossoNumeroComeco is filled from the clock when an instance is created.
 */
using System;

namespace WebApiServiceMobile.Models.Bancos
{
    public class Banestes
    {
        public string numeroBanco = "756";
        public string dvBarCode = "";

        public string fatorVencimento = "";
        public string valorNominal = "";
        public string codCarteira = "";
        public string codAgencia = "";
        public string campoLivre = "";
        /// <summary>
        /// The last two digits of the four-digit year, taken when the instance is constructed.
        /// </summary>
        public string nossoNumeroComeco = DateTime.Now.Year.ToString().Substring(2, 2);
        public string linhaDigitavel = "";
        public string dvG1 = "";
        public string dvG2 = "";
        public string dvG3 = "";
        public string codModalidade = "";
        public string codCedente = "";
        public string parcelas = "";
        public string nossoNumero = "";

        /// <summary>
        /// Obtém um valor que representa o fator para o calculo do código de barras a partir de uma data
        /// </summary>
        /// <param name="dataVencimento">A data do vencimento do título</param>
        /// <returns></returns>
        public static string fatorarVencimento(string dataVencimento)
        {
            string fator;
            try
            {
                // Both strings are parsed with the server's current culture, so the day/month
                // order of the base date depends on it. The factor is the day difference plus
                // 1000: a due date 10 days after the base gives "1010". A time part on the due
                // date would add a fraction.
                TimeSpan ts = Convert.ToDateTime(dataVencimento) - Convert.ToDateTime("03/07/2000");
                fator = Convert.ToString(ts.TotalDays + 1000);
            }
            catch (Exception e)
            {
                // Any parse failure is rewrapped as a plain Exception whose message is the source
                // followed by the original message.
                throw new Exception(e.Source + e.Message);
            }
            return fator;
        }

        public static Boleto GerarBoletoBanestes(Boleto dadosBoleto)
        {
            // The bank digit is always overwritten with "3", whatever the caller supplied.
            dadosBoleto.cedDigitoBanco = "3";
            //DAC 10
            dadosBoleto.bolNossoNumero = Boleto.AcertoDG(dadosBoleto.bolNossoNumero.PadLeft(10, '0'), "0", 0, 10, false);
            //DAC 11
            dadosBoleto.bolNossoNumero = dadosBoleto.bolNossoNumero.Substring(0, 8) + "-" + dadosBoleto.bolNossoNumero.Substring((dadosBoleto.bolNossoNumero.Length - 2));
            dadosBoleto.bolAgenciaCodigoCedente = dadosBoleto.cedAgencia.PadLeft(4, '0') + "/" + dadosBoleto.cedConta.PadLeft(11, '0').Insert(2, ".").Insert(6, ".").Insert(10, ".");
            dadosBoleto.cedCarteira = dadosBoleto.cedCarteira.PadLeft(2, '0');
            // A wallet of "1" or "01" is reported as "11"; any other wallet is only zero-padded.
            if (dadosBoleto.cedCarteira == "01") dadosBoleto.cedCarteira = "11";
            return dadosBoleto;
        }

        private static string geraCampoLivre(string modCobranca, string codCedente, string nossoNumero, string numParcela)
        {
            string campoLivre;
            // Only the modality and the cedente code are padded (to 2 and 7 digits); nossoNumero
            // and the installment are appended exactly as given.
            campoLivre = modCobranca.PadLeft(2, '0') + codCedente.PadLeft(7, '0') + nossoNumero + numParcela;
            return campoLivre;
        }

        /// <summary>
        /// Weights alternate 2,1,2,… from the rightmost digit, and products above 9 have 9
        /// subtracted. The digit is 10 minus the sum mod 10, or 0 when the sum is a multiple of 10.
        /// For "124": 8+2+2=12, which gives 8. An empty string gives 0, and a non-digit character
        /// makes Convert.ToInt32 throw.
        /// </summary>
        public static int digitoVerificador10Banestes(string codigo)
        {
            int f1 = 2, f2, soma = 0;
            f2 = 0;
            for (int i = codigo.Length - 1; i >= 0; i--)
            {
                f2 = Convert.ToInt32(codigo[i].ToString()) * f1;
                if (f2 > 9)
                    f2 = Convert.ToInt32(f2) - 9;
                soma += f2;
                if (f1 == 2)
                    f1 = 1;
                else
                    f1 = 2;
            }
            if (soma % 10 != 0)
                f2 = 10 - (soma % 10);
            else
                f2 = 0;
            return f2;
        }

        /// <summary>
        /// Calcula o dígito verificador modulo 11
        /// </summary>
        /// <param name="codigo">A base para o calculo</param>
        /// <param name="baseDv">O indicador onde o fator de multiplicação deve ser reiniciado</param>
        /// <returns></returns>
        public static string digitoVerificador11Banestes(string codigo, int baseDv)
        {
            // Weights run 2,3,… from the rightmost digit and go back to 2 after reaching baseDv.
            // For "123" with baseDv 9: 3×2+2×3+1×4=16, and 16 mod 11 = 5, which gives "6".
            // Remainders 0, 1 and 10 all give "1". A baseDv below 2 is never reached, so the
            // weights keep growing.
            int f1 = 2, soma = 0, resto;
            for (int i = codigo.Length - 1; i >= 0; i--)
            {
                soma += Convert.ToInt32(codigo[i].ToString()) * f1;
                if (f1 == baseDv)
                    f1 = 2;
                else
                    f1++;
            }
            resto = soma % 11;
            if (resto == 0 || resto == 1 || resto == 10)
                return "1";
            else
                return (11 - resto).ToString();
        }
    }
}
