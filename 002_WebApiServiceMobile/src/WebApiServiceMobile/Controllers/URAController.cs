/*
 * Answers two telephony-style requests for a customer document. GetDocument runs three COUNT(1)
 * lookups through Funcoes.Pesquisa: is the document a known client, and if so, does it have
 * overdue or upcoming receivables. PostFiles lists the document's boletos and generates a file
 * path for each. It groups the boletos by client, emails each client's set, and returns one
 * history entry per client marking success "S" or error "E".
 */
using System;
using WebApiServiceMobile.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using static WebApiServiceMobile.Models.URA;

namespace WebApiServiceMobile.Controllers
{
    public class URAController : ApiController
    {
        [HttpGet]
        public ResponseGET GetDocument(string documento)
        {
            // Runs before any lookup, so the queries below happen after this configuration step.
            Funcoes.criaUraIntegracaoConfig();

            ResponseGET objResponse = new ResponseGET();
            // A client count greater than zero makes the document valid.
            objResponse.valido = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "Clientes", retornaFiltro(documento))) > 0;

            // For an unknown document, vencidos and avencer keep their default false.
            if (objResponse.valido)
            {
                objResponse.vencidos = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "ContasReceber", retornaFiltroVencidas(documento))) > 0;
                objResponse.avencer = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "ContasReceber", retornaFiltroVencer(documento))) > 0;
            }

            return objResponse;
        }

        [HttpPost]
        public List<UraHistorico> PostFiles([FromBody]ParameterPost param)
        {
            List<DadosBoletoURA> listaBoletos = listaContasCliente(param.documento, param.statusBoleto);

            List<UraHistorico> historicosUra = new List<UraHistorico>();

            if (listaBoletos.Any())
            {
                // The folder is read once and reused for every boleto.
                string pathPdf = Funcoes.RetornaPastaPDF();

                // Gera os PDFs
                listaBoletos.ForEach(bol => { bol.caminho = (bol.codBanco == 900 ? "" : $"{pathPdf}") + Boleto.GerarBoletoBancarioComDados(bol.nossoNumero, bol.codCliente, bol.codBanco); });


                // Each group key is a codCliente. The first boleto of a client's set supplies the
                // email, name and code used for sending and logging.
                listaBoletos.GroupBy(b => b.codCliente).ToList().ForEach(bol =>
                {
                    List<DadosBoletoURA> boletosCliente = listaBoletos.Where(v => v.codCliente == bol.Key).ToList();

                    // FUNÇÃO DE ENVIAR
                    if (boletosCliente[0].email != "")
                    {

                        // Element 0 holds a status code and element 1 a message.
                        string[] retornoEnvio = enviarEmail(boletosCliente);

                        switch (retornoEnvio[0])
                        {
                            case "0":
                                historicosUra.Add(gravarHistorico(boletosCliente[0], param, "S", retornoEnvio[1]));
                                break;
                            // Codes "1" and "2" both log a SAC error and add an "E" history entry.
                            // Any other code adds no history entry for that client.
                            case "1":
                            case "2":
                                gravarSacErro(boletosCliente[0].codCliente, boletosCliente[0].nomeCliente, retornoEnvio[1], param.statusBoleto);
                                historicosUra.Add(gravarHistorico(boletosCliente[0], param, "E", retornoEnvio[1]));
                                break;
                        }
                    }
                    else
                    {
                        // A client without an email is recorded as an error, and no send is
                        // attempted.
                        gravarSacErro(boletosCliente[0].codCliente, boletosCliente[0].nomeCliente, "E-mail não configurado para cliente.", param.statusBoleto);
                        historicosUra.Add(gravarHistorico(boletosCliente[0], param, "E", $"E-mail não configurado para cliente {boletosCliente[0].codCliente} - {boletosCliente[0].nomeCliente}"));
                    }
                });

                return historicosUra;
            }
            else
            {
                // With no boletos the returned list is empty.
                return historicosUra;
            }
        }
    }
}
