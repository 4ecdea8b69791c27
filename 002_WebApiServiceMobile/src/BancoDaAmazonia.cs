/*
 * Sets up a Boleto's display fields for this bank and holds private helpers for check digits and
 * the due-date factor. GerarBoletoBancoDaAmazonia changes the object it is given and returns that
 * same object.
 */
using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de BancoDaAmazonia
/// </summary>
public class BancoDaAmazonia
    {
        /// <summary>
        /// Order matters here. Agency and account get their digit suffixes first, and then those
        /// suffixed values are combined into bolAgenciaCodigoCedente.
        /// </summary>
        public static Boleto GerarBoletoBancoDaAmazonia(Boleto boleto)
        {
            // The nosso número is left-padded to 16 digits before Boleto.AcertoDG reworks it.
            string nossoNumero = Boleto.AcertoDG(boleto.bolNossoNumero.PadLeft(16, '0'), "0", 0, 16, false);
            boleto.cedDigitoBanco = "5";
            boleto.cedAgencia = boleto.cedAgencia + "-" + boleto.cedAgenciaDigito;
            boleto.cedConta = boleto.cedConta + "-" + boleto.cedContaDigito;
            boleto.bolAgenciaCodigoCedente = boleto.cedAgencia + "/" + boleto.cedConta;
            boleto.bolNossoNumero = nossoNumero;
            boleto.bolNumeroDocumento.Trim().PadLeft(10, '0');
            boleto.cedCarteira = "CNR";
            return boleto;
        }

        /// <summary>
        /// Modulo 11 over exactly the first 43 characters, read right to left with weights 2
        /// through 9 that then restart. The input must hold at least 43 digits, otherwise Substring
        /// or Convert throws, and the exception is rethrown below.
        /// </summary>
        private static string geraCodigoDeBarrasDV(string codigoDeBarras43)
        {
            try
            {
                int peso = 2;
                int soma = 0;
                for (int i = 42; i >= 0; i--)
                {
                    soma += Convert.ToInt32(codigoDeBarras43.Substring(i, 1)) * peso;
                    peso++;
                    if (peso > 9)
                    {
                        peso = 2;
                    }
                }

                // soma % 11 lies in 0..10, so digito lies in 1..11. For example, a remainder of 0
                // gives 11 and a remainder of 1 gives 10, and both map to "1".
                int digito = 11 - soma % 11;

                switch (digito)
                {
                    case 0:
                    case 10:
                    case 11:
                        return "1";
                }

                return digito.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        /// <summary>
        /// The factor is the number of days between the due date and a fixed base date, returned as
        /// the text of TotalDays.
        /// </summary>
        private static string geraFatorVencimento(DateTime dataVencimento)
        {
            try
            {
                TimeSpan timeSpan = dataVencimento - Convert.ToDateTime("07/10/1997");
                return Convert.ToString(timeSpan.TotalDays);
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Modulo 10 with weights 2, 1, 2, … from the rightmost digit. A two-digit product adds its
        /// digits instead, so 7 × 2 = 14 counts as 1 + 4 = 5.
        /// </summary>
        private static string geraDVLinhaDigitavel(string campo)
        {
            try
            {
                int peso = 2;
                int soma = 0;
                for (int i = campo.Length - 1; i >= 0; i--)
                {
                    int produto = Convert.ToInt32(campo.Substring(i, 1)) * peso;
                    peso = (peso != 2) ? 2 : 1;
                    if (produto.ToString().Length == 2)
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

                // For example, a sum of 23 gives 10 − 3 = 7.
                int digito = 10 - soma % 10;
                return digito.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }
    }
