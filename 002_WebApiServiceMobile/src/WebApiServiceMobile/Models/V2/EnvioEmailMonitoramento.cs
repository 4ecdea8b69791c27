/*
 * Sends HTML e-mails that describe changes a technician made to an alarm central's sectors, users,
 * zones, contacts, access users or installation data. The constructor looks up the recipient
 * address for one unit through Funcoes.Pesquisa and stores it. Each enviaEmail method returns
 * without sending when that address is empty. Otherwise a method formats a subject from the
 * central and company codes and builds a body whose text values are HTML-encoded by codificarHtml.
 * It opens the section heading with a verb chosen by obterInicioTituloOperacao and passes the
 * technician, the recipient, the subject and the body to Email.EnviarEmailMailer.
 */
using System;
using System.Net;

namespace WebApiServiceMobile.Models.V2
{
    public class EnvioEmailMonitoramento
    {
        /// <summary>
        /// Chooses the verb that opens the section heading in the body: CREATE gives "Cadastrou",
        /// UPDATE gives "Atualizou" and DELETE gives "Excluiu".
        /// </summary>
        public enum Operacao
        {
            CREATE,
            UPDATE,
            DELETE
        }

        /// <summary>
        /// Set once in the constructor and only read afterwards. An empty value makes each send
        /// method do nothing.
        /// </summary>
        string destinatario { get; set; }

        /// <summary>
        /// The filter is built as text from the unit number, so unidade 12 gives "CodUnidade=12".
        /// The lookup runs once per instance, not once per e-mail.
        /// </summary>
        public EnvioEmailMonitoramento(int unidade)
        {
            destinatario = Convert.ToString(Funcoes.Pesquisa("OSMobileEmailAlteraçãoCentral", "Unidades", $"CodUnidade={unidade}", false));
        }

        /// <summary>
        /// Builds the subject as "central/empresaMoni". The body lists the sector's code and
        /// description, followed by the linked equipment's code and description.
        /// </summary>
        public void enviaEmailSetorMoni(string tecnico, Moni moni, Moni.Setor setor, Operacao operacao)
        {
            if (!destinatario.Equals(string.Empty))
            {
                string titulo = string.Format("Alteração nos setores da Central {0}/{1}"
                                             , moni.central, moni.empresaMoni);

                // Placeholder {3} receives the verb, so the heading reads, for example, "Cadastrou
                // Setor". Each placeholder takes the argument at the same position, so adding a
                // field means renumbering both the placeholders and the argument list.
                string corpo = string.Format(@"O Técnico {0} realizou as seguintes alterações no Cliente/Central: {1} - {2} <br/>
                                    <h4> {3} Setor </h4>
                                    Código: {4} <br/>
                                    Descrição: {5} <br/> <br/>
                                    <h4> Equipamento </h4>
                                    Código: {6} <br/>
                                    Descrição: {7}"
                                             , codificarHtml(tecnico), codificarHtml(moni.codCliente), codificarHtml(moni.central), obterInicioTituloOperacao(operacao)
                                             , codificarHtml(setor.codSetor), codificarHtml(setor.descricao), codificarHtml(setor.codEquipamento), codificarHtml(setor.descricaoEquipamento));

                // The technician name goes in the first argument and the stored recipient in the
                // second. The subject and the HTML body follow them.
                Email.EnviarEmailMailer(tecnico, destinatario, titulo, corpo, "", "", true);
            }
        }

        public void enviaEmailUsuarioMoni(string tecnico, Moni moni, Moni.UsuarioAlarme usuario, Operacao operacao)
        {
            if (!destinatario.Equals(string.Empty))
            {
                string titulo = string.Format("Alteração nos usuários da Central {0}/{1}"
                                             , moni.central, moni.empresaMoni);

                // The mobile number is shown as "(ddd) number", built from the separate dddCelular
                // and celular values. The user's palavraChave fills the line labelled "Descrição".
                string corpo = string.Format(@"O Técnico {0} realizou as seguintes alterações no Cliente/Central: {1} - {2} <br/>
                                    <h4> {3} Usuário </h4>
                                    Código Alarme: {4} <br/>
                                    Código Cliente: {5} <br/> <br/>
                                    Nome: {6} <br/>
                                    Descrição: {7} <br/>
                                    Observação: {8} <br/>
                                    Celular: ({9}) {10} <br/>"
                                             , codificarHtml(tecnico), codificarHtml(moni.codCliente), codificarHtml(moni.central), obterInicioTituloOperacao(operacao)
                                             , codificarHtml(usuario.codUsuarioAlarme), codificarHtml(usuario.codCliente), codificarHtml(usuario.nome), codificarHtml(usuario.palavraChave)
                                             , codificarHtml(usuario.observacao), codificarHtml(usuario.dddCelular), codificarHtml(usuario.celular));

                Email.EnviarEmailMailer(tecnico, destinatario, titulo, corpo, "", "", true);
            }
        }

