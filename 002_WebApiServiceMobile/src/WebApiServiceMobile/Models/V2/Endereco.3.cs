using WebApiServiceMobile.dao;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Util;
using System;
using System.IO;
using System.Net;

using System.Web.Helpers;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Endereco
    {
        public string endereco;
        public string bairro;
        public string cidade;
        public string estado;
        public string uf;
        public string cep;

        public Endereco buscaEnderecoCEPViaCep(string cep)
        {
            try
            {
                Endereco endereco = new Endereco();
                // The CEP is escaped because it is placed inside the URL path; the JSON endpoint
                // returns one object per code.
                string url = string.Format("http://viacep.com.br/ws/{0}/json/", Uri.EscapeDataString(cep));
                using (Stream stream = WebRequest.Create(url).GetResponse().GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            var data = Json.Decode(sr.ReadToEnd());
                            // The service answers an unknown code with an "erro" member instead of
                            // address fields, so a null erro means the lookup matched.
                            if (data.erro == null)
                            {
                                endereco.cep = data.cep;
                                endereco.endereco = data.logradouro;
                                endereco.bairro = data.bairro;
                                endereco.cidade = data.localidade;
                                endereco.estado = data.uf;
                                // Passes the caller's cep rather than the service's formatted
                                // data.cep.
                                endereco.buscarCoordenadas(cep, true);
                            }
                            else
                            {
                                // Thrown inside the try, so it is logged below like any other
                                // failure.
                                throw new Exception("Digite um CEP válido!");
                            }
                        }
                    }
                }

                return endereco;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
                // Rethrows with only the message, so the caller loses the original exception type
                // and stack trace.
                throw new Exception(e.Message);
            }
        }
    }
}
