/*
 * Looks up a numeric CPF or CNPJ document and returns a Serasa object filled with the result. The
 * result comes either from a recent ConsultasSPC row or from a new
 * ServicePagamento.Pagamentos.ConsultaSerasa call, which is then saved to ConsultasSPC.
 * efetuarPesquisa resolves the company's unit and reads a day count for that unit. It then formats
 * the document and takes the highest CodInterno among that document's rows newer than the cutoff.
 * consultaHistoricoSerasa repeats that lookup but returns only the row's date. Each database step
 * opens its own SqlConnection, and failures reach callers as a plain Exception carrying the
 * original message.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using FluorineFx;
using WebApiServiceMobile.Handlers;

/// <summary>
/// Instances serve two roles: the remoting service, and the record it returns, whose public fields
/// carry the lookup result back to the caller.
/// </summary>
[RemotingServiceAttribute]
public class Serasa
{
    #region VARIÁVEIS PUBLICAS
    /// <summary>
    /// CodInterno of the ConsultasSPC row behind this result; 0 means no row was found or saved.
    /// </summary>
    public int codConsulta;
    public int codCliente;
    public int codProspect;
    public DateTime dataConsulta;
    public string usuario;
    public string documento;
    public bool restricao;
    public string htmlRetorno;
    public string xmlRetorno;
    public string nome;
    public string fantasia;
    public string endereco;
    public string numero;
    public string bairro;
    public string cidade;
    public string estado;
    public string cep;
    public string rg;
    public string inscricao;
    public string email;
    public string telefone;
    public string celular;
    public string fax;
    public string complemento;
    #endregion

    public Serasa() { }

    /// <summary>
    /// Builds and returns a new Serasa and leaves this instance untouched. codEmpresa picks both
    /// the unit used for history and validity and the credentials read from Empresas. When
    /// utilizaHistorico is false, a new external lookup is made even if a valid stored row exists.
    /// </summary>
    public Serasa efetuarPesquisa(string usuario, string documento, int codEmpresa, bool utilizaHistorico)
    {
        try
        {
            LogHandler.WriteAlertLog(string.Format("efetuarPesquisa({0}, {1}, {2}, {3})", usuario, documento, codEmpresa, utilizaHistorico), "Serasa");

            Serasa serasa = new Serasa();

            // The unit found here is used twice: it scopes the validity setting and is written as
            // Unidade on any new history row.
            var codUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa));

            // The value is used as a count of days in AddDays below.
            int diasValidadeSerasa = Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=240 And Unidade=" + codUnidade));

            //Formatar CPF/CNPJ 
            string cpfFmtado = "", uf = "";
            // Input must be digits only, or Convert.ToUInt64 throws. Any length other than 11
            // takes the 14-digit mask, so "12345678901" becomes "123.456.789-01" and
            // "12345678000195" becomes "12.345.678/0001-95". Leading zeros dropped by the numeric
            // conversion come back through zero padding, so "01234567890" becomes
            // "012.345.678-90".
            if (documento.Length == 11)
            {
                ulong cpfValue = Convert.ToUInt64(documento);
                cpfFmtado = String.Format(@"{0:000\.000\.000\-00}", cpfValue);
            }
            else
            {
                ulong cpfValue = Convert.ToUInt64(documento);
                cpfFmtado = String.Format(@"{0:00\.000\.000\/0000\-00}", cpfValue);
            }

            //Consultar histórico SERASA pela validade configurada no cadastro da matriz
            serasa.codConsulta = Convert.ToInt32(Funcoes.dMax("CodInterno", "ConsultasSPC", "Documento='" + cpfFmtado + "' And Consulta>='" + DateTime.Now.AddDays(-diasValidadeSerasa).ToString("MM/dd/yyyy") + " 00:00:00'"));

            // The filter keeps rows whose Consulta falls on or after midnight diasValidadeSerasa
            // days ago. With 30 days, a row from 29 days ago counts but one from 31 days ago does
            // not. A result of 0 means no valid row.
            if (serasa.codConsulta != 0 && utilizaHistorico) //Trazer o histórico salvo encima de consulta valida
            {
                using (var con = new SqlConnection(Funcoes.ConnString()))
                {
                    con.Open();
                    using (var cmd = new SqlCommand())
                    {
                        cmd.CommandText = "Select * From ConsultasSPC Where CodInterno=" + serasa.codConsulta;
                        cmd.Connection = con;
                        using (var rst = cmd.ExecuteReader())
                        {
                            // If the row cannot be read, every field except codConsulta keeps its
                            // default value.
                            if (rst.Read())
                            {
                                serasa.codCliente = Convert.ToInt32(Funcoes.DbNull(rst, "CodCliente"));
                                serasa.codProspect = Convert.ToInt32(Funcoes.DbNull(rst, "CodProspect"));
                                serasa.dataConsulta = Convert.ToDateTime(Funcoes.DbNull(rst, "Consulta"));
                                serasa.usuario = Convert.ToString(Funcoes.DbNull(rst, "Usuário"));
                                serasa.documento = Convert.ToString(Funcoes.DbNull(rst, "Documento"));
                                serasa.restricao = Convert.ToBoolean(Funcoes.DbNull(rst, "ComRestrição"));
                                serasa.htmlRetorno = Convert.ToString(Funcoes.DbNull(rst, "HTMLRetorno"));
                                serasa.xmlRetorno = Convert.ToString(Funcoes.DbNull(rst, "XMLRetorno"));
                                serasa.nome = Convert.ToString(Funcoes.DbNull(rst, "Nome"));
                                serasa.fantasia = Convert.ToString(Funcoes.DbNull(rst, "Fantasia"));
                                serasa.endereco = Convert.ToString(Funcoes.DbNull(rst, "Endereço"));
                                serasa.numero = Convert.ToString(Funcoes.DbNull(rst, "NumCasa"));
                                serasa.bairro = Convert.ToString(Funcoes.DbNull(rst, "Bairro"));
                                serasa.cidade = Convert.ToString(Funcoes.DbNull(rst, "Cidade"));
                                serasa.estado = Convert.ToString(Funcoes.DbNull(rst, "Estado"));
                                serasa.cep = Convert.ToString(Funcoes.DbNull(rst, "Cep"));
                                serasa.rg = Convert.ToString(Funcoes.DbNull(rst, "RG"));
                                serasa.inscricao = Convert.ToString(Funcoes.DbNull(rst, "Inscrição"));
                                serasa.email = Convert.ToString(Funcoes.DbNull(rst, "Email"));
                                serasa.telefone = Convert.ToString(Funcoes.DbNull(rst, "Telefone"));
                                serasa.celular = Convert.ToString(Funcoes.DbNull(rst, "Celular"));
                                serasa.fax = Convert.ToString(Funcoes.DbNull(rst, "Fax"));
                                serasa.complemento = Convert.ToString(Funcoes.DbNull(rst, "Complemento"));
                            }
                        }
                    }
                }
            }
            else //Refazer a consulta na SERASA e salvar
            {
                bool producao = false;
                string manifestanteCNPJ = "";
                string manifestanteSenha = "";
                string tipoConsulta = "";

                using (var con = new SqlConnection(Funcoes.ConnString()))
                {
                    con.Open();
                    using (var cmd = new SqlCommand())
                    {
                        // If no Empresas row matches, the settings keep their empty starting
                        // values, and the check below then throws.
                        cmd.CommandText = "Select SerasaProducao, SerasaUsuário, SerasaSenha, SerasaScore, SerasaTipoConsulta, UF From Empresas Where CodEmpresa=" + codEmpresa;
                        cmd.Connection = con;
                        using (var rst = cmd.ExecuteReader())
                        {
                            if (rst.Read())
                            {
                                producao = Convert.ToBoolean(Funcoes.DbNull(rst, "SerasaProducao"));
                                var score = Convert.ToBoolean(Funcoes.DbNull(rst, "SerasaScore"));
                                manifestanteCNPJ = Convert.ToString(Funcoes.DbNull(rst, "SerasaUsuário"));
                                manifestanteSenha = Convert.ToString(Funcoes.DbNull(rst, "SerasaSenha"));
                                tipoConsulta = Convert.ToString(Funcoes.DbNull(rst, "SerasaTipoConsulta"));
                                uf = Convert.ToString(Funcoes.DbNull(rst, "UF"));

                                // An empty SerasaTipoConsulta falls back to "N".
                                if (tipoConsulta.Equals(""))
                                    tipoConsulta = "N";
                            }
                        }
                    }
                }

                // An empty SerasaUsuário, whether missing or blank, stops the lookup before any
                // external call is made.
                if (manifestanteCNPJ.Equals(""))
                    throw new Exception("É necessário configurar a integração com o Serasa");

                ServicePagamento.Pagamentos pagamentosWS = new ServicePagamento.Pagamentos();
                // These locals are given starting values because C# requires ref arguments to be
                // definitely assigned; the service call then overwrites them.
                bool serasaRestricao = false;
                string serasaXMLRetorno = "";
                string serasaNome = "";
                string serasaFantasia = "";
                string serasaEndereco = "";
                string serasaNumero = "";
                string serasaBairro = "";
                string serasaCidade = "";
                string serasaEstado = "";
                string serasaCep = "";
                string serasaRG = "";
                string serasaInscricao = "";
                string serasaEmail = "";
                string serasaTelefone = "";
                string serasaCelular = "";
                string serasaFax = "";
                string serasaComplemento = "";
                string htmlRetorno = "";
                string erroRetorno = "";
                // This sets the protocol on the static ServicePointManager, so it applies
                // process-wide to later outbound connections, not only to this call.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                // documento is passed by ref, so the value stored and returned below is whatever
                // the service leaves in it.
                pagamentosWS.ConsultaSerasa(ref documento, producao, manifestanteCNPJ, manifestanteSenha, tipoConsulta, ref serasaRestricao, ref serasaXMLRetorno, ref htmlRetorno, ref serasaNome, ref serasaFantasia, ref serasaEndereco, ref serasaNumero, ref serasaBairro, ref serasaCidade, ref serasaEstado, ref serasaCep, ref serasaRG, ref serasaInscricao, ref serasaEmail, ref serasaTelefone, ref serasaCelular, ref serasaFax, ref serasaComplemento, ref erroRetorno, uf);
                // Any non-empty error text aborts the lookup here, so nothing is written to
                // ConsultasSPC.
                if (erroRetorno != "")
                    throw new Exception("Ocorreram erros ao consultar o Serasa \n" + erroRetorno);

                //Montar resultado da pesquisa
                serasa.usuario = usuario;
                // This is the raw document as returned by the service call, not the formatted
                // cpfFmtado used in the history search.
                serasa.documento = documento;
                serasa.restricao = serasaRestricao;
                serasa.htmlRetorno = htmlRetorno;
                serasa.xmlRetorno = serasaXMLRetorno;
                serasa.nome = serasaNome;
                serasa.fantasia = serasaFantasia;
                serasa.endereco = serasaEndereco;
                serasa.numero = serasaNumero;
                serasa.bairro= serasaBairro;
                serasa.cidade = serasaCidade;
                serasa.estado = serasaEstado;
                serasa.cep = serasaCep;
                serasa.rg = serasaRG;
                serasa.inscricao = serasaInscricao;
                serasa.email = serasaEmail;
                serasa.telefone = serasaTelefone;
                serasa.celular = serasaCelular;
                serasa.fax = serasaFax;
                serasa.complemento = serasaComplemento;

                //Inserir no historico de pesquisas SERASA
                using (var con = new SqlConnection(Funcoes.ConnString()))
                {
                    con.Open();
                    using (var cmd = new SqlCommand())
                    {
                        // Consulta is stamped by the server with GetDate(). CodCliente and
                        // CodProspect are not written, so a fresh result leaves codCliente and
                        // codProspect at 0.
                        cmd.CommandText = "INSERT INTO ConsultasSPC (Consulta, Usuário, Documento, ComRestrição, XMLRetorno, HTMLRetorno, Nome, Fantasia, Endereço, NumCasa, Bairro, Cidade, Estado, CEP, RG, Inscrição, Email, Telefone, Celular, Fax, Complemento, Unidade) VALUES (GetDate(), @Usuario, @Documento, @ComRestricao, @XMLRetorno, @HTMLRetorno, @Nome, @Fantasia, @Endereco, @NumCasa, @Bairro, @Cidade, @Estado, @CEP, @RG, @Inscricao, @Email, @Telefone, @Celular, @Fax, @Complemento, @Unidade)";
                        cmd.Connection = con;
                        cmd.Parameters.Add("@Usuario", System.Data.SqlDbType.NVarChar).Value = serasa.usuario;
                        cmd.Parameters.Add("@Documento", System.Data.SqlDbType.NVarChar).Value = serasa.documento;
                        cmd.Parameters.Add("@ComRestricao", System.Data.SqlDbType.Bit).Value = serasa.restricao;
                        cmd.Parameters.Add("@XMLRetorno", System.Data.SqlDbType.NVarChar).Value = serasa.xmlRetorno;
                        cmd.Parameters.Add("@HTMLRetorno", System.Data.SqlDbType.NVarChar).Value = serasa.htmlRetorno;
                        cmd.Parameters.Add("@Nome", System.Data.SqlDbType.NVarChar).Value = serasa.nome;
                        cmd.Parameters.Add("@Fantasia", System.Data.SqlDbType.NVarChar).Value = serasa.fantasia;
                        cmd.Parameters.Add("@Endereco", System.Data.SqlDbType.NVarChar).Value = serasa.endereco;
                        cmd.Parameters.Add("@NumCasa", System.Data.SqlDbType.NVarChar).Value = serasa.numero;
                        cmd.Parameters.Add("@Bairro", System.Data.SqlDbType.NVarChar).Value = serasa.bairro;
                        cmd.Parameters.Add("@Cidade", System.Data.SqlDbType.NVarChar).Value = serasa.cidade;
                        cmd.Parameters.Add("@Estado", System.Data.SqlDbType.NVarChar).Value = serasa.estado;
                        cmd.Parameters.Add("@CEP", System.Data.SqlDbType.NVarChar).Value = serasa.cep;
                        cmd.Parameters.Add("@RG", System.Data.SqlDbType.NVarChar).Value = serasa.rg;
                        cmd.Parameters.Add("@Inscricao", System.Data.SqlDbType.NVarChar).Value = serasa.inscricao;
                        cmd.Parameters.Add("@Email", System.Data.SqlDbType.NVarChar).Value = serasa.email;
                        cmd.Parameters.Add("@Telefone", System.Data.SqlDbType.NVarChar).Value = serasa.telefone;
                        cmd.Parameters.Add("@Celular", System.Data.SqlDbType.NVarChar).Value = serasa.celular;
                        cmd.Parameters.Add("@Fax", System.Data.SqlDbType.NVarChar).Value = serasa.fax;
                        cmd.Parameters.Add("@Complemento", System.Data.SqlDbType.NVarChar).Value = serasa.complemento;
                        cmd.Parameters.Add("@Unidade", System.Data.SqlDbType.Int).Value = codUnidade;
                        cmd.ExecuteNonQuery();

                        // The unfiltered MAX(CodInterno) over the whole table is taken as the id
                        // of the row just inserted. It replaces any codConsulta found by the
                        // history search when utilizaHistorico was false.
                        serasa.codConsulta = Convert.ToInt32(Funcoes.Pesquisa("MAX(CodInterno)", "ConsultasSPC", ""));
                    }
                }
            }

            return serasa;
        }
        catch (Exception ex)
        {
            // The failure is logged under "Serasa", then rethrown as a new Exception that keeps
            // only the message, so the original exception type and stack trace do not reach the
            // caller.
            LogHandler.WriteErrorLog("efetuarPesquisa", string.Format("{0}", ex.Message), "Serasa");
            throw (new Exception(ex.Message));
        }
    }

    /// <summary>
    /// Returns the Consulta date of the newest valid stored lookup for the document, or
    /// default(DateTime), which equals DateTime.MinValue, when there is none. As a side effect it
    /// overwrites this.codConsulta.
    /// </summary>
    public DateTime consultaHistoricoSerasa(string documento, int codEmpresa)
    {
        try
        {
            var codUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa));

            int diasValidadeSerasa = Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=240 And Unidade=" + codUnidade));

            //Formatar CPF/CNPJ 
            string cpfFmtado = "";
            // This uses the same masks as efetuarPesquisa, and the two must stay identical so that
            // both methods match the same Documento values.
            if (documento.Length == 11)
            {
                ulong cpfValue = Convert.ToUInt64(documento);
                cpfFmtado = String.Format(@"{0:000\.000\.000\-00}", cpfValue);
            }
            else
            {
                ulong cpfValue = Convert.ToUInt64(documento);
                cpfFmtado = String.Format(@"{0:00\.000\.000\/0000\-00}", cpfValue);
            }

            //Consultar histórico SERASA pela validade configurada no cadastro da matriz
            this.codConsulta = Convert.ToInt32(Funcoes.dMax("CodInterno", "ConsultasSPC", "Documento='" + cpfFmtado + "' And Consulta>='" + DateTime.Now.AddDays(-diasValidadeSerasa).ToString("MM/dd/yyyy") + " 00:00:00'"));

            if (codConsulta != 0) //Trazer a data do histórico salvo
                return Convert.ToDateTime(Funcoes.Pesquisa("Consulta", "ConsultasSPC", "CodInterno=" + codConsulta));
            else
                return new DateTime();
        }
        catch (Exception ex)
        {
            // Unlike efetuarPesquisa, this path writes no log entry before rethrowing with the
            // message only.
            throw (new Exception(ex.Message));
        }
    }
}
