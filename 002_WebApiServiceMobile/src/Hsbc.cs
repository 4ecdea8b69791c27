using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de Hsbc
/// </summary>
public class Hsbc
    {
        public static Boleto GerarBoletoHsbc(Boleto boleto)
        {
            if (boleto.cedCarteira == null)
            {
                boleto.cedCarteira = "CNR";
            }

            if (boleto.cedCarteira != "CNR")
            {
                boleto.cedCarteira = "CSB";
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

        public string calculaNossoNumero(string codigoSacado, string codigoCedente, DateTime dataVencimento)
        {
            try
            {
                string text;
                int num = 0;
                int num2 = 0;
                int num3 = 9;
                for (int num4 = codigoSacado.Length - 1; num4 >= 0; num4--)
                {
                    num += Convert.ToInt32(codigoSacado.Substring(num4, 1)) * num3;
                    if (num == 10)
                    {
                        num = 0;
                    }

                    num3--;
                    if (num3 == 1)
                    {
                        num3 = 9;
                    }
                }

                num %= 11;
                if (num == 10)
                {
                    num = 0;
                }

                text = codigoSacado + Convert.ToString(num) + "4";
                string text2 = Convert.ToString(dataVencimento.Day).PadLeft(2, '0');
                text2 += Convert.ToString(dataVencimento.Month).PadLeft(2, '0');
                text2 += Convert.ToString(dataVencimento.Year).Substring(2, 2);
                string text3 = Convert.ToString((Convert.ToInt64(text) + Convert.ToInt32(codigoCedente)) + Convert.ToInt32(text2));
                num3 = 9;
                for (int i = Convert.ToString(text3).Length - 1; i >= 0; i--)
                {
                    num2 += Convert.ToInt32(text3.Substring(i, 1)) * num3;
                    if (num2 == 10)
                    {
                        num2 = 0;
                    }

                    num3--;
                    if (num3 == 1)
                    {
                        num3 = 9;
                    }
                }

                num2 %= 11;
                text += num2;
                return text;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        public string calculaNossoNumero(string codigoSacado, string codigoCedente)
        {
            try
            {
                string text;
                int num = 0;
                int num2 = 0;
                int num3 = 9;
                for (int num4 = codigoSacado.Length - 1; num4 >= 0; num4--)
                {
                    num += Convert.ToInt32(codigoSacado.Substring(num4, 1)) * num3;
                    if (num == 10)
                    {
                        num = 0;
                    }

                    num3--;
                    if (num3 == 1)
                    {
                        num3 = 9;
                    }
                }

                num %= 11;
                if (num == 10)
                {
                    num = 0;
                }

                text = codigoSacado + Convert.ToString(num) + "5";
                string text2 = Convert.ToString(Convert.ToInt64(text) + Convert.ToInt32(codigoCedente));
                num3 = 9;
                for (int i = Convert.ToString(text2).Length - 1; i >= 0; i--)
                {
                    num2 += Convert.ToInt32(text2.Substring(i, 1)) * num3;
                    if (num2 == 10)
                    {
                        num2 = 0;
                    }

                    num3--;
                    if (num3 == 1)
                    {
                        num3 = 9;
                    }
                }

                num2 %= 11;
                text += num2;
                return text;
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
                TimeSpan timeSpan = dataVencimento - Convert.ToDateTime("07/10/1997");
                return Convert.ToString(timeSpan.TotalDays);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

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

        private static int calculaDv(string campo)
        {
            try
            {
                int num = 2;
                int num2 = 0;
                for (int num3 = campo.Length - 1; num3 >= 0; num3--)
                {
                    int num4 = Convert.ToInt32(campo.Substring(num3, 1)) * num;
                    if (num4 > 9)
                    {
                        num4 = Convert.ToInt32(Convert.ToString(num4).Substring(0, 1)) + Convert.ToInt32(Convert.ToString(num4).Substring(1, 1));
                    }

                    num2 += num4;
                    if (num == 2)
                    {
                        num = 1;
                    }
                    else
                    {
                        num = 2;
                    }
                }

                if (num2 < 10)
                {
                    num2 = 10 - num2;
                }
                else
                {
                    num2 %= 10;
                    if (num2 > 0)
                    {
                        num2 = 10 - num2;
                    }
                }

                return num2;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }
    }
