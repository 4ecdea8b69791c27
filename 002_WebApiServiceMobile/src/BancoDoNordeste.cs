using System;
using WebApiServiceMobile.Models;

/// <summary>
/// Descrição resumida de BancoDoNordeste
/// </summary>
public class BancoDoNordeste
    {
        public static Boleto GerarBoletoBancoDoNordeste(Boleto boleto)
        {
            switch (boleto.cedCarteira)
            {
                case "1":
                case "4":
                    boleto.cedCarteira = "21";
                    break;
                case "2":
                case "5":
                    boleto.cedCarteira = "41";
                    break;
                case "I":
                    boleto.cedCarteira = "51";
                    break;
            }

            boleto.cedDigitoBanco = "3";
            boleto.bolAgenciaCodigoCedente = boleto.cedAgencia + "/" + boleto.cedConta + "-" + boleto.cedContaDigito;
            boleto.bolNossoNumero = boleto.bolNossoNumero.Insert(boleto.bolNossoNumero.Length - 1, "-");
            boleto.bolNumeroDocumento = boleto.bolNumeroDocumento.PadLeft(10, '0');
            return boleto;
        }

        protected static string calculoMod11(string campo)
        {
            try
            {
                int num = 2;
                int num2 = 0;
                for (int num3 = campo.Length - 1; num3 > -1; num3--)
                {
                    if (num > 9)
                    {
                        num = 2;
                    }

                    num2 += Convert.ToInt32(campo.Substring(num3, 1)) * num;
                    num++;
                }

                int num4 = 11 - num2 % 11;
                if (num4 == 0 || num4 > 9)
                {
                    num4 = 1;
                }

                return num4.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + ex.Message);
            }
        }

        protected static string geraDVLinhaDigitavel(string campo)
        {
            try
            {
                int num = 2;
                int num2 = 0;
                for (int num3 = campo.Length - 1; num3 >= 0; num3--)
                {
                    int num4 = Convert.ToInt32(campo.Substring(num3, 1)) * num;
                    num = ((num != 2) ? 2 : 1);
                    num2 += ((num4 <= 9) ? num4 : (num4 - 9));
                }

                int num5 = num2 % 10;
                if (num5 > 0)
                {
                    num5 = 10 - num5;
                }

                return num5.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }

        protected static string geraFatorVencimento(DateTime dataVencimento)
        {
            try
            {
                TimeSpan timeSpan = Convert.ToDateTime(string.Format("{0:yyyy/MM/dd 00:00:00}", dataVencimento)) - Convert.ToDateTime(string.Format("{0:1997/10/07 00:00:00}", default(DateTime)));
                int dias = (int)timeSpan.TotalDays;
                if (dias > 9999)
                {
                    dias = (dias - 1000) % 9000 + 1000;
                }

                return Convert.ToString(dias);
            }
            catch (Exception ex)
            {
                throw new Exception("Source: " + ex.Source + " - Message: " + ex.Message);
            }
        }

        protected static string geraCarteiraCampoLivre(string carteira)
        {
            string result = "47";
            switch (carteira)
            {
                case "1":
                    result = "47";
                    break;
                case "2":
                    result = "45";
                    break;
                case "3":
                    result = "46";
                    break;
                case "4":
                    result = "21";
                    break;
                case "5":
                    result = "45";
                    break;
                case "6":
                    result = "46";
                    break;
                case "7":
                    result = "04";
                    break;
                case "8":
                    result = "48";
                    break;
                case "9":
                    result = "97";
                    break;
                case "0":
                    result = "51";
                    break;
                case "A":
                    result = "49";
                    break;
                case "B":
                    result = "52";
                    break;
                case "C":
                    result = "58";
                    break;
                case "D":
                    result = "95";
                    break;
                case "E":
                    result = "63";
                    break;
                case "F":
                    result = "53";
                    break;
                case "G":
                    result = "54";
                    break;
                case "H":
                    result = "55";
                    break;
                case "I":
                    result = "57";
                    break;
                case "J":
                    result = "59";
                    break;
                case "K":
                    result = "61";
                    break;
            }

            return result;
        }
    }
