/*
 * Adapts a Boleto's carteira, nosso número and document number for this bank. It also provides
 * protected helpers for modulo 11 and modulo 10 digits, a due-date factor that wraps past 9999,
 * and a table of carteira codes. GerarBoletoBancoDoNordeste changes the object it is given and
 * returns that object. Derived classes can reach the helpers because they are protected.
 */
using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de BancoDoNordeste
/// </summary>
public class BancoDoNordeste
    {
        public static Boleto GerarBoletoBancoDoNordeste(Boleto boleto)
        {
            // Single-character carteira codes are renamed. Any value not listed, including one
            // that is already two digits, passes through unchanged.
            switch (boleto.cedCarteira)
            {
                case "1":
                case "4":
                    boleto.cedCarteira = "21";
                    break;
                case "2":
                case "5":
                    boleto.cedCarteira = "41";
                    break;
                case "I":
                    boleto.cedCarteira = "51";
                    break;
            }

            boleto.cedDigitoBanco = "3";
            boleto.bolAgenciaCodigoCedente = boleto.cedAgencia + "/" + boleto.cedConta + "-" + boleto.cedContaDigito;
            // A hyphen goes before the last character, so "12345678" becomes "1234567-8". An empty
            // value would make the Insert index −1 and throw.
            boleto.bolNossoNumero = boleto.bolNossoNumero.Insert(boleto.bolNossoNumero.Length - 1, "-");
            boleto.bolNumeroDocumento = boleto.bolNumeroDocumento.PadLeft(10, '0');
            return boleto;
        }

        /// <summary>
        /// Weights 2 to 9 cycle from the rightmost digit. A result of 0 or above 9 becomes 1. For
        /// example, a sum of 22 gives remainder 0, then 11, then 1.
        /// </summary>
        protected static string calculoMod11(string campo)
        {
            try
            {
                int peso = 2;
                int soma = 0;
                for (int i = campo.Length - 1; i > -1; i--)
                {
                    if (peso > 9)
                    {
                        peso = 2;
                    }

                    soma += Convert.ToInt32(campo.Substring(i, 1)) * peso;
                    peso++;
                }

                int digito = 11 - soma % 11;
                if (digito == 0 || digito > 9)
                {
                    digito = 1;
                }

                return digito.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        /// <summary>
        /// Subtracting 9 from a product between 10 and 18 gives the same result as adding its two
        /// digits, so 8 × 2 = 16 counts as 7.
        /// </summary>
        protected static string geraDVLinhaDigitavel(string campo)
        {
            try
            {
                int peso = 2;
                int soma = 0;
                for (int i = campo.Length - 1; i >= 0; i--)
                {
                    int produto = Convert.ToInt32(campo.Substring(i, 1)) * peso;
                    peso = (peso != 2) ? 2 : 1;
                    soma += (produto <= 9) ? produto : (produto - 9);
                }

                // A sum that is a multiple of ten gives 0. Otherwise the result is the gap to the
                // next ten: a sum of 34 gives 6.
                int digito = soma % 10;
                if (digito > 0)
                {
                    digito = 10 - digito;
                }

                return digito.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }

        protected static string geraFatorVencimento(DateTime dataVencimento)
        {
            try
            {
                TimeSpan timeSpan = Convert.ToDateTime(string.Format("{0:yyyy/MM/dd 00:00:00}", dataVencimento)) - Convert.ToDateTime(string.Format("{0:1997/10/07 00:00:00}", default(DateTime)));
                int dias = (int)timeSpan.TotalDays;
                // Counts above 9999 are folded back into 1000..9999. So 10000 becomes (9000 %
                // 9000) + 1000 = 1000, and 10001 becomes 1001.
                if (dias > 9999)
                {
                    dias = (dias - 1000) % 9000 + 1000;
                }

                return Convert.ToString(dias);
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps a one-character carteira code to two digits. Any code not listed falls back to
        /// "47", the same value as "1". This table is separate from the renaming in
        /// GerarBoletoBancoDoNordeste.
        /// </summary>
        protected static string geraCarteiraCampoLivre(string carteira)
        {
            string result = "47";
            switch (carteira)
            {
                case "1":
                    result = "47";
                    break;
                case "2":
                    result = "45";
                    break;
                case "3":
                    result = "46";
                    break;
                case "4":
                    result = "21";
                    break;
                case "5":
                    result = "45";
                    break;
                case "6":
                    result = "46";
                    break;
                case "7":
                    result = "04";
                    break;
                case "8":
                    result = "48";
                    break;
                case "9":
                    result = "97";
                    break;
                case "0":
                    result = "51";
                    break;
                case "A":
                    result = "49";
                    break;
                case "B":
                    result = "52";
                    break;
                case "C":
                    result = "58";
                    break;
                case "D":
                    result = "95";
                    break;
                case "E":
                    result = "63";
                    break;
                case "F":
                    result = "53";
                    break;
                case "G":
                    result = "54";
                    break;
                case "H":
                    result = "55";
                    break;
                case "I":
                    result = "57";
                    break;
                case "J":
                    result = "59";
                    break;
                case "K":
                    result = "61";
                    break;
            }

            return result;
        }
    }
