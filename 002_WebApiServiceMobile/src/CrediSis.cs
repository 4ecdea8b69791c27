using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de CrediSis
/// </summary>
public class CrediSis
    {
        public static Boleto GerarBoletoCrediSis(Boleto boleto)
        {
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
                TimeSpan timeSpan = Convert.ToDateTime(string.Format("{0:yyyy/MM/dd 00:00:00}", dataVencimento)) - Convert.ToDateTime(string.Format("{0:1997/10/07 00:00:00}", default(DateTime)));
                return Convert.ToString(timeSpan.TotalDays);
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }

        private static int digitoVerificador10(string codigo)
        {
            try
            {
                int num = 2;
                int num2 = 0;
                int num3 = 0;
                for (int num4 = codigo.Length - 1; num4 >= 0; num4--)
                {
                    num2 = Convert.ToInt32(codigo[num4].ToString()) * num;
                    if (num2 > 9)
                    {
                        num2 = Convert.ToInt32(num2.ToString()[0].ToString()) + Convert.ToInt32(num2.ToString()[1].ToString());
                    }

                    num3 += num2;
                    if (num == 2)
                    {
                        num = 1;
                    }
                    else
                    {
                        num = 2;
                    }
                }

                if (num3 % 10 != 0)
                {
                    num2 = num3 + 10 - (num3 + 10) % 10 - num3;
                }
                else
                {
                    num2 = 0;
                }

                return num2;
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }

        private static string calculaDVCodigoDeBarras(string codigoDeBarras)
        {
            try
            {
                int num = 2;
                int num2 = 0;
                for (int num3 = codigoDeBarras.Length - 1; num3 >= 0; num3--)
                {
                    if (num > 9)
                    {
                        num = 2;
                    }

                    num2 += Convert.ToInt32(codigoDeBarras.Substring(num3, 1)) * num;
                    num++;
                }

                int num4 = 11 - num2 % 11;
                if (num4 == 10 || num4 == 11)
                {
                    num4 = 1;
                }

                return num4.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }
    }
