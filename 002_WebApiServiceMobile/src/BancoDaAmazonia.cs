using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de BancoDaAmazonia
/// </summary>
public class BancoDaAmazonia
    {
        public static Boleto GerarBoletoBancoDaAmazonia(Boleto boleto)
        {
            string posterior = Boleto.AcertoDG(boleto.bolNossoNumero.PadLeft(16, '0'), "0", 0, 16, false);
            boleto.cedDigitoBanco = "5";
            boleto.cedAgencia = boleto.cedAgencia + "-" + boleto.cedAgenciaDigito;
            boleto.cedConta = boleto.cedConta + "-" + boleto.cedContaDigito;
            boleto.bolAgenciaCodigoCedente = boleto.cedAgencia + "/" + boleto.cedConta;
            boleto.bolNossoNumero = posterior;
            boleto.bolNumeroDocumento.Trim().PadLeft(10, '0');
            boleto.cedCarteira = "CNR";
            return boleto;
        }

        private static string geraCodigoDeBarrasDV(string codigoDeBarras43)
        {
            try
            {
                int num = 2;
                int num2 = 0;
                for (int num3 = 42; num3 >= 0; num3--)
                {
                    num2 += Convert.ToInt32(codigoDeBarras43.Substring(num3, 1)) * num;
                    num++;
                    if (num > 9)
                    {
                        num = 2;
                    }
                }

                int num4 = 11 - num2 % 11;

                switch (num4)
                {
                    case 0:
                    case 10:
                    case 11:
                        return "1";
                }

                return num4.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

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

        private static string geraDVLinhaDigitavel(string campo)
        {
            try
            {
                int num = 2;
                int num2 = 0;
                for (int num3 = campo.Length - 1; num3 >= 0; num3--)
                {
                    int num4 = Convert.ToInt32(campo.Substring(num3, 1)) * num;
                    num = ((num != 2) ? 2 : 1);
                    if (num4.ToString().Length == 2)
                    {
                        int num5 = Convert.ToInt32(num4.ToString().Substring(0, 1));
                        int num6 = Convert.ToInt32(num4.ToString().Substring(1, 1));
                        num2 += num5 + num6;
                    }
                    else
                    {
                        num2 += num4;
                    }
                }

                int num7 = 10 - num2 % 10;
                return num7.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }
    }
