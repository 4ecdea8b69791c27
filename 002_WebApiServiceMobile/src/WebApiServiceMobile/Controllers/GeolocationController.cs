/*
 * Authorized Web API actions record device positions and update customer coordinates. The POST
 * actions pass each position to VendasMobile.registraGeocoder, turning the numeric fields into
 * strings and the activity into an int. The PUT actions hand their work to Geolocalizacao, either
 * to its static registraGeocoder or to a new instance made for each call. Most actions write an
 * alert log under the "Geolocation" category before they hand off, and no state is kept between
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Controllers
{
    public class GeolocationController : ApiController
    {
        [Authorize,
        HttpPost]
        public int SaveGeolocation([FromBody] List<WebApiServiceMobile.Models.V2.Geolocalizacao> geoArray, bool fromBackgroundGeolocation)
        {
            // Each pass overwrites ret, so the caller gets the result of the last element's call
            // only.
            int ret = 0;

            // Every element in the batch is recorded, and fromBackgroundGeolocation plays no part.
            // An empty list records nothing and returns 0.
            foreach (WebApiServiceMobile.Models.V2.Geolocalizacao obj in geoArray)
            {
                // This batch overload passes dataEvento as the event date, as the
                // single-position overload does.
                ret = VendasMobile.registraGeocoder(obj.codCliente, obj.latitude.ToString(), obj.longitude.ToString(), Convert.ToInt32(obj.atividade), obj.precisao.ToString(), obj.dataEvento);
            }
            return ret;
        }

        [Authorize,
        HttpPost]
        public int SaveGeolocation([FromBody] WebApiServiceMobile.Models.V2.Geolocalizacao geo)
        {
            LogHandler.WriteAlertLog(string.Format("SaveGeolocation({0})", geo.ToString()), "Geolocation");
            // Convert.ToInt32 throws when atividade cannot be converted, so a bad activity value
            // fails the request before anything is recorded.
            return VendasMobile.registraGeocoder(geo.codCliente, geo.latitude.ToString(), geo.longitude.ToString(), Convert.ToInt32(geo.atividade), geo.precisao.ToString(), geo.dataEvento.ToString());
        }

        [Authorize,
        HttpPut]
        public bool geolocationLog([FromBody] dynamic geo)
        {
            LogHandler.WriteAlertLog(string.Format("geolocationLog({0})", geo.ToString()), "Geolocation");
            // The dynamic body goes to the model as it was received, and the action returns the
            // model's bool.
            return (new WebApiServiceMobile.Models.V2.Geolocalizacao()).gravaLogGeolocation(geo);
        }

        [Authorize,
        HttpPut]
        public bool registraGeolocalizacao(int codFuncionario, string latitude, string longitude, int atividade, string precisao, char evento = 'S', int codRota = 0, string informacaoBateria = "")
        {
            // When the query leaves out the optional arguments, their defaults go through
            // unchanged: event 'S', route 0 and empty battery text.
            return WebApiServiceMobile.Models.V2.Geolocalizacao.registraGeocoder(codFuncionario, latitude, longitude, atividade, precisao, evento, codRota, informacaoBateria);
        }

        [Authorize,
        HttpPut]
        public object atualizarCoordenadasCliente(string latitude, string longitude, int ordemOS, int unidade, bool atualizaSigma)
        {
            LogHandler.WriteAlertLog(String.Format("atualizarCoordenadasCliente({0}, {1}, {2}, {3}, {4}", latitude, longitude, ordemOS, unidade, atualizaSigma), "Geolocation");
            // Whatever object the model returns becomes the response body.
            return (new WebApiServiceMobile.Models.V2.Geolocalizacao()).verificaAtualizacaoEndereco(latitude, longitude, ordemOS, unidade, atualizaSigma);
        }

        [Authorize,
        Obsolete,
        HttpPut]
        public bool atualizarCoordenadasClienteObsoleto(string latitude, string longitude, int codCliente, int unidade, bool atualizaSigma)
        {
            LogHandler.WriteAlertLog(String.Format("atualizarCoordenadasClienteObsoleto({0}, {1}, {2}, {3}, {4})", latitude, longitude, codCliente, unidade, atualizaSigma), "Geolocation");
            (new WebApiServiceMobile.Models.V2.Geolocalizacao()).atualizaCoordenadasCadastroCliente(latitude, longitude, codCliente, unidade, atualizaSigma, 0);
            // The action returns true whatever the update did, and the model call always gets 0 as
            // its last argument.
            return true;
        }
    }
}
