using System.Text.RegularExpressions;

namespace WebApiServiceMobile.Models.Util
{
    /// <summary>
    /// Leitura das entradas de histórico no formato "&lt;usuario data hora&gt; descrição"
    /// (observações internas da OS, eventos do orçamento) e validação de CEP.
    /// </summary>
    public static class RegexUtil
    {
        private static readonly Regex dataHora = new Regex(@"\d{1,2}/\d{1,2}/\d{2,4}( \d{1,2}:\d{2}(:\d{2})?)?");
        private static readonly Regex cep = new Regex(@"^\d{5}-?\d{3}$");

        /// <summary>
        /// A primeira data (com a hora, se houver) do texto; vazio se não houver.
        /// </summary>
        public static string ObterDataHora(string texto)
        {
            return dataHora.Match(texto ?? "").Value;
        }

        /// <summary>
        /// O usuário do cabeçalho: o que vem antes do "&gt;", sem o "&lt;".
        /// </summary>
        public static string ObterUsuario(string texto)
        {
            texto = texto ?? "";
            int fim = texto.IndexOf('>');
            return (fim < 0 ? "" : texto.Substring(0, fim)).Replace("<", "").Trim();
        }

        /// <summary>
        /// A descrição: o que vem depois do cabeçalho (o texto todo, se não houver cabeçalho).
        /// </summary>
        public static string ObterDescricao(string texto)
        {
            texto = texto ?? "";
            return texto.Substring(texto.IndexOf('>') + 1).Trim();
        }

        public static bool ValidarCep(string valor)
        {
            return cep.IsMatch((valor ?? "").Trim());
        }
    }
}
