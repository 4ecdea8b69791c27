/*
 * Formats the agency, carteira and nosso número fields of a Boleto for this bank, and holds
 * private helpers for the modulo 11 and modulo 10 digits and the due-date factor.
 * GerarBoletoBancoDoBrasil works on the object it is given and returns it. Its nosso número layout
 * depends on the flags bolCrediCacoal and bolCorrespondenteSicoob.
 */
using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de BancoDoBrasil
/// </summary>
public class BancoDoBrasil
    {
        public static Boleto GerarBoletoBancoDoBrasil(Boleto boleto)
        {
            // The agency is padded to four digits before its check digit is appended further down.
            boleto.cedAgencia = boleto.cedAgencia.PadLeft(4, '0');
            string nossoNumero = "";
            if (!boleto.bolCrediCacoal)
            {
                // A 17-character value is kept as it is, since PadLeft changes nothing at that
                // length. Any other length needs at least 11 characters, and a hyphen goes after
                // the eleventh: "123456789012" becomes "12345678901-2".
                if (boleto.bolNossoNumero.Length == 17)
                {
                    nossoNumero = boleto.bolNossoNumero.PadLeft(17, '0');
                }
                else
                {
                    nossoNumero = boleto.bolNossoNumero.Substring(0, 11) + "-" + boleto.bolNossoNumero.Substring(11);
                }
            }
            else
            {
                // If the first seven characters differ from cedConvenio, the result is the
                // convênio followed by characters 1–4 and 5–10 of the input. "01234567890"
                // contributes "1234" and "567890". The input needs at least 11 characters.
                if (boleto.cedConvenio != boleto.bolNossoNumero.Substring(0, 7))
                {
                    nossoNumero = boleto.cedConvenio + boleto.bolNossoNumero.Substring(1, 4) + boleto.bolNossoNumero.Substring(5, 6);
                }
                else
                {
                    nossoNumero = boleto.bolNossoNumero.PadLeft(17, '0');
                }
            }

            boleto.bolNossoNumero = nossoNumero;
            boleto.cedDigitoBanco = "9";
            boleto.cedAgencia = boleto.cedAgencia + "-" + boleto.cedAgenciaDigito;
            // Without the Sicoob flag, the carteira is joined to the cobradora code: "17" and "19"
            // give "17-019".
            if (!boleto.bolCorrespondenteSicoob)
            {
                boleto.cedCarteira = boleto.cedCarteira.PadLeft(2, '0') + "-" + boleto.cedCobradora.PadLeft(3, '0');
            }
            else
            {
                boleto.cedCarteira = boleto.cedCarteira.PadLeft(2, '0');
            }

            // cedAgencia already holds four digits, a hyphen and a digit by this point, so
            // PadLeft(5) leaves it as it is. Only the account is padded, to eight digits.
            boleto.bolAgenciaCodigoCedente = boleto.cedAgencia.PadLeft(5, '0') + "/" + boleto.cedConta.PadLeft(8, '0') + "-" + boleto.cedContaDigito;
            return boleto;
        }

        /// <summary>
        /// Weights run 9, 8, … 2 from the right and then restart at 9, because the reset happens
        /// before each use. The digit is the plain remainder modulo 11, so 0 through 9, and a
        /// remainder of 10 becomes "X".
        /// </summary>
        private static string geraDVNossoNumero(string campoNossoNumero)
        {
            try
            {
                int peso = 9;
                int soma = 0;
                for (int i = campoNossoNumero.Length - 1; i >= 0; i--)
                {
                    if (peso == 1)
                    {
                        peso = 9;
                    }

                    soma += Convert.ToInt32(campoNossoNumero.Substring(i, 1)) * peso;
                    peso--;
                }

                int resto = soma % 11;
                if (resto == 10)
                {
                    return "X";
                }

                return resto.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Modulo 11 over the first 43 positions with weights 2 to 9 from the right. Results of 0,
        /// 10 or 11 become 1, so the digit always lies in 1..9.
        /// </summary>
        private static string calculaDVCodigoDeBarras(string codigoDeBarras)
        {
            try
            {
                int peso = 2;
                int soma = 0;
                for (int i = 42; i >= 0; i--)
                {
                    if (peso > 9)
                    {
                        peso = 2;
                    }

                    soma += Convert.ToInt32(codigoDeBarras.Substring(i, 1)) * peso;
                    peso++;
                }

                int digito = 11 - soma % 11;
                switch (digito)
                {
                    case 0:
                    case 10:
                    case 11:
                        digito = 1;
                        break;
                }

                return digito.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Formatting with 00:00:00 drops the time of day, so TotalDays is a whole number. The base
        /// date's format pattern contains only literal digits and separators, so the
        /// default(DateTime) argument adds nothing to it. No wrap is applied above 9999.
        /// </summary>
        private static string geraFatorVencimento(DateTime dataVencimento)
        {
            try
            {
                TimeSpan timeSpan = Convert.ToDateTime(string.Format("{0:yyyy/MM/dd 00:00:00}", dataVencimento)) - Convert.ToDateTime(string.Format("{0:1997/10/07 00:00:00}", default(DateTime)));
                return Convert.ToString(timeSpan.TotalDays);
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Modulo 10 with weights 2, 1, … from the right, adding the digits of two-digit products.
        /// </summary>
        private static int geraDVLinhaDigitavel(string campo)
        {
            try
            {
                int peso = 2;
                int soma = 0;
                for (int i = campo.Length - 1; i >= 0; i--)
                {
                    int produto = Convert.ToInt32(campo.Substring(i, 1)) * peso;
                    peso = (peso != 2) ? 2 : 1;
                    if (produto > 9)
                    {
                        int dezena = Convert.ToInt32(produto.ToString().Substring(0, 1));
                        int unidade = Convert.ToInt32(produto.ToString().Substring(1, 1));
                        soma += dezena + unidade;
                    }
                    else
                    {
                        soma += produto;
                    }
                }

                // For sums below 100 this is the gap up to the next ten. A sum of 27 gives (2 + 1)
                // × 10 − 27 = 3, and a sum of 30 gives 10, which the next line turns into 0.
                int digito = (Convert.ToInt32(Convert.ToString(soma).Substring(0, 1)) + 1) * 10 - soma;
                digito = (digito != 10) ? digito : 0;
                return digito;
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }
    }
