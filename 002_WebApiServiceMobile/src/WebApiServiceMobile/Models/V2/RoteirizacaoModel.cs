/*
 * Data structs for route planning: parameters for searching routes and technicians, the OS record
 * placed on a route, an aggregate of the lookup lists and current filter, and small
 * code-and-description pairs. All are value types, so assigning one copies its fields, while the
 * lists inside stay shared between the copies.
 */
using System;
using System.Collections.Generic;
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Unlike FiltroRota, the date bounds here are DateTime values, so callers send already parsed
    /// dates.
    /// </summary>
    public struct BuscarRotasParams
    {
        public List<int> unidades;
        public string status;
        public DateTime dataInicial;
        public DateTime dataFinal;
        public int codigoTecnico;
    }

    /// <summary>
    /// Coordinates are kept as strings, and the DateTime fields that may not apply hold
    /// default(DateTime) when they are not set.
    /// </summary>
    public struct OSs
    {
        public int codInterno;
        public int numOs;
        public int planilha;
        public Tecnico tecnico;
        public DateTime dataAbertura;
        public DateTime dataAgendamento;
        public DateTime previsaoFechamento;
        public string operacao;
        public string prioridade;
        public string defeito;
        public string observacao;
        public string endereco;
        public string contato;
        public string nomeCliente;
        public string latitude;
        public string longitude;
        public string status;
        public string tipo;
        public bool possuiRotasAnteriores;
        public bool reordenada;
        public bool osComCoordsInvalida;
        public bool osEmAtendimento;
        public bool atendidaRoteirizacao;
        public bool usaSigma;
        /// <summary>
        /// Internal notes are a list, so one order can carry several of them.
        /// </summary>
        public List<ObservacaoInternaOS> observacaoInterna;
        public DateTime dataReabertura;
        public string usuarioReabertura;
        public string motivoReabertura;
        /// <summary>
        /// Held by value, so an unset distance has 0 as its number and null as its description.
        /// </summary>
        public Distancia distancia;
    }

    public struct BuscarTecnicosParams
    {
        public List<int> unidades;
        public List<string> status;
    }

    /// <summary>
    /// Embeds a FiltroOSs struct, so each instance carries its own copy of the filter fields
    /// alongside the lookup lists.
    /// </summary>
    public struct DadosRoteirizacao
    {
        public List<SupervisorTecnico> supervisores;
        public List<ModalidadeOs> modalidadeOs;
        public List<DefeitoOS> defeitosOs;
        public List<Tecnico> tecnicos;
        public FiltroOSs filtroOSs;
        public Rota objRota;
        public List<AtividadesCliente> atividades;
        public List<string> cidades;
        /// <summary>
        /// Neighbourhoods here are Bairro records that carry their city, while FiltroOSs keeps
        /// plain strings.
        /// </summary>
        public List<Bairro> bairros;
    }

    public struct DefeitoOS
    {
        public int codSigma;
        public string descricao;
    }

    /// <summary>
    /// Keeps a decimal value next to a descriptive string for the same distance.
    /// </summary>
    public struct Distancia
    {
        public decimal distanciaNum;
        public string descricao;
    }

    public struct AtividadesCliente
    {
        public int codAtividade;
        public string descricao;
    }

    public struct Bairro
    {
        public int codBairro;
        public string descricao;
        public string cidade;
    }
    
    public struct Area
    {
        public int codigo;
        public string descricao;
    }
}
