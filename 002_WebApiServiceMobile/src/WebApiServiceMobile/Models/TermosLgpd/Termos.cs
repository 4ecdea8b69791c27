/*
 * Reports whether a user has accepted the general term and the cookie term. GetTermos picks the
 * subclass: a numeric user is taken as a client code and looked up in TermosAceiteLGPD, while any
 * other string is taken as an admin login whose registered e-mail is checked through
 * Login.ValidaTermosAplicativo. Each constructor sets both flags, which serialize as termoGeral
 * and cookieGeral.
 */
using System;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Extensions;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Models.TermosLgpd
{
    public abstract class TermosLgpd
    {
       
        public static TermosLgpd GetTermos(string usuario)
        {
            // Example: "123" yields the client path with code 123; "abc" yields the admin path.
            if (int.TryParse(usuario, out int codCliente))
            {
                return new TermosLgpdCliente(codCliente);
            }
            return new TermosLgpdAdmin(usuario);
        }

        /// <summary>
        /// !!!!!! IMPORTANTE !!!!!
        /// CASO SEJA ADICIONADO NOVOS VERIFICAÇÕES UTILIZAR [JSONPROPERTY]
        /// !!!!!! IMPORTANTE !!!!!
        /// </summary>
        [Newtonsoft.Json.JsonProperty("termoGeral")]
        public bool TermoGeral { get; protected set; }

        [Newtonsoft.Json.JsonProperty("cookieGeral")]
        public bool CookieGeral { get; protected set; }

    }

    public class TermosLgpdAdmin : TermosLgpd
    {
        private readonly string emailCadastro;
        /// <summary>
        /// Throws NotFoundException when the login has no e-mail, whether the row is missing or the
        /// value is empty, before any term lookup.
        /// </summary>
        public TermosLgpdAdmin(string usuario)
        {
            emailCadastro = Funcoes.Pesquisa("EmailCadastro", "Senhas",
                $"Usuário = '{usuario?.Replace("'", "''")}'", false)?.ToString();

            if (string.IsNullOrEmpty(emailCadastro))
            {
                throw new NotFoundException("Email do usuário informado não encontrado");
            }
            TermoGeral = Login.ValidaTermosAplicativo(emailCadastro, "termo-geral");
            CookieGeral = Login.ValidaTermosAplicativo(emailCadastro, "cookie-geral");
        }
    }

    public class TermosLgpdCliente : TermosLgpd
    {
        public TermosLgpdCliente(int codCliente)
        {
            TermoGeral = Funcoes.Pesquisa(ScriptGetTermo("termo-geral", codCliente))
                .ToBoolean();
            CookieGeral = Funcoes.Pesquisa(ScriptGetTermo("cookie-geral", codCliente))
                .ToBoolean();
        }

        /// <summary>
        /// Unlike TermoAceitoLgpd.Obter, this matches any acceptance for the client by Aplicativo
        /// text alone, regardless of date or IdTermo.
        /// </summary>
        private static string ScriptGetTermo(string aplicativo, int codCliente)
        {
            return $@"SELECT
                 CASE WHEN EXISTS
                 (
                 SELECT TOP 1 CodInterno FROM TermosAceiteLGPD WHERE Aplicativo = '{aplicativo}' AND CodCliente = {codCliente}
                 )
                 THEN 'TRUE' ELSE 'FALSE' END
               AS Found";
        }

    }
}
