/*
 * SOAP client over SoapHttpClientProtocol for one remote operation, ConsultaSerasa. The
 * constructor sets the endpoint before any call. ConsultaSerasa sends all its arguments in one
 * synchronous request, then copies the reply back into its ref parameters, leaving the plain
 * inputs untouched.
 */
using System.ComponentModel;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ServicePagamento
{
    /// <summary>
    /// Proxy (referência web ASMX) do serviço Pagamentos, que faz a consulta ao Serasa. O endereço
    /// vem da configuração "ServicePagamento.Pagamentos" (appSettings).
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "PagamentosSoap", Namespace = "http://tempuri.org/")]
    public class Pagamentos : SoapHttpClientProtocol
    {
        public Pagamentos()
        {
            // Read at construction, so a change in configuration applies only to instances created
            // afterwards.
            Url = ConfigurationManager.AppSettings["ServicePagamento.Pagamentos"];
        }

        /// <summary>
        /// The action and namespaces must match the service's WSDL. Literal with Wrapped sends the
        /// parameters as child elements of one ConsultaSerasa element.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/ConsultaSerasa", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void ConsultaSerasa(ref string documento, bool producao, string manifestanteCNPJ, string manifestanteSenha, string tipoConsulta,
            ref bool restricao, ref string xmlRetorno, ref string htmlRetorno, ref string nome, ref string fantasia, ref string endereco,
            ref string numero, ref string bairro, ref string cidade, ref string estado, ref string cep, ref string rg, ref string inscricao,
            ref string email, ref string telefone, ref string celular, ref string fax, ref string complemento, ref string erro, string uf)
        {
            // Arguments go by position in the method's parameter order, with ref values included
            // as inputs. Reordering the array or the signature mismatches them.
            object[] results = Invoke("ConsultaSerasa", new object[] {
                documento, producao, manifestanteCNPJ, manifestanteSenha, tipoConsulta,
                restricao, xmlRetorno, htmlRetorno, nome, fantasia, endereco,
                numero, bairro, cidade, estado, cep, rg, inscricao,
                email, telefone, celular, fax, complemento, erro, uf });

            // For a void method the result array holds only the ref parameters, in signature
            // order, so index 0 is documento and 19 is erro. producao, the credentials,
            // tipoConsulta and uf are not returned.
            documento = (string)results[0];
            restricao = (bool)results[1];
            xmlRetorno = (string)results[2];
            htmlRetorno = (string)results[3];
            nome = (string)results[4];
            fantasia = (string)results[5];
            endereco = (string)results[6];
            numero = (string)results[7];
            bairro = (string)results[8];
            cidade = (string)results[9];
            estado = (string)results[10];
            cep = (string)results[11];
            rg = (string)results[12];
            inscricao = (string)results[13];
            email = (string)results[14];
            telefone = (string)results[15];
            celular = (string)results[16];
            fax = (string)results[17];
            complemento = (string)results[18];
            erro = (string)results[19];
        }
    }
}
