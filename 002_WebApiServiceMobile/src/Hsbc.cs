/*
 * Prepares a Boleto for this bank's two carteira layouts, CNR and CSB. It also provides nosso
 * número generators, a day-count factor, a Julian-style due date and a modulo 10 digit.
 * GerarBoletoHsbc changes the object it is given. The two calculaNossoNumero overloads are
 * instance methods that share one weighting scheme but differ in their type digit and in whether
 * the due date is added in. The other helpers are private statics.
 */
using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de Hsbc
/// </summary>
public class Hsbc
    {
        public static Boleto GerarBoletoHsbc(Boleto boleto)
        {
            // A null carteira means CNR. Any other value that is not exactly "CNR" is replaced by
            // "CSB".
            if (boleto.cedCarteira == null)
            {
                boleto.cedCarteira = "CNR";
            }

            if (boleto.cedCarteira != "CNR")
            {
                boleto.cedCarteira = "CSB";
                // CSB shows the padded agency and account. CNR shows only the account, padded to
                // seven digits.
                boleto.bolAgenciaCodigoCedente = boleto.cedAgencia.PadLeft(4, '0') + "-" + boleto.cedConta.PadLeft(7, '0');
            }
            else
            {
                boleto.bolAgenciaCodigoCedente = boleto.cedConta.PadLeft(7, '0');
            }

            if (boleto.cedCarteira == "CNR")
            {
                boleto.bolNossoNumero = Boleto.AcertoDG(boleto.bolNossoNumero, "0", 1, 16, false);
            }
            else
            {
                boleto.bolNossoNumero = boleto.bolNossoNumero.PadLeft(11, '0');
            }

            boleto.cedDigitoBanco = "9";
            return boleto;
        }

        /// <summary>
        /// Builds the nosso número as the payer code, its check digit and the type digit "4",
        /// followed by a second check digit. That second digit is taken over the numeric sum of
        /// that value, the cedente code and the due date.
        /// </summary>
        public string calculaNossoNumero(string codigoSacado, string codigoCedente, DateTime dataVencimento)
        {
            try
            {
                string nossoNumero;
                int digitoSacado = 0;
                int digitoComposto = 0;
                int peso = 9;
                // Weights run 9 down to 2 from the right and then restart. The running sum is
                // reset to 0 whenever it equals exactly 10 during the loop, before the final
                // reduction modulo 11.
                for (int i = codigoSacado.Length - 1; i >= 0; i--)
                {
                    digitoSacado += Convert.ToInt32(codigoSacado.Substring(i, 1)) * peso;
                    if (digitoSacado == 10)
                    {
                        digitoSacado = 0;
                    }

                    peso--;
                    if (peso == 1)
                    {
                        peso = 9;
                    }
                }

                digitoSacado %= 11;
                if (digitoSacado == 10)
                {
                    digitoSacado = 0;
                }

                nossoNumero = codigoSacado + Convert.ToString(digitoSacado) + "4";
                string vencimento = Convert.ToString(dataVencimento.Day).PadLeft(2, '0');
                vencimento += Convert.ToString(dataVencimento.Month).PadLeft(2, '0');
                // The date becomes DDMMYY: two-digit day, two-digit month and the last two digits
                // of the year. As an integer, any leading zero in the day is lost.
                vencimento += Convert.ToString(dataVencimento.Year).Substring(2, 2);
                // The nosso número must fit in Int64, and the cedente code and the date must fit
                // in Int32. Otherwise Convert throws and the catch rethrows.
                string composto = Convert.ToString(Convert.ToInt64(nossoNumero) + Convert.ToInt32(codigoCedente) + Convert.ToInt32(vencimento));
                peso = 9;
                for (int i = composto.Length - 1; i >= 0; i--)
                {
                    digitoComposto += Convert.ToInt32(composto.Substring(i, 1)) * peso;
                    if (digitoComposto == 10)
                    {
                        digitoComposto = 0;
                    }

                    peso--;
                    if (peso == 1)
                    {
                        peso = 9;
                    }
                }

                digitoComposto %= 11;
                nossoNumero += digitoComposto;
                return nossoNumero;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        /// <summary>
        /// Same scheme as the dated overload, but with type digit "5". Only the cedente code is
        /// added before the second digit is computed.
        /// </summary>
        public string calculaNossoNumero(string codigoSacado, string codigoCedente)
        {
            try
            {
                string nossoNumero;
                int digitoSacado = 0;
                int digitoComposto = 0;
                int peso = 9;
                for (int i = codigoSacado.Length - 1; i >= 0; i--)
                {
                    digitoSacado += Convert.ToInt32(codigoSacado.Substring(i, 1)) * peso;
                    if (digitoSacado == 10)
                    {
                        digitoSacado = 0;
                    }

                    peso--;
                    if (peso == 1)
                    {
                        peso = 9;
                    }
                }

                digitoSacado %= 11;
                if (digitoSacado == 10)
                {
                    digitoSacado = 0;
                }

                nossoNumero = codigoSacado + Convert.ToString(digitoSacado) + "5";
                string composto = Convert.ToString(Convert.ToInt64(nossoNumero) + Convert.ToInt32(codigoCedente));
                peso = 9;
                for (int i = composto.Length - 1; i >= 0; i--)
                {
                    digitoComposto += Convert.ToInt32(composto.Substring(i, 1)) * peso;
                    if (digitoComposto == 10)
                    {
                        digitoComposto = 0;
                    }

                    peso--;
                    if (peso == 1)
                    {
                        peso = 9;
                    }
                }

                digitoComposto %= 11;
                nossoNumero += digitoComposto;
                return nossoNumero;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        private static string fatorVencimento(DateTime dataVencimento)
        {
            try
            {
                // The factor is the day count since a fixed base date, with no wrap above 9999.
                TimeSpan timeSpan = dataVencimento - Convert.ToDateTime("07/10/1997");
                return Convert.ToString(timeSpan.TotalDays);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        /// <summary>
        /// Returns the day of the year, padded to three digits, followed by the last digit of a
        /// four-digit year. For example, the 32nd day of a year ending in 5 gives "0325".
        /// </summary>
        private static string vencimentoFormatoJuliano(DateTime dataVencimento)
        {
            try
            {
                TimeSpan timeSpan = dataVencimento - Convert.ToDateTime("01/01/" + Convert.ToDateTime(dataVencimento).Year);
                return Convert.ToString(Convert.ToInt32(timeSpan.TotalDays) + 1).PadLeft(3, '0') + Convert.ToString(Convert.ToDateTime(dataVencimento).Year).Substring(3, 1);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Modulo 10 with weights 2, 1 from the right, adding the digits of two-digit products.
        /// </summary>
        private static int calculaDv(string campo)
        {
            try
            {
                int peso = 2;
                int soma = 0;
                for (int i = campo.Length - 1; i >= 0; i--)
                {
                    int produto = Convert.ToInt32(campo.Substring(i, 1)) * peso;
                    if (produto > 9)
                    {
                        produto = Convert.ToInt32(Convert.ToString(produto).Substring(0, 1)) + Convert.ToInt32(Convert.ToString(produto).Substring(1, 1));
                    }

                    soma += produto;
                    if (peso == 2)
                    {
                        peso = 1;
                    }
                    else
                    {
                        peso = 2;
                    }
                }

                // Sums below ten give 10 − soma, so 7 gives 3. Larger sums give 0 for a multiple
                // of ten, so 20 gives 0, and otherwise the gap to the next ten, so 23 gives 7.
                if (soma < 10)
                {
                    soma = 10 - soma;
                }
                else
                {
                    soma %= 10;
                    if (soma > 0)
                    {
                        soma = 10 - soma;
                    }
                }

                return soma;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }
    }
