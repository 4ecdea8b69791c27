/*
 * Validates and sends messages, and lists channels. Each send method builds an empty result,
 * collects every validation problem as a notification, and returns early with Success false and a
 * fixed message if any were found. Channel validation runs only after the parameter checks pass
 * and only when the secret-channel flag is false; it makes its own channel query. Only when both
 * checks leave no notifications is the call handed to RalteZoService, and that service's result is
 * returned as it stands.
 */
using System.Collections.Generic;
using System.Linq;
using Inside.Service.RalteZo.Commands.Inputs;
using Inside.Service.RalteZo.Commands.Results;
using Inside.Service.RalteZo.Services;

namespace Inside.Service.RalteZo.Controllers
{
    /// <summary>
    /// Entry point that validates a send request, checks the channel, then delegates to
    /// RalteZoService.
    /// </summary>
    internal class RalteZoController
    {
        /// <summary>
        /// Returns a locally built result only when validation fails; otherwise the result comes
        /// from RalteZoService.EnviarMensagens.
        /// </summary>
        public static RalteZoCommandResult EnviarMensagem(string uri, string token, string whatsappId,
            List<Mensagem> mensagens, int? ticketStatus, bool usaCanalSecreJalralix = false, string channelId = null)
        {
            var result = new RalteZoCommandResult();

            ValidarParametros(token, whatsappId, mensagens, result);

            // Parameter problems stop the call before the remote channel query runs, so an empty
            // whatsappId never reaches the ToLower comparison in ValidarCanais.
            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }

            // With the secret-channel flag set, no channel query is made and the whatsappId is not
            // checked against the channel list.
            if (!usaCanalSecreJalralix)
            {
                ValidarCanais(uri, token, whatsappId, result);
            }

            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }
            
            return RalteZoService.EnviarMensagens(uri, token, whatsappId, mensagens, ticketStatus, usaCanalSecreJalralix, channelId);
        }

        /// <summary>
        /// Same flow as EnviarMensagem, with an extra limit of five messages per call, and the call
        /// goes to a different service method.
        /// </summary>
        public static RalteZoCommandResult EnviarMensagemImediatamente(string uri, string token,
            string whatsappId, List<Mensagem> mensagens, int? ticketStatus, bool usaCanalSecreJalralix = false, string channelId = null)
        {
            var result = new RalteZoCommandResult();

            ValidarParametros(token, whatsappId, mensagens, result);

            // The limit is checked after the parameter checks, so a batch of six messages with a
            // missing token reports both problems together.
            if (mensagens != null && mensagens.Count > 5)
            {
                result.Notifications.Add(new Notification()
                {
                    Message = "Só é possível enviar 5 mensagens em uma mesma requisição."
                });
            }

            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }

            if (!usaCanalSecreJalralix)
            {
                ValidarCanais(uri, token, whatsappId, result);
            }

            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }

            return RalteZoService.EnviarMensagemImediatamente(uri, token, whatsappId, mensagens, ticketStatus, usaCanalSecreJalralix, channelId);
        }

        /// <summary>
        /// Adds notifications instead of returning a value; the caller decides from the
        /// notification count whether to continue.
        /// </summary>
        private static void ValidarCanais(string uri, string token, string whatsappId, RalteZoCommandResult result)
        {
            var canaisWhatsApp = RalteZoService.ConsultarCanal(uri, token);

            // An empty list adds this notification and then also fails the lookup below, so the
            // result gets two notifications.
            if (!canaisWhatsApp.Any())
            {
                result.Notifications.Add(new Notification()
                {
                    Message = "Nenhum canal de WhatsApp encontrado."
                });
            }

            // The id comparison ignores case, but the status must equal "CONNECTED" exactly; a
            // matching channel in any other status counts as invalid.
            if (canaisWhatsApp.Where(x => x.Id.ToLower() == whatsappId.ToLower() && x.Status == "CONNECTED").FirstOrDefault() == null)
            {
                result.Notifications.Add(new Notification()
                {
                    Message = $"WhatsAppId {whatsappId} inválido ou não conectado."
                });
            }
        }

        /// <summary>
        /// Runs no validation and passes the service's channel list straight into Data.
        /// </summary>
        public static ObterCanaisCommandResult ObterCanais(string uri, string token)
        {
            var channels = RalteZoService.ConsultarCanal(uri, token);

            return new ObterCanaisCommandResult()
            {
                Data = channels
            };
        }

        /// <summary>
        /// Every check runs even after one fails, so a single response reports all problems. A null
        /// list adds only "Mensagem obrigatório", because the phone check is skipped for it.
        /// </summary>
        private static void ValidarParametros(string token, string whatsappId, List<Mensagem> mensagens, RalteZoCommandResult result)
        {
            if (string.IsNullOrEmpty(token))
            {
                result.Notifications.Add(new Notification()
                {
                    Message = "Token obrigatório."
                });
            }
            if (string.IsNullOrEmpty(whatsappId))
            {
                result.Notifications.Add(new Notification()
                {
                    Message = "WhatsappId obrigatório."
                });
            }
            if (mensagens == null || !mensagens.Any())
            {
                result.Notifications.Add(new Notification()
                {
                    Message = "Mensagem obrigatório."
                });
            }
            // Only a Telefone equal to the empty string is flagged, and a single notification is
            // added however many messages have one.
            if (mensagens != null && mensagens.Exists(x => x.Telefone == string.Empty))
            {
                result.Notifications.Add(new Notification()
                {
                    Message = "Existem mensagens com Telefone inválido."
                });
            }
        }
    }
}
