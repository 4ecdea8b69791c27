namespace WebApiServiceMobile.Utils
{
    /// <summary>
    /// Telefones para WhatsApp e SMS: só os dígitos, e sem o código do país (55).
    /// </summary>
    public static class RemoverPrefixoCelular
    {
        /// <summary>
        /// Só os dígitos do texto: "(11) 9999-0000" dá "1199990000".
        /// </summary>
        public static string RemoverLetras(this string texto)
        {
            return Funcoes.limpaLetras(texto ?? "");
        }

        /// <summary>
        /// O número sem o 55 do Brasil na frente: "5511999990000" dá "11999990000". Um número com
        /// DDD e até 9 dígitos (11 no total) já está sem prefixo.
        /// </summary>
        public static string RemoverPrefixo(this string telefone)
        {
            string numero = RemoverLetras(telefone);
            return numero.Length > 11 && numero.StartsWith("55") ? numero.Substring(2) : numero;
        }
    }
}
