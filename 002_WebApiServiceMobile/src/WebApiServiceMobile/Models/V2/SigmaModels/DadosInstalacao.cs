using System;
using System.Collections.Generic;
using System.Web;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;

namespace WebApiServiceMobile.Models.V2.SigmaModels
{
    /// <summary>
    /// Installation record for one alarm client, used both to read the current data and to carry
    /// edited values back for an update.
    /// </summary>
    public class DadosInstalacao : SigmaCloudRequest
    {
        public string cdCliente;
        public string fone1;
        public string fone2;
        public string fonePainel;
        public string pergunta;
        public string resposta;
        public string senhaCoacao;
        public string referencia;
        public int codigoModeloCentral;
        public string modeloCentral;
        public string razao;
        public List<ModeloCentral> listaPaineis;
        public string localizacaoPainel;
        public string senhaMaster;
        public string senhaPainel;
        public string senhaPC;
        public bool alarmeAtivo;
        
        /// <summary>
        /// Loads the installation for the client and company, plus the MASTER, PAINEL and PC access
        /// passwords for the same client code.
        /// </summary>
        public static DadosInstalacao ListaDadosInstalacao(int cdCliente, int unidade, int empresaSigma, int clienteService = 0)
        {
            try
            {
                DadosInstalacao dados = new DadosInstalacao();
                string strSigma = Funcoes.connStringSigma(unidade, empresaSigma);
                // An empty connection string skips every lookup and returns an object whose fields
                // are all unset, not null.
                if (!strSigma.Equals(""))
                {
                    //Buscar telefones da central
                    using (var cn = new System.Data.SqlClient.SqlConnection(strSigma))
                    {
                        cn.Open();

                        using (var cm = new System.Data.SqlClient.SqlCommand())
                        {
                            cm.Connection = cn;
                            cm.CommandText = @"
                                SELECT 
                                    CD_CLIENTE, 
                                    RAZAO, 
                                    FONE1, 
                                    FONE2, 
                                    PERGUNTA, 
                                    RESPOSTA, 
                                    NM_SENHA_COACAO, 
                                    REFERENCIA, 
                                    FONEPAINEL, 
                                    MC.NM_MODELO_CENTRAL, 
                                    MC.CD_MODELO_CENTRAL
                                FROM DBCentral DBC
                                INNER JOIN MODELO_CENTRAL MC ON(MC.CD_MODELO_CENTRAL = DBC.ID_MODELO)
                                WHERE CD_CLIENTE = @CdCliente 
                                    AND ID_EMPRESA = @IdEmpresa";
                            cm.Parameters.Add("@CdCliente", System.Data.SqlDbType.Int).Value = cdCliente;
                            cm.Parameters.Add("@IdEmpresa", System.Data.SqlDbType.Int).Value = empresaSigma;

                            using (var dr = cm.ExecuteReader())
                            {
                                // Only the first matching row is read. With no match, the string
                                // fields stay null and codigoModeloCentral stays 0, but the object
                                // is still returned.
                                if (dr.Read())
                                {
                                    dados.cdCliente = Convert.ToString(Funcoes.DbNull(dr, "CD_CLIENTE"));
                                    dados.razao = Convert.ToString(Funcoes.DbNull(dr, "RAZAO"));
                                    dados.fone1 = Convert.ToString(Funcoes.DbNull(dr, "FONE1")).Trim();
                                    dados.fone2 = Convert.ToString(Funcoes.DbNull(dr, "FONE2")).Trim();
                                    dados.fonePainel = Convert.ToString(Funcoes.DbNull(dr, "FONEPAINEL")).Trim();
                                    dados.pergunta = Convert.ToString(Funcoes.DbNull(dr, "PERGUNTA")).Trim();
                                    dados.resposta = Convert.ToString(Funcoes.DbNull(dr, "RESPOSTA")).Trim();
                                    dados.senhaCoacao = Convert.ToString(Funcoes.DbNull(dr, "NM_SENHA_COACAO")).Trim();
                                    dados.referencia = Convert.ToString(Funcoes.DbNull(dr, "REFERENCIA")).Trim();
                                    dados.modeloCentral = Convert.ToString(Funcoes.DbNull(dr, "NM_MODELO_CENTRAL")).Trim();
                                    dados.codigoModeloCentral = Convert.ToInt32(Funcoes.DbNull(dr, "CD_MODELO_CENTRAL"));
                                    // Panel location is filled only when a service client code is
                                    // given. With the default 0, localizacaoPainel stays null.
                                    if (!clienteService.Equals(0))
                                    {
                                        dados.localizacaoPainel = Convert.ToString(Funcoes.Pesquisa("SigmaLocalizaPainel", "Clientes", String.Format("CodCliente = {0}", clienteService), false));
                                    }
                                }
                            }

                            // The password lookups reuse the open connection, so they run only
                            // after the reader above is disposed; a SqlConnection without MARS
                            // allows one open reader at a time. They run even when no DBCentral
                            // row matched.
                            dados.senhaMaster = Convert.ToString(Funcoes.Pesquisa("SENHA", "dbacesso", String.Format(" NOME = 'MASTER' AND CD_CLIENTE= {0}", cdCliente), cn));
                            dados.senhaPainel = Convert.ToString(Funcoes.Pesquisa("SENHA", "dbacesso", String.Format(" NOME = 'PAINEL' AND CD_CLIENTE= {0}", cdCliente), cn));
                            dados.senhaPC = Convert.ToString(Funcoes.Pesquisa("SENHA", "dbacesso", String.Format(" NOME = 'PC' AND CD_CLIENTE= {0}", cdCliente), cn));
                        }
                    }
                }
                return dados;
            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog((System.Reflection.MethodBase.GetCurrentMethod()).Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Callers receive a new Exception that carries only the original message. The full
                // error has already been written to the log.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Saves this object's fields to DBCentral for cdCliente, records the panel location for
        /// the service client, and e-mails the unit's operator. Returns false when no connection
        /// string exists, no row changed, or any step throws.
        /// </summary>
        public bool AtualizaDadosInstalacao(int unidade, int empresaSigma, String usuario, String chave, String particao, String usuarioService, int clienteService = 0)
        {
            String strSigma = Funcoes.connStringSigma(unidade, empresaSigma);
            if (!strSigma.Equals(""))
            {
                try
                {
                    using (var cn = new System.Data.SqlClient.SqlConnection(strSigma))
                    {
                        cn.Open();

                        using (var cm = new System.Data.SqlClient.SqlCommand())
                        {
                            cm.Connection = cn;
                            cm.CommandText = @"
                                UPDATE DBCentral SET 
                                    FONE1 = @Fone1, 
                                    FONE2 = @Fone2,
                                    PERGUNTA= @Pergunta, 
                                    RESPOSTA = @Resposta, 
                                    NM_SENHA_COACAO = @SenhaCoacao, 
                                    REFERENCIA = @Referencia, 
                                    FONEPAINEL = @FonePainel,
                                    ID_MODELO = @CodigoModeloCentral,
                                    TX_LOCALIZACAO_PAINEL = @localizacaoPainel
                                WHERE CD_CLIENTE = @CdCliente";
                            // Spaces are stripped from the phone numbers before saving, so "11
                            // 9999 0000" is stored as "1199990000". A null phone throws here, and
                            // the catch below turns that into false.
                            cm.Parameters.Add("@Fone1", System.Data.SqlDbType.NVarChar).Value = this.fone1.Replace(" ", string.Empty);
                            cm.Parameters.Add("@Fone2", System.Data.SqlDbType.NVarChar).Value = this.fone2.Replace(" ", string.Empty);
                            cm.Parameters.Add("@Pergunta", System.Data.SqlDbType.NVarChar).Value = this.pergunta;
                            cm.Parameters.Add("@Resposta", System.Data.SqlDbType.NVarChar).Value = this.resposta;
                            cm.Parameters.Add("@SenhaCoacao", System.Data.SqlDbType.NVarChar).Value = this.senhaCoacao;
                            cm.Parameters.Add("@Referencia", System.Data.SqlDbType.NVarChar).Value = this.referencia;
                            cm.Parameters.Add("@FonePainel", System.Data.SqlDbType.NVarChar).Value = this.fonePainel.Replace(" ", string.Empty);
                            // cdCliente is bound as text and compared with the CD_CLIENTE column
                            // by the database.
                            cm.Parameters.Add("@CdCliente", System.Data.SqlDbType.NVarChar).Value = this.cdCliente;
                            cm.Parameters.Add("@localizacaoPainel", System.Data.SqlDbType.NVarChar).Value = this.localizacaoPainel;
                            cm.Parameters.Add("@CodigoModeloCentral", System.Data.SqlDbType.Int).Value = this.codigoModeloCentral;

                            // Zero rows updated returns false before the panel location is
                            // recorded or any e-mail is sent.
                            if (cm.ExecuteNonQuery() == 0)
                                return false;
                        }
                    }

                    // This runs after the update's connection is closed. If it throws, the
                    // DBCentral row is already changed but the method still returns false.
                    Cliente.atualizarLocalizacaoPainel(this.localizacaoPainel, clienteService);

                    //Envia email para o operador sobre a troca
                    String emailOperador = Convert.ToString(Funcoes.Pesquisa("OSMobileEmailAlteraçãoCentral", "Unidades", "CodUnidade=" + unidade, false));
                    // An empty address for the unit means no e-mail is sent, and the update still
                    // reports true.
                    if (emailOperador != "")
                    {
                        String  strAssuntoEmail = "Alteração nos dados da instalação da Central " + chave + "-" + particao + "/" + empresaSigma;
                        // The summary takes razao and modeloCentral from this object as the caller
                        // supplied them, not from the database. Caller values are HTML-encoded
                        // because the body is sent as HTML.
                        String  strEmailMensagem = @"O Técnico " + HttpUtility.HtmlEncode(usuarioService) + " realizou as seguintes alterações no Cliente/Chave:  " + HttpUtility.HtmlEncode(chave) + "-" + HttpUtility.HtmlEncode(particao) + 
                                                   "<br> Instalação: " + HttpUtility.HtmlEncode(cdCliente) + " - " + HttpUtility.HtmlEncode(razao) + 
                                                   "<br> Telefone: " + HttpUtility.HtmlEncode(fone1) +
                                                   "<br> Telefone 2: " + HttpUtility.HtmlEncode(fone2) +
                                                   "<br> Modelo: " + HttpUtility.HtmlEncode(modeloCentral);
                        // The send result is not checked, so a failed e-mail does not change the
                        // returned true.
                        Boolean bRetEmail = Email.EnviarEmailMailer(usuarioService, emailOperador, strAssuntoEmail, strEmailMensagem, "", "", true);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Errors are logged and reported only as false, so callers cannot tell a
                    // failure from an unmatched client.
                    Handlers.LogHandler.WriteErrorLog((System.Reflection.MethodBase.GetCurrentMethod()).Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                    return false;
                }
            }

            return false;
        }
    }
}
