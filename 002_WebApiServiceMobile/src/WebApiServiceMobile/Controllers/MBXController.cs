/*
 * Answers MBX calls identified by a CallID. The client is found from the OpensLigações record for
 * that call, and its receivables in ContasReceber are then checked or turned into an email record.
 * ObterDocumento only reports whether overdue and upcoming duplicates exist. RegistarEmail builds
 * the email from the unit's subject and body templates, registers it through
 * MBX.CriarNovoEmailControle, and echoes back the client data and duplicate codes. Every failure
 * is answered with 400 Bad Request and a message.
 */
using System;
using System.Linq;
using System.Web.Http;
using WebApiServiceMobile.Enums;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Results;

namespace WebApiServiceMobile.Controllers
{
    public class MBXController : ApiController
    {
        [HttpGet]
        public IHttpActionResult ObterDocumento(string callId)
        {
            if (string.IsNullOrWhiteSpace(callId))
                return BadRequest("CallID inválido");

            // Each single quote is doubled to keep the CallID inside the SQL string literal, so
            // ab'c becomes 'ab''c'; a result of 0 is treated below as no client.
            var codigoCliente = Convert.ToInt32(Funcoes.Pesquisa("Cliente", "OpensLigações", $"CallID = '{callId.Replace("'", "''")}'", false));

            if(codigoCliente == 0)
                return BadRequest($"Nenhum cliente encontrado para o CallID {callId}");

            // Each flag is true when the COUNT(1) over the filter built by MBX is above zero.
            var temDuplicatasVencidas = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "ContasReceber", MBX.RetornarFiltroVencidas(codigoCliente), false)) > 0;
            var temDuplicataAVencer   = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "ContasReceber", MBX.RetornarFiltroVencer(codigoCliente), false)) > 0;

            return Ok(new { temDuplicatasVencidas, temDuplicataAVencer });
        }

        [HttpPost]
        public IHttpActionResult RegistarEmail(ETipoBoletoMBX tipoBoleto, string callId)
        {
            // An integer cast to an enum can hold a value with no declared member, so this check
            // rejects any such tipoBoleto.
            if (!Enum.IsDefined(typeof(ETipoBoletoMBX), tipoBoleto))
                return BadRequest("Tipo do boleto inválido. (1 - Vencidos, 2 - À vencer, 3 - Ambos)");

            if (string.IsNullOrWhiteSpace(callId))
                return BadRequest("CallID inválido");

            var cliente = MBX.ObterCliente(callId);
            if (cliente == null)
                return BadRequest($"Nenhum cliente encontrado para o CallID {callId}");

            var boletos = MBX.ListarContasReceber(tipoBoleto, cliente.Codigo);
            if (!boletos.Any())
                return BadRequest($"Nenhuma duplicata encontrada para o cliente {cliente.Codigo} - {cliente.Nome} / CallID {callId}");

            var assunto = Funcoes.Pesquisa("TituloEmailMBX", "Unidades", $"CodUnidade = {cliente.Unidade}", false).ToString();
            // The [Cli.nome] placeholder in the unit's body template is replaced by the client's
            // name.
            var corpo = Funcoes.Pesquisa("CorpoEmailMBX", "Unidades", $"CodUnidade = {cliente.Unidade}", false).ToString()
                .Replace("[Cli.nome]", cliente.Nome);

            // Duplicate codes 10 and 11 become the single string "10,11".
            var codigosDuplicatas = string.Join(",", boletos.Select(x => x.CodigoDuplicata));

            var registrado = MBX.CriarNovoEmailControle(cliente.Email, assunto, corpo, cliente.Codigo, codigosDuplicatas, cliente.Empresa);

            if (!registrado)
                return BadRequest($"Um problema ocorreu durante o envio de email para o cliente {cliente.Codigo} - {cliente.Nome} / CallID {callId}");

            var retorno = new MBXResult();
            retorno.Cliente = cliente.Codigo;
            retorno.Documento = cliente.Documento;
            retorno.Telefone = cliente.Telefone;
            retorno.Email = cliente.Email;
            retorno.OpcaoInformada = (int)tipoBoleto;
            foreach(var b in boletos)
            {
                retorno.Duplicatas.Add(new MBXDuplicata {
                    Codigo = b.CodigoDuplicata
                });
            }

            return Ok(retorno);
        }
    }
}
