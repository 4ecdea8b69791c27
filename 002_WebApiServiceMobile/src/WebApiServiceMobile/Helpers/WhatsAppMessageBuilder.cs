using System;
using System.Collections.Generic;

namespace WebApiServiceMobile.Helpers
{
    /// <summary>
    /// Monta o texto de uma mensagem de WhatsApp de boleto, uma linha "*Rótulo:* valor" por dado
    /// (o asterisco é o negrito do WhatsApp). Valores vazios não geram linha.
    /// </summary>
    public class WhatsAppMessageBuilder
    {
        private readonly List<string> linhas = new List<string>();

        public WhatsAppMessageBuilder AddNumeroDuplicata(string numero, string letra)
        {
            return Add("Duplicata", string.IsNullOrWhiteSpace(letra) ? numero : $"{numero}-{letra}");
        }

        public WhatsAppMessageBuilder AddNossoNumero(string nossoNumero)
        {
            return Add("Nosso Número", nossoNumero);
        }

        public WhatsAppMessageBuilder AddEmissao(string emissao)
        {
            return Add("Emissão", emissao);
        }

        public WhatsAppMessageBuilder AddVencimento(string vencimento)
        {
            return Add("Vencimento", vencimento);
        }

        public WhatsAppMessageBuilder AddValor(decimal valor)
        {
            return Add("Valor", $"R$ {valor:N2}");
        }

        public WhatsAppMessageBuilder AddEndereco(string endereco)
        {
            return Add("Referente ao Endereço", endereco);
        }

        public WhatsAppMessageBuilder AddLinhaDigitavel(string linhaDigitavel)
        {
            return Add("Linha Digitável", linhaDigitavel);
        }

        public WhatsAppMessageBuilder AddPixCopiaCola(string pix)
        {
            return Add("PIX Copia e Cola", pix);
        }

        public string Build()
        {
            return string.Join(Environment.NewLine, linhas);
        }

        private WhatsAppMessageBuilder Add(string rotulo, string valor)
        {
            if (!string.IsNullOrWhiteSpace(valor))
                linhas.Add($"*{rotulo}:* {valor.Trim()}");
            return this;
        }
    }
}
