/*
 * Computes the straight-line distance over a sphere of radius 6371 km by the haversine formula,
 * returned in kilometres, metres or nautical miles.
 */
using System;
using WebApiServiceMobile.Enums;

namespace WebApiServiceMobile.Models.Util
{
    public static class GeolocalizacaoUtil
    {
        private const double RAIO_TERRA_KM = 6371.0;

        /// <summary>
        /// Distância em linha reta (fórmula de haversine) entre dois pontos, na unidade pedida.
        /// </summary>
        public static double calcularDistancia(double latitude1, double longitude1, double latitude2, double longitude2, UnidadeMedidaEnum unidade)
        {
            double dLat = Radianos(latitude2 - latitude1);
            double dLon = Radianos(longitude2 - longitude1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                     + Math.Cos(Radianos(latitude1)) * Math.Cos(Radianos(latitude2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Multiplies the central angle by the radius. One degree of latitude along a meridian
            // gives 6371 × π / 180 ≈ 111.19 km.
            double km = RAIO_TERRA_KM * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            switch (unidade)
            {
                case UnidadeMedidaEnum.METRO:
                    return km * 1000;
                case UnidadeMedidaEnum.MILHA_NAUTICA:
                    // One nautical mile is 1.852 km, so 111.19 km is about 60.04 nautical miles.
                    return km / 1.852;
                // Any other enum value, kilometres included, returns kilometres.
                default:
                    return km;
            }
        }

        private static double Radianos(double graus)
        {
            return graus * Math.PI / 180;
        }
    }
}
