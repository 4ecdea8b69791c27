/*
 * Prepares a Boleto for this bank's cooperative layouts. The nosso número and carteira handling
 * depends on the three-digit cedBanco code. It also holds private helpers for the due-date factor,
 * a modulo 10 digit and a modulo 11 barcode digit. GerarBoletoCrediSis changes the object it is
 * given and returns it.
 */
using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de CrediSis
/// </summary>
public class CrediSis
    {
        public static Boleto GerarBoletoCrediSis(Boleto boleto)
        {
            // cedBanco is padded to three digits before matching. Only the two codes listed change
            // the nosso número, each with its own Boleto.AcertoDG arguments, and any other code
            // leaves it as it is.
            switch (boleto.cedBanco.PadLeft(3, '0'))
            {
                case "098":
                    boleto.bolNossoNumero = Boleto.AcertoDG(boleto.bolNossoNumero, "0", 1, 20, false);
                    break;
                case "097":
                    boleto.bolNossoNumero = Boleto.AcertoDG(boleto.bolNossoNumero.PadLeft(11, '0'), "0", 0, 11, false);
                    break;
            }

            boleto.cedDigitoBanco = "3";
            boleto.bolAgenciaCodigoCedente = boleto.cedAgencia.PadLeft(4, '0') + "/" + boleto.cedConta.PadLeft(8, '0') + "-" + boleto.cedContaDigito;
            boleto.bolNumeroDocumento = boleto.bolNumeroDocumento.PadLeft(10, '0');

            // The carteira changes only for the two listed codes. The first clears it, and the
            // second sets "SR".
            switch (boleto.cedBanco.PadLeft(3, '0'))
            {
                case "098":
                    boleto.cedCarteira = string.Empty;
                    break;
                case "097":
                    boleto.cedCarteira = "SR";
                    break;
            }

            return boleto;
        }

        private static string geraFatorVencimento(DateTime dataVencimento)
        {
            try
            {
                // The time of day is dropped through the format, and the base date's pattern
                // contains only literals, so the result is a whole day count with no wrap.
                TimeSpan timeSpan = Convert.ToDateTime(string.Format("{0:yyyy/MM/dd 00:00:00}", dataVencimento)) - Convert.ToDateTime(string.Format("{0:1997/10/07 00:00:00}", default(DateTime)));
                return Convert.ToString(timeSpan.TotalDays);
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Weights 2, 1 from the right. The digits of two-digit products are added together: 9 × 2
        /// = 18 counts as 9.
        /// </summary>
        private static int digitoVerificador10(string codigo)
        {
            try
            {
                int peso = 2;
                int digito = 0;
                int soma = 0;
                for (int i = codigo.Length - 1; i >= 0; i--)
                {
                    digito = Convert.ToInt32(codigo[i].ToString()) * peso;
                    if (digito > 9)
                    {
                        digito = Convert.ToInt32(digito.ToString()[0].ToString()) + Convert.ToInt32(digito.ToString()[1].ToString());
                    }

                    soma += digito;
                    if (peso == 2)
                    {
                        peso = 1;
                    }
                    else
                    {
                        peso = 2;
                    }
                }

                if (soma % 10 != 0)
                {
                    // This simplifies to 10 − soma % 10. For example, a sum of 23 gives 33 − 3 −
                    // 23 = 7.
                    digito = soma + 10 - (soma + 10) % 10 - soma;
                }
                else
                {
                    digito = 0;
                }

                return digito;
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other banks' versions, this reads every character of the input rather than a
        /// fixed 43. Since soma % 11 lies in 0..10, digito lies in 1..11, and only 10 and 11 need
        /// mapping to 1.
        /// </summary>
        private static string calculaDVCodigoDeBarras(string codigoDeBarras)
        {
            try
            {
                int peso = 2;
                int soma = 0;
                for (int i = codigoDeBarras.Length - 1; i >= 0; i--)
                {
                    if (peso > 9)
                    {
                        peso = 2;
                    }

                    soma += Convert.ToInt32(codigoDeBarras.Substring(i, 1)) * peso;
                    peso++;
                }

                int digito = 11 - soma % 11;
                if (digito == 10 || digito == 11)
                {
                    digito = 1;
                }

                return digito.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }
    }
