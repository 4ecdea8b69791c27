using System;
using System.Net;
using System.Reflection;
using System.Web.Helpers;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Endereco
    {
        public string cep;

        public string geoLatitude;

        public string geoLongitude;

        /// <summary>
        /// Stores the coordinates of the given postal code as text in geoLatitude and geoLongitude.
        /// </summary>
        private void buscarCoordenadas(string cep, bool trocaCep = true)
        {
            try
            {
                var requisicao = WebRequest.Create(string.Format("https://maps.googleapis.com/maps/api/geocode/json?address={0}&key={1}&region=br", Uri.EscapeDataString(cep), Uri.EscapeDataString(_TOKEN_GEOCODING_API)));

                using (var resposta = requisicao.GetResponse())
                using (var dados = resposta.GetResponseStream())
                {
                    if (dados != null)
                    {
                        using (var leitura = new System.IO.StreamReader(dados))
                        {
                            var obj = Json.Decode(leitura.ReadToEnd());

                            if (obj.status != "OK")
                            {
                                // The retry passes false, so a second failure throws instead of
                                // recursing again.
                                if (!trocaCep)
                                {
                                    throw new Exception("Digite um CEP válido!");
                                }

                                var _cep = cep.Split('-');

                                // Only this prefix is retried; any other failing code leaves the
                                // coordinates as they were. A code without a hyphen never matches.
                                if (_cep[0] == "95701")
                                {
                                    // For example, 95701-123 is retried as 95700-000.
                                    _cep[0] = "95700";
                                    cep = _cep[0] + "-000";
                                    buscarCoordenadas(cep, false);
                                }
                            }
                            else
                            {
                                // Convert.ToString follows the current culture, which can write a
                                // decimal comma.
                                geoLatitude = Convert.ToString(obj.results[0].geometry.location.lat).Replace(",", ".");
                                geoLongitude = Convert.ToString(obj.results[0].geometry.location.lng).Replace(",", ".");
                            }
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, erro.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception(erro.Message);
            }
        }
    }
}
