/*
 * Formats a Boleto for this bank and carries the private digit routines behind its nosso número.
 * geraNossoNumeroCampoBoleto chains modulo10Banrisul and modulo11Banrisul. When the modulo 11 step
 * yields 1, it bumps the first digit and recomputes the second. GeraBoletoBanrisul rewrites the
 * nosso número, the agency/account field and the carteira on the object it is given.
 */
using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de Banrisul
/// </summary>
public class Banrisul
    {
        public Banrisul()
        {
        }

        /// <summary>
        /// The nosso número is padded to ten digits, with a dot before its last two: "1234" becomes
        /// "00000012.34".
        /// </summary>
        public static Boleto GeraBoletoBanrisul(Boleto dadosBoleto)
        {
            try
            {
                string nossoNumero = dadosBoleto.bolNossoNumero;
                nossoNumero = dadosBoleto.bolNossoNumero.PadLeft(10, '0');
                nossoNumero = nossoNumero.Substring(0, 8) + "." + nossoNumero.Substring(8);
                dadosBoleto.bolNossoNumero = nossoNumero;
                dadosBoleto.cedDigitoBanco = "8";
                string conta = dadosBoleto.cedConta.PadLeft(9, '0');
                // The account is padded to nine digits and split 6.1.2. With agency "12",
                // "123456789" gives "0012.123456.7.89".
                dadosBoleto.bolAgenciaCodigoCedente = dadosBoleto.cedAgencia.PadLeft(4, '0') + "." + conta.Substring(0, 6) + "." + conta.Substring(6, 1) + "." + conta.Substring(7);
                string valor = string.Format("{0:N2}", Convert.ToDecimal(dadosBoleto.bolValor)).Replace(",", "").Replace(".", "").Trim();
                if (valor.Length <= 10)
                {
                    valor = valor.PadLeft(10, '0');
                }

                // A null carteira becomes "C", which then falls into the else branch and becomes
                // "SR". Only "A" gives "CR".
                if (dadosBoleto.cedCarteira == null)
                {
                    dadosBoleto.cedCarteira = "C";
                }
                if (dadosBoleto.cedCarteira == "A")
                {
                    dadosBoleto.cedCarteira = "CR";
                }
                else
                {
                    dadosBoleto.cedCarteira = "SR";
                }

                return dadosBoleto;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }

        /// <summary>
        /// The factor is the day count between the date and a fixed base date, returned as the text
        /// of TotalDays.
        /// </summary>
        private static string geraFatorVencimento(DateTime data)
        {
            try
            {
                TimeSpan timeSpan = data - Convert.ToDateTime("07/10/1997");
                return Convert.ToString(timeSpan.TotalDays);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        /// <summary>
        /// The result is the sequence, a dot, and two check digits. If the modulo 11 digit is 1,
        /// the modulo 10 digit goes up by one, wrapping 9 to 0, and the modulo 11 digit is computed
        /// again over the new pair.
        /// </summary>
        private string geraNossoNumeroCampoBoleto(string sequencial)
        {
            try
            {
                int dvModulo10 = modulo10Banrisul(sequencial);
                int dvModulo11 = modulo11Banrisul(sequencial + dvModulo10);
                if (dvModulo11 == 1)
                {
                    dvModulo10++;
                    if (dvModulo10 == 10)
                    {
                        dvModulo10 = 0;
                    }

                    dvModulo11 = modulo11Banrisul(sequencial + dvModulo10);
                }

                return sequencial + "." + dvModulo10 + dvModulo11;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        /// <summary>
        /// Weights 2, 1 alternate from the right, and 9 is subtracted from two-digit products. A
        /// sum of 10 or less is used whole, so 10 gives digit 0 and 7 gives 3. Larger sums use
        /// their remainder modulo 10.
        /// </summary>
        private static int modulo10Banrisul(string sequencial)
        {
            try
            {
                int produto = 0;
                int peso = 2;
                int soma = 0;
                int resto = 0;
                int digito = 0;
                for (int i = sequencial.Length - 1; i >= 0; i--)
                {
                    produto = Convert.ToInt32(sequencial.Substring(i, 1)) * peso;
                    if (produto > 9)
                    {
                        produto -= 9;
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

                if (soma > 10)
                {
                    resto = soma % 10;
                }
                else
                {
                    resto = soma;
                }

                if (resto > 0)
                {
                    digito = 10 - resto;
                }
                else
                {
                    digito = 0;
                }

                return digito;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        /// <summary>
        /// Weights 2 to 7 cycle from the right. Remainders 0 and 1 are returned unchanged, and
        /// others become 11 − r. For example, 24 gives remainder 2 and digit 9, while 12 gives 1,
        /// which sets off the retry in geraNossoNumeroCampoBoleto.
        /// </summary>
        private static int modulo11Banrisul(string sequencia)
        {
            try
            {
                int soma = 0;
                int peso = 2;
                int result = 0;
                for (int i = sequencia.Length - 1; i >= 0; i--)
                {
                    soma += Convert.ToInt32(sequencia.Substring(i, 1)) * peso;
                    peso++;
                    if (peso > 7)
                    {
                        peso = 2;
                    }
                }

                if (soma < 11)
                {
                    result = soma;
                }
                else
                {
                    result = soma % 11;
                }

                if (result != 0 && result != 1)
                {
                    result = 11 - result;
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }
    }
