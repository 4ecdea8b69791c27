using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    #region DTOs

    /// <summary>
    /// Parâmetros para criar uma nova rota
    /// </summary>
    public class CriarRotaParams
    {
        public int codigoUnidade;
        public int codigoTecnico;
        public string usuario;
        public string descricaoRota;
        public DateTime dataInicial;
        public PontoRota pontoInicial;
        public PontoRota pontoFinal;
        public List<OsRotaDto> oss;
        /// <summary>
        /// Encoded polyline of the whole route, passed through as received.
        /// </summary>
        public string overviewPolyline;
    }

    /// <summary>
    /// Ponto de origem/destino
    /// </summary>
    public class PontoRota
    {
        public string endereco;
        public double latitude;
        public double longitude;
    }

    /// <summary>
    /// OS na rota com ordenação
    /// </summary>
    public class OsRotaDto
    {
        public int codigo;
        public int codigoOs;
        public int ordenacao;
        public bool reordenada;
        public decimal kmRota;
    }

    /// <summary>
    /// Parâmetros para alterar rota existente
    /// </summary>
    public class AlterarOsRotaParams
    {
        public long codigoRota;
        public string usuario;
        public PontoRota pontoInicial;
        public PontoRota pontoFinal;
        public List<OsRotaDto> oss;
        public string overviewPolyline;
    }

    #endregion
}
