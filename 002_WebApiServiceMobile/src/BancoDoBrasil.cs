using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de BancoDoBrasil
/// </summary>
public class BancoDoBrasil
    {
        public static Boleto GerarBoletoBancoDoBrasil(Boleto boleto)
        {
            boleto.cedAgencia = boleto.cedAgencia.PadLeft(4, '0');
            string empty = "";
            if (!boleto.bolCrediCacoal)
            {
                if (boleto.bolNossoNumero.Length == 17)
                {
                    empty = boleto.bolNossoNumero.PadLeft(17, '0');
                }
                else
                {
                    empty = boleto.bolNossoNumero.Substring(0, 11) + "-" + boleto.bolNossoNumero.Substring(11);
                }
            }
            else
            {
                if (boleto.cedConvenio != boleto.bolNossoNumero.Substring(0, 7))
                {
                    empty = boleto.cedConvenio + boleto.bolNossoNumero.Substring(1, 4) + boleto.bolNossoNumero.Substring(5, 6);
                }
                else
                {
                    empty = boleto.bolNossoNumero.PadLeft(17, '0');
                }
            }

            boleto.bolNossoNumero = empty;
            boleto.cedDigitoBanco = "9";
            boleto.cedAgencia = boleto.cedAgencia + "-" + boleto.cedAgenciaDigito;
            if (!boleto.bolCorrespondenteSicoob)
            {
                boleto.cedCarteira = boleto.cedCarteira.PadLeft(2, '0') + "-" + boleto.cedCobradora.PadLeft(3, '0');
            }
            else
            {
                boleto.cedCarteira = boleto.cedCarteira.PadLeft(2, '0');
            }

            boleto.bolAgenciaCodigoCedente = boleto.cedAgencia.PadLeft(5, '0') + "/" + boleto.cedConta.PadLeft(8, '0') + "-" + boleto.cedContaDigito;
            return boleto;
        }

        private static string geraDVNossoNumero(string campoNossoNumero)
        {
            try
            {
                int num = 9;
                int num2 = 0;
                for (int num3 = campoNossoNumero.Length - 1; num3 >= 0; num3--)
                {
                    if (num == 1)
                    {
                        num = 9;
                    }

                    num2 += Convert.ToInt32(campoNossoNumero.Substring(num3, 1)) * num;
                    num--;
                }

                int num4 = num2 % 11;
                if (num4 == 10)
                {
                    return "X";
                }

                return num4.ToString();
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
                for (int num3 = 42; num3 >= 0; num3--)
                {
                    if (num > 9)
                    {
                        num = 2;
                    }

                    num2 += Convert.ToInt32(codigoDeBarras.Substring(num3, 1)) * num;
                    num++;
                }

                int num4 = 11 - num2 % 11;
                switch (num4)
                {
                    case 0:
                    case 10:
                    case 11:
                        num4 = 1;
                        break;
                }

                return num4.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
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

        private static int geraDVLinhaDigitavel(string campo)
        {
            try
            {
                int num = 2;
                int num2 = 0;
                for (int num3 = campo.Length - 1; num3 >= 0; num3--)
                {
                    int num4 = Convert.ToInt32(campo.Substring(num3, 1)) * num;
                    num = ((num != 2) ? 2 : 1);
                    if (num4 > 9)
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

                int num7 = (Convert.ToInt32(Convert.ToString(num2).Substring(0, 1)) + 1) * 10 - num2;
                num7 = ((num7 != 10) ? num7 : 0);
                return num7;
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }
    }
