/*
 * Exposes the HTTP endpoints used by a client authorised under the "Horus" role, covering login,
 * the current integration version, unit lists, filter data, technician and seller lists and map
 * positions, employee images, timelines and service-order points. Each action checks a few
 * required inputs, hands the real work to static or instance methods in the Models.V2 layer, and
 * wraps the result in a 200 response. The controller keeps no state between requests: every action
 * builds its own model objects or calls static methods. Failures come back as a 500 whose body is
 * the exception message, and most catch blocks also write to the error log first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers {
    public class HorusController : ApiController {
        [Authorize(Roles = "Horus")]
        [HttpPost]
        public System.Net.Http.HttpResponseMessage loginHorus([FromBody] LoginHorusParams objLogin) {
            try {
                UsuarioLogado usuario = new Models.V2.Horus().validaAcessoUsuarioHorus(objLogin.usuario, objLogin.senha, objLogin.unidade, objLogin.versaoApp);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, usuario);
            }
            catch (Exception ex) {
                // The method and class names from reflection label the log entry. The client then
                // receives only the exception message.
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Being a struct, a missing or partial JSON body still yields an instance, with null
        /// strings and zero for any absent field, rather than a null parameter.
        /// </summary>
        public struct LoginHorusParams {
            public string usuario;
            /// <summary>
            /// Sent and forwarded as plain text inside the struct, exactly as received.
            /// </summary>
            public string senha;
            public int unidade;
            public string versaoApp;
        }

        [Route("api/versao-integra")]
        [HttpGet]
        public async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> BuscarVersaoIntegra() {
            try {
                // The local version is read synchronously. Only the current version is awaited, so
                // the two lookups run one after the other, not in parallel.
                var versaoLocal = Funcoes.RetornaVersaoIntegraLocal();
                var versaoAtual = await Funcoes.RetornaVersaoIntegraAtual();

                // The anonymous object is serialised with property names taken from the two local
                // variables, so renaming either variable changes the JSON field names the client
                // reads.
                var dadosRetorno = new {
                    versaoLocal,
                    versaoAtual
                };

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, dadosRetorno);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                // An exception from either version lookup ends here, so the client never gets a
                // partial result with only one of the two versions.
                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }



        /* ########## START VERSÃO 2.0 ########## */

        [Authorize(Roles = "Horus")]
        [Route("api/horus/unidades")]
        [HttpGet]
        public System.Net.Http.HttpResponseMessage BuscarUnidadesUsuario(string usuario) {
            try {
                // A null, empty or whitespace-only user is answered with 403 and a fixed message,
                // not 400, and no lookup is attempted.
                if (string.IsNullOrWhiteSpace(usuario)) {
                    return Request.CreateResponse(System.Net.HttpStatusCode.Forbidden, "É obrigatório o envio do usuário para o filtro das unidades");
                }

                // All of the user's units are fetched first. The segment filter on the next line
                // then decides which ones reach the client, and only its result is returned.
                var unidades = Models.V2.Unidade.BuscarUnidades(usuario);
                var unidadesLiberadas = Models.V2.Unidade.ValidarUnidadesComSegmento(unidades, Models.V2.Unidade.SegmentoUnidade.HORUS);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, unidadesLiberadas);
            }
            catch (Exception ex) {
                // This catch returns the message without writing to the error log, unlike most
                // other actions here.
                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [Route("api/horus/validar-usuario")]
        [HttpPost]
        public System.Net.Http.HttpResponseMessage LoginHorus([FromBody] LoginHorusV2Params objLogin) {
            try {
                Horus horus = new Horus();

                // A user identifier ending with the fixed domain suffix is looked up as "ADMIN"
                // instead of its own code. EndsWith(string) is case-sensitive, so a suffix written
                // in different case is not mapped. A null usuario (for example, no body) throws
                // here and ends in the generic 500 branch.
                string codigoUsuario = objLogin.usuario.EndsWith("@empresa.example") ? "ADMIN" : objLogin.usuario;

                var configuracoesUsuario = horus.BuscarConfiguracoesUsuario(codigoUsuario);
                // ValidarConfiguracoes reports a problem by returning a message. A null, empty or
                // whitespace result means the configuration passed.
                var resultadoValidacao = horus.ValidarConfiguracoes(configuracoesUsuario);

                if (!string.IsNullOrWhiteSpace(resultadoValidacao)) {
                    // The validation message itself becomes the 401 body, so the client sees the
                    // reason for the refusal.
                    return Request.CreateResponse(System.Net.HttpStatusCode.Unauthorized, resultadoValidacao);
                }

                // Any return values from these two checks are ignored, so a refusal can only stop
                // the login by throwing. The two specific catches below turn that into a 401.
                horus.ValidarUnidades(codigoUsuario);
                horus.ValidarModulo(codigoUsuario);

                // The log records the identifier as sent, upper-cased, not the mapped "ADMIN"
                // code. Because the log comes after the checks, rejected attempts are not recorded
                // here.
                Login.GravarLog(objLogin.usuario.ToUpper(), "Login", objLogin.versaoApp, "Horus");

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, configuracoesUsuario);
            }
            catch (Exceptions.InvalidRuleException ex) {
                // Rule and authorisation failures are expected outcomes. They map to 401 and are
                // not written to the error log, unlike the generic catch.
                return Request.CreateResponse(System.Net.HttpStatusCode.Unauthorized, ex.Message);
            }
            catch (Exceptions.UnauthorizedException ex) {
                return Request.CreateResponse(System.Net.HttpStatusCode.Unauthorized, ex.Message);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// No password field exists. The login relies on the identifier plus the role check on the
        /// action.
        /// </summary>
        public struct LoginHorusV2Params {
            public string usuario;
            public string versaoApp;
        }

        [Authorize(Roles = "Horus")]
        [HttpPost]
        [Route("api/horus/dados-filtros")]
        public System.Net.Http.HttpResponseMessage BuscarDadosFiltros([FromBody] BuscarDadosFiltrosParams @params) {
            try {
                // A missing body leaves unidades null, because the struct defaults. Both null and
                // an empty list are refused with 403 before any query runs.
                if (@params.unidades == null || @params.unidades?.Count == 0) {
                    return Request.CreateResponse(System.Net.HttpStatusCode.Forbidden, "É obrigatório o envio da lista de unidades para realização do filtro");
                }

                // Every list is created empty first, so each AddRange below only appends. A lookup
                // that returns null throws from AddRange and lands in the catch.
                DadosFiltros dadosFiltros = new DadosFiltros {
                    tecnicos = new List<TecnicoV2>(),
                    vendedores = new List<VendedorFiltroV2>(),
                    gerentes = new List<GerenteV2>(),
                    modalidadesOs = new List<Models.V2.HorusModels.ModalidadeOs>(),
                    empresas = new List<EmpresaV2>(),
                    atividades = new List<AtividadesCliente>(),
                    defeitosOs = new List<DefeitoOS>(),
                    bairros = new List<string>(),
                    cidades = new List<string>(),
                    areas = new List<Area>(),
                    subAreas = new List<SubArea>()
                };

                // Technicians, sellers, managers, activities and OS defects are limited to the
                // requested units. For example, unidades [3, 7] narrows those five lists to units
                // 3 and 7.
                dadosFiltros.tecnicos.AddRange(Horus.BuscarTecnicos(@params.unidades));
                dadosFiltros.vendedores.AddRange(Horus.BuscarFiltroVendedores(@params.unidades));
                dadosFiltros.gerentes.AddRange(Horus.BuscarGerentes(@params.unidades));
                // Modalities, neighbourhoods, cities, areas and sub-areas get no unit list, so
                // they are the same for every request.
                dadosFiltros.modalidadesOs.AddRange(Models.V2.Unidade.BuscarModalidadesOS());
                // The company list is the only lookup that also uses usuario. That field is not
                // validated, so a null user reaches BuscarEmpresasLiberadas as is.
                dadosFiltros.empresas.AddRange(Models.V2.Unidade.BuscarEmpresasLiberadas(@params.usuario, @params.unidades));
                dadosFiltros.atividades.AddRange(Models.V2.Unidade.BuscarAtividades(@params.unidades));
                dadosFiltros.defeitosOs.AddRange(Models.V2.Unidade.BuscarDefeitosOS(@params.unidades));
                dadosFiltros.bairros.AddRange(Models.V2.HorusRoteirizacao.BuscarBairrosComOS());
                dadosFiltros.cidades.AddRange(Models.V2.HorusRoteirizacao.BuscarCidadesComOS());
                dadosFiltros.areas.AddRange(Models.V2.HorusRoteirizacao.BuscarAreas());
                dadosFiltros.subAreas.AddRange(Models.V2.HorusRoteirizacao.BuscarSubAreas());

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, dadosFiltros);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// A body without unidades fails the check in BuscarDadosFiltros with 403, since the struct
        /// field defaults to null.
        /// </summary>
        public struct BuscarDadosFiltrosParams {
            public string usuario;
            public List<int> unidades;
        }

        [Authorize(Roles = "Horus")]
        [Route("api/horus/lista-tecnicos")]
        [HttpPost]
        public System.Net.Http.HttpResponseMessage BuscarTecnicos([FromBody] BuscarTecnicosParams buscarTecnicosParams) {
            try {
                // Count() is the LINQ extension on the unit collection. Null or empty is refused
                // with 403 before status is used.
                if (buscarTecnicosParams.unidades == null || buscarTecnicosParams.unidades.Count() == 0) {
                    return Request.CreateResponse(System.Net.HttpStatusCode.Forbidden, "É obrigatório o envio da lista de unidades para realização do filtro");
                }

                // The status value is passed through untouched, and the model method applies it
                // together with the unit list.
                var tecnicos = Horus.BuscarTecnicos(buscarTecnicosParams.unidades, buscarTecnicosParams.status);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, tecnicos);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [Route("api/horus/lista-vendedores")]
        [HttpPost]
        public System.Net.Http.HttpResponseMessage BuscarVendedores([FromBody] BuscarVendedoresParams buscarVendedoresParams) {
            try {
                // The same guard as the technician list: null or empty unidades gives 403, and no
                // query runs.
                if (buscarVendedoresParams.unidades == null || buscarVendedoresParams.unidades.Count() == 0) {
                    return Request.CreateResponse(System.Net.HttpStatusCode.Forbidden, "É obrigatório o envio da lista de unidades para realização do filtro");
                }

                // Status is forwarded unchanged alongside the unit list.
                var vendedores = Horus.BuscarVendedores(buscarVendedoresParams.unidades, buscarVendedoresParams.status);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, vendedores);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [Route("api/horus/lista-tecnicos-mapa")]
        [HttpPost]
        public System.Net.Http.HttpResponseMessage BuscarTecnicosMapa([FromBody] BuscarTecnicosMapaParams @params) {
            try {
                if (@params.unidades == null || @params.unidades.Count() == 0) {
                    return Request.CreateResponse(System.Net.HttpStatusCode.Forbidden, "É obrigatório o envio da lista de unidades para realização do filtro");
                }

                var tecnicos = Models.V2.HorusModels.HorusPontosPosicao.BuscarTecnicosMapa(@params.unidades);

                // A null or empty technician list means no narrowing by technician. Otherwise only
                // technicians whose codigo is in the list are kept.
                if (@params.tecnicos?.Count > 0) {
                    tecnicos = tecnicos.Where(tecnico => @params.tecnicos.Contains(tecnico.codigo)).ToList();
                }

                // This filter runs on the result of the previous one, so the two combine as an
                // intersection. With tecnicos [5, 9] and gerentes [2], only technician 5 or 9
                // whose codigoGerente is 2 remains.
                if (@params.gerentes?.Count > 0) {
                    tecnicos = tecnicos.Where(tecnico => @params.gerentes.Contains(tecnico.codigoGerente)).ToList();
                }

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, tecnicos);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Both optional lists are nullable reference fields, and a missing one disables its
        /// filter.
        /// </summary>
        public struct BuscarTecnicosMapaParams {
            public List<int> unidades;
            public List<int> tecnicos;
            public List<int> gerentes;
        }

        [Authorize(Roles = "Horus")]
        [Route("api/horus/lista-vendedores-mapa")]
        [HttpPost]
        public System.Net.Http.HttpResponseMessage BuscarVendedoresMapa([FromBody] BuscarVendedoresMapaParams @params) {
            try {
                if (@params.unidades == null || @params.unidades.Count() == 0) {
                    return Request.CreateResponse(System.Net.HttpStatusCode.Forbidden, "É obrigatório o envio da lista de unidades para realização do filtro");
                }

                var vendedores = Models.V2.HorusModels.HorusPontosPosicao.BuscarVendedoresMapa(@params.unidades);

                if (@params.vendedores?.Count > 0) {
                    // The lambda parameter is named tecnico, but it holds a seller entry. The
                    // match is on the seller's codigo.
                    vendedores = vendedores.Where(tecnico => @params.vendedores.Contains(tecnico.codigo)).ToList();
                }

                if (@params.gerentes?.Count > 0) {
                    // Applied after the seller filter, so sending both lists keeps only sellers
                    // that match both.
                    vendedores = vendedores.Where(tecnico => @params.gerentes.Contains(tecnico.codigoGerente)).ToList();
                }

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, vendedores);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        public struct BuscarVendedoresMapaParams {
            public List<int> unidades;
            public List<int> vendedores;
            public List<int> gerentes;
        }

        [Route("api/Horus/ObterImagemFuncionarios")]
        [HttpGet]

        public System.Net.Http.HttpResponseMessage ObtemImagemFuncionarios(long codUnidade) {
            try {
                List<ImagemFuncionario> imagens = new ImagemFuncionario().ObterImagens(codUnidade);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, imagens);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("api/horus/lista-imagens-funcionarios")]
        [HttpPost]

        public System.Net.Http.HttpResponseMessage BuscarImagensFuncionarios([FromBody] BuscarImagensParams @params) {
            try {
                // The unit list is passed through without a null or empty check, unlike the other
                // list endpoints. BuscarImagens receives exactly what the body supplied.
                List<Models.V2.ImagemFuncionario.ImagemFuncionarioV2> imagens = new ImagemFuncionario().BuscarImagens(@params.unidades);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, imagens);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        public struct BuscarImagensParams {
            public List<int> unidades;
        }

        [Authorize(Roles = "Horus")]
        [Route("api/horus/tecnico-timeline")]
        [HttpGet]
        public System.Net.Http.HttpResponseMessage BuscarTimelineTecnico(int codigoTecnico, DateTime dataInicial, DateTime dataFinal) {
            try {
                var eventos = Models.V2.HorusModels.TecnicoEventos.BuscarNotificacoes(codigoTecnico, dataInicial, dataFinal);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, eventos);
            }
            catch (Exception ex) {
                // Failures are returned without an error log entry.
                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [HttpGet]
        [Route("api/Horus/ListaPontos/OSs")]
        public System.Net.Http.HttpResponseMessage listarOSs(int unidade, int tecnico, bool listaOS, int gecom, int getec, string tipoOS = "", string unidades = "", string prioridade = "") {
            try {
                List<OSsTecnicos> listOS = Models.V2.HorusModels.HorusPontosPosicao.listarOSs(unidade, tecnico, listaOS, gecom, getec, tipoOS, unidades, prioridade);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, listOS);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [HttpGet]
        public System.Net.Http.HttpResponseMessage listaPontosFiltro(int funcionario, int tempoFiltro, int distanciaFiltro, DateTime data1, DateTime data2, string evento) {
            try {
                // The time and distance values are forwarded, unchanged, to
                // listaPontosGeocodeFiltro, which applies them.
                List<Models.V2.HorusModels.HorusPontosEventos> listaEventos = Models.V2.HorusModels.HorusPontosEventos.listaPontosGeocodeFiltro(funcionario, tempoFiltro, distanciaFiltro, data1, data2, evento);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, listaEventos);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [HttpGet]
        [Route("api/Horus/ListaPontos/ListarTecnicos")]
        public System.Net.Http.HttpResponseMessage listarTecnicos(int unidade, string unidades = "") {
            try {
                List<Tecnicos> listTecnicos = Models.V2.HorusModels.HorusPontosPosicao.ListarTecnicos(unidade, unidades);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, listTecnicos);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [HttpGet]
        public System.Net.Http.HttpResponseMessage listaTecnico(long unidade) {
            try {
                // Unlike the static calls elsewhere, this lookup goes through a new Horus
                // instance, created per request.
                List<Tecnicos> listTecnicos = new Horus().listaTecnicosHorus(unidade);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, listTecnicos);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [HttpGet]
        [Route("api/Horus/ListaPontos/ListarDadosVendedor")]
        public System.Net.Http.HttpResponseMessage listarDadosVendedor(int vendedor, string eventoVendedor, int gecom) {
            try {
                // The seller code, event string and manager code are passed on as received, and
                // the model builds the prospect timeline.
                List<Models.V2.TimelineProspect> timelineProspect = Models.V2.HorusModels.HorusPontosPosicao.listarDadosVendedor(vendedor, eventoVendedor, gecom);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, timelineProspect);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [HttpGet]
        [Route("api/Horus/ListaPontos/ListarCombosForm")]
        public System.Net.Http.HttpResponseMessage listarCombosForm(int unidade) {
            try {
                // The whole combo set for the unit comes back as one ComboForm object, not as
                // separate lists.
                ComboForm comboForm = Models.V2.HorusModels.HorusPontosPosicao.listarCombosForm(unidade);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, comboForm);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [HttpGet]
        [Route("api/Horus/ListaPontos/ModalidadeOS")]
        public System.Net.Http.HttpResponseMessage modalidadeOS() {
            try {
                // This is the same modality lookup that BuscarDadosFiltros uses, exposed on its
                // own route with no inputs.
                List<Models.V2.HorusModels.ModalidadeOs> modalidadeOs = Models.V2.Unidade.BuscarModalidadesOS();

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, modalidadeOs);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize(Roles = "Horus")]
        [HttpGet]
        [Route("api/Horus/ListaPontos/Pessoas")]
        public System.Net.Http.HttpResponseMessage listaPontos(int unidade, bool listaVendedor, string unidades = "", int getec = 0, int gecom = 0, int tecnico = 0, int vendedor = 0) {
            try {
                // All seven inputs go straight to listarPessoas, which returns people for the
                // chosen unit or units.
                List<Pessoa> listaPessoas = Models.V2.HorusModels.HorusPontosPosicao.listarPessoas(unidade, listaVendedor, unidades, getec, gecom, tecnico, vendedor);

                return Request.CreateResponse(System.Net.HttpStatusCode.OK, listaPessoas);
            }
            catch (Exception ex) {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /* ########## END VERSÃO 2.0 ########## */
    }
}
