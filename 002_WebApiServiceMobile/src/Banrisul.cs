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

        public static Boleto GeraBoletoBanrisul(Boleto dadosBoleto)
        {
            try
            {
                string text = dadosBoleto.bolNossoNumero;
                text = dadosBoleto.bolNossoNumero.PadLeft(10, '0');
                text = text.Substring(0, 8) + "." + text.Substring(8);
                dadosBoleto.bolNossoNumero = text;
                dadosBoleto.cedDigitoBanco = "8";
                string text2 = dadosBoleto.cedConta.PadLeft(9, '0');
                dadosBoleto.bolAgenciaCodigoCedente = dadosBoleto.cedAgencia.PadLeft(4, '0') + "." + text2.Substring(0, 6) + "." + text2.Substring(6, 1) + "." + text2.Substring(7);
                string text3 = string.Format("{0:N2}", Convert.ToDecimal(dadosBoleto.bolValor)).Replace(",", "").Replace(".", "").Trim();
                if (text3.Length <= 10)
                {
                    text3 = text3.PadLeft(10, '0');
                }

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

        private string geraNossoNumeroCampoBoleto(string sequencial)
        {
            try
            {
                int num = modulo10Banrisul(sequencial);
                int num2 = modulo11Banrisul(sequencial + num);
                if (num2 == 1)
                {
                    num++;
                    if (num == 10)
                    {
                        num = 0;
                    }

                    num2 = modulo11Banrisul(sequencial + num);
                }

                return sequencial + "." + num + num2;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        private static int modulo10Banrisul(string sequencial)
        {
            try
            {
                int num = 0;
                int num2 = 2;
                int num3 = 0;
                int num4 = 0;
                int num5 = 0;
                for (int num6 = sequencial.Length - 1; num6 >= 0; num6--)
                {
                    num = Convert.ToInt32(sequencial.Substring(num6, 1)) * num2;
                    if (num > 9)
                    {
                        num -= 9;
                    }

                    num3 += num;
                    if (num2 == 2)
                    {
                        num2 = 1;
                    }
                    else
                    {
                        num2 = 2;
                    }
                }

                if (num3 > 10)
                {
                    num4 = num3 % 10;
                }
                else
                {
                    num4 = num3;
                }

                if (num4 > 0)
                {
                    num5 = 10 - num4;
                }
                else
                {
                    num5 = 0;
                }

                return num5;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        private static int modulo11Banrisul(string sequencia)
        {
            try
            {
                int num = 0;
                int num2 = 2;
                int result = 0;
                for (int num3 = sequencia.Length - 1; num3 >= 0; num3--)
                {
                    num += Convert.ToInt32(sequencia.Substring(num3, 1)) * num2;
                    num2++;
                    if (num2 > 7)
                    {
                        num2 = 2;
                    }
                }

                if (num < 11)
                {
                    result = num;
                }
                else
                {
                    result = num % 11;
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
