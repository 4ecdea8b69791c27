namespace Inside.Service.Commons
{
    public class Entidade
    {
        public static class Configuracao
        {
            /// <summary>
            /// As mensagens do sistema são escritas em português, o idioma do produto; sem outro
            /// idioma configurado a mensagem volta como está.
            /// </summary>
            public static string RetornaMensagemTraduzida(string mensagem)
            {
                return mensagem;
            }
        }
    }
}
