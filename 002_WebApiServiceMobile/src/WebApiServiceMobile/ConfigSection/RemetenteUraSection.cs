using System.Configuration;

namespace WebApiServiceMobile.ConfigSection
{
    /// <summary>
    /// Seção remetenteUra/uraintegracao do Web.config (arquivo UraIntegracao.config, criado por
    /// Funcoes.criaUraIntegracaoConfig): o remetente dos e-mails de boletos da integração URA.
    /// </summary>
    public class RemetenteUraSection : ConfigurationSection
    {
        [ConfigurationProperty("servidorSmtp", DefaultValue = "")]
        public string Servidor { get { return (string)this["servidorSmtp"]; } }

        [ConfigurationProperty("email", DefaultValue = "")]
        public string Email { get { return (string)this["email"]; } }

        [ConfigurationProperty("portaSmtp", DefaultValue = "")]
        public string Porta { get { return (string)this["portaSmtp"]; } }

        /// <summary>0 = sem autenticação, 1 = SSL, 2 = TLS.</summary>
        [ConfigurationProperty("tipoProtocolo", DefaultValue = 0)]
        public int TipoProtocolo { get { return (int)this["tipoProtocolo"]; } }

        [ConfigurationProperty("autenticacao", DefaultValue = 0)]
        public int Autenticacao { get { return (int)this["autenticacao"]; } }

        [ConfigurationProperty("usuario", DefaultValue = "")]
        public string Usuario { get { return (string)this["usuario"]; } }

        [ConfigurationProperty("senha", DefaultValue = "")]
        public string Senha { get { return (string)this["senha"]; } }

        [ConfigurationProperty("confirmaLeitura", DefaultValue = 0)]
        public int ConfirmaLeitura { get { return (int)this["confirmaLeitura"]; } }

        [ConfigurationProperty("copiaRemetente", DefaultValue = 0)]
        public int CopiaRemetente { get { return (int)this["copiaRemetente"]; } }

        [ConfigurationProperty("assunto", DefaultValue = "")]
        public string Assunto { get { return (string)this["assunto"]; } }

        [ConfigurationProperty("mensagem", DefaultValue = "")]
        public string Mensagem { get { return (string)this["mensagem"]; } }

        [ConfigurationProperty("nomeExibicao", DefaultValue = "")]
        public string NomeExibicao { get { return (string)this["nomeExibicao"]; } }
    }
}