        /// <summary>
        /// Converts the value to text with Convert.ToString and then HTML-encodes it. Numbers
        /// become plain text, and characters such as &amp; become entities, so "A&amp;B" turns into
        /// "A&amp;amp;B" and is not read as markup in the HTML body.
        /// </summary>
        private static string codificarHtml(object valor)
        {
            return WebUtility.HtmlEncode(Convert.ToString(valor));
        }

        /// <summary>
        /// The default branch can only be reached by an Operacao value outside the three named
        /// members. It returns an empty string, so the heading shows only the noun, such as "
        /// Zona".
        /// </summary>
        private string obterInicioTituloOperacao(Operacao operacao)
        {
            switch (operacao)
            {
                case Operacao.CREATE:
                    return "Cadastrou";
                case Operacao.UPDATE:
                    return "Atualizou";
                case Operacao.DELETE:
                    return "Excluiu";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The header line uses zona.cdCliente and codCentral, and cdCliente is repeated in the
        /// field list. codCentral is an int inserted without encoding. empresaSigma appears only in
        /// the subject.
        /// </summary>
        public void enviaEmailZonaSigma(SetorSigma zona, int codCentral, int empresaSigma, string tecnico, Operacao operacao)
        {
            if (!destinatario.Equals(string.Empty))
            {
                string titulo = string.Format("Alteração nas Zonas da Central {0}/{1}"
                                             , codCentral, empresaSigma);

                string corpo = string.Format(@"O Técnico {0} realizou as seguintes alterações no Cliente/Central: {1} - {2} <br/>
                                    <h4> {3} Zona </h4>
                                    Código Cliente: {4} <br/> <br/>
                                    Código Evento: {5} <br/>
                                    ID Evento: {6} <br/>
                                    Descrição: {7} <br/>
                                    Observação: {8} <br/>
                                    <h4> Produto </h4>
                                    Código: {9} <br/>
                                    Descrição: {10} <br/>"
                                             , codificarHtml(tecnico), codificarHtml(zona.cdCliente), codCentral, obterInicioTituloOperacao(operacao)
                                             , codificarHtml(zona.cdCliente), codificarHtml(zona.cdEvento), codificarHtml(zona.idEvento), codificarHtml(zona.descricao), codificarHtml(zona.obs), codificarHtml(zona.cdProduto), codificarHtml(zona.descProduto));
                Email.EnviarEmailMailer(tecnico, destinatario, titulo, corpo, "", "", true);
            }
        }

        /// <summary>
        /// contato.cdCliente fills both the "Cliente/Central" header and the "Código Cliente" line.
        /// The function's id and description close the body under a separate heading.
        /// </summary>
        public void enviaEmailContatoSigma(ContatoSigma contato, int codCentral, int empresaSigma, string tecnico, Operacao operacao)
        {
            if (!destinatario.Equals(string.Empty))
            {
                string titulo = string.Format("Alteração nos Contatos da Central {0}/{1}"
                                             , codCentral, empresaSigma);

                string corpo = string.Format(@"O Técnico {0} realizou as seguintes alterações no Cliente/Central: {1} - {2} <br/>
                                    <h4> {3} Contato </h4>
                                    Nome Contato: {4} <br/>
                                    Telefone 1: {5} <br/>
                                    Telefone 2: {6} <br/>
                                    Código Providencia: {7} <br/> <br/>
                                    Código Cliente: {8} <br/>
                                    Lista: {9} <br/>
                                    Prioridade: {10} <br/>
                                    <h4> Função </h4>
                                    ID Função: {11} <br/>
                                    Descrição Função: {12} <br/>"
                                             , codificarHtml(tecnico), codificarHtml(contato.cdCliente), codCentral, obterInicioTituloOperacao(operacao)
                                             , codificarHtml(contato.nome), codificarHtml(contato.fone1), codificarHtml(contato.fone2), codificarHtml(contato.cdProvidencia), codificarHtml(contato.cdCliente)
                                             , codificarHtml(contato.lista), codificarHtml(contato.prioridade), codificarHtml(contato.idFuncao), codificarHtml(contato.descFuncao));
                Email.EnviarEmailMailer(tecnico, destinatario, titulo, corpo, "", "", true);
            }
        }

        /// <summary>
        /// Unlike the other Sigma methods, this one puts usuario.id in the "Cliente/Central"
        /// position instead of a client code. It has no "Código Cliente" or "Código Providencia"
        /// lines.
        /// </summary>
        public void enviaEmailUsuarioSigma(SigmaCloudUsuario.Usuario usuario, int codCentral, int empresaSigma, string tecnico, Operacao operacao)
        {
            if (!destinatario.Equals(string.Empty))
            {
                string titulo = string.Format("Alteração nos Contatos/Acessos da Central {0}/{1}"
                                             , codCentral, empresaSigma);

                string corpo = string.Format(@"O Técnico {0} realizou as seguintes alterações no Cliente/Central: {1} - {2} <br/>
                                    <h4> {3} Contato </h4>
                                    Nome Contato: {4} <br/>
                                    Telefone 1: {5} <br/>
                                    Telefone 2: {6} <br/>
                                    Lista: {7} <br/>
                                    Prioridade: {8} <br/>
                                    <h4> Função </h4>
                                    ID Função: {9} <br/>
                                    Descrição Função: {10} <br/>"
                                             , codificarHtml(tecnico), codificarHtml(usuario.id), codCentral, obterInicioTituloOperacao(operacao)
                                             , codificarHtml(usuario.nome), codificarHtml(usuario.fone1), codificarHtml(usuario.fone2), codificarHtml(usuario.lista)
                                             , codificarHtml(usuario.prioridade), codificarHtml(usuario.idFuncao), codificarHtml(usuario.descFuncao));
                Email.EnviarEmailMailer(tecnico, destinatario, titulo, corpo, "", "", true);
            }
        }

        /// <summary>
        /// Shows the central's model as "code - name", built from codigoModeloCentral and
        /// modeloCentral. Only the subject mentions empresaSigma.
        /// </summary>
        public void enviaEmailDadosInstalacaoSigma(
                                SigmaModels.DadosInstalacao dadosInstalacao, int codCentral, int empresaSigma, string tecnico, Operacao operacao)
        {
            if (!destinatario.Equals(string.Empty))
            {
                string titulo = string.Format("Alteração nos Dados de Instalação da Central {0}/{1}"
                                             , codCentral, empresaSigma);

                string corpo = string.Format(@"O Técnico {0} realizou as seguintes alterações no Cliente/Central: {1} - {2} <br/>
                                    <h4> {3} Dados de Instalação </h4>
                                    Telefone 1: {4} <br/>
                                    Telefone 2: {5} <br/>
                                    Telefone Painel: {6} <br/>
                                    Referencia: {7} <br/>
                                    Localização do Painel: {8} <br/>
                                    Modelo Central: {9} - {10} <br/>"
                                             , codificarHtml(tecnico), codificarHtml(dadosInstalacao.cdCliente), codCentral, obterInicioTituloOperacao(operacao)
                                             , codificarHtml(dadosInstalacao.fone1), codificarHtml(dadosInstalacao.fone2), codificarHtml(dadosInstalacao.fonePainel), codificarHtml(dadosInstalacao.referencia)
                                             , codificarHtml(dadosInstalacao.localizacaoPainel), codificarHtml(dadosInstalacao.codigoModeloCentral), codificarHtml(dadosInstalacao.modeloCentral));
                Email.EnviarEmailMailer(tecnico, destinatario, titulo, corpo, "", "", true);
            }
        }
    }
}
