/*
 * Public entry point for sending WhatsApp messages and listing channels; it forwards every call to
 * RalteZoController. Each send method comes as a pair: one overload takes the base uri explicitly,
 * and the other supplies the fixed default in _uri and calls its sibling. ObterCanais has no
 * default overload, so callers must always pass the base uri.
 */
using Inside.Service.RalteZo.Commands.Inputs;
using Inside.Service.RalteZo.Commands.Results;
using Inside.Service.RalteZo.Controllers;
using System.Collections.Generic;

namespace Inside.Service.RalteZo
{
    public class WhatsApp
    {
        /// <summary>
        /// Default base address for the overloads that take no uri argument; changing it redirects
        /// every such call.
        /// </summary>
        private static readonly string _uri = "https://api.beta.jalralix.app/api/v1/";
        
        public static RalteZoCommandResult EnviarMensagem(string token,
            string whatsappId, List<Mensagem> mensagens, int? ticketStatus, bool usaCanalSecreJalralix = false, string channelId = null)
        {
            return EnviarMensagem(_uri, token, whatsappId, mensagens, ticketStatus, usaCanalSecreJalralix, channelId);
        }
        
        public static RalteZoCommandResult EnviarMensagem(string uri, string token,
            string whatsappId, List<Mensagem> mensagens, int? ticketStatus, bool usaCanalSecreJalralix = false, string channelId = null)
        {
            return RalteZoController.EnviarMensagem(uri, token, whatsappId, mensagens, ticketStatus, usaCanalSecreJalralix, channelId);
        }

        /// <summary>
        /// Pairs with EnviarMensagem in the same way but targets the immediate variant; the
        /// optional channel arguments pass through unchanged.
        /// </summary>
        public static RalteZoCommandResult EnviarMensagemImediatamente(string token,
            string whatsappId, List<Mensagem> mensagens, int? ticketStatus, bool usaCanalSecreJalralix = false, string channelId = null)
        {
            return EnviarMensagemImediatamente(_uri, token, whatsappId, mensagens, ticketStatus, usaCanalSecreJalralix, channelId);
        }

        public static RalteZoCommandResult EnviarMensagemImediatamente(string uri, string token,
            string whatsappId, List<Mensagem> mensagens, int? ticketStatus, bool usaCanalSecreJalralix = false, string channelId = null)
        {
            return RalteZoController.EnviarMensagemImediatamente(uri, token, whatsappId, mensagens, ticketStatus, usaCanalSecreJalralix, channelId);
        }

        public static ObterCanaisCommandResult ObterCanais(string uri, string token)
        {
            return RalteZoController.ObterCanais(uri, token);
        }
    }
}
