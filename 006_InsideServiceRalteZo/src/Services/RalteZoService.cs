/*
 * Talks to a REST messaging API through RestSharp: it lists WhatsApp channels, uploads media files
 * and posts batches of messages. The public send methods only choose between the "messages" and
 * "messages/instantly" endpoints, and all of them call EnviarMensagemJalralix, which builds the
 * JSON body with MontaObjetoEnviarMensagemDto. Building that body uploads each message's media
 * first through CadastrarMidia, so the uploads run before the message POST and a failed upload
 * stops the send. Whether the base uri contains "v2" decides how responses are unwrapped, because
 * v2 wraps its payloads in DefaultResponse. Every request sets TLS 1.2 for the whole process and
 * sends a Bearer token header.
 */
using Inside.Service.RalteZo.Commands.Inputs;
using Inside.Service.RalteZo.Commands.Results;
using Inside.Service.RalteZo.Dto;
using Inside.Service.RalteZo.Dto.V2;
using Inside.Service.RalteZo.Enums;
using Inside.Service.RalteZo.MimeTypes;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Inside.Service.RalteZo.Services
{
    internal class RalteZoService
    {
        private const string MESSAGE_ENDPOINT = "messages";
        private const string MESSAGE_INSTANTLY_ENDPOINT = "messages/instantly";
        /// <summary>
        /// Returns the channels from GET whatsapps relative to the base uri; any status other than
        /// 200 yields an empty list rather than an error.
        /// </summary>
        public static List<CanalWhatsAppDto> ConsultarCanal(string uri, string token)
        {
            var client = new RestClient(uri);

            var request = new RestRequest("whatsapps", Method.GET);
            // SecurityProtocol is global to the process, so this setting also applies to every
            // later connection, not only to this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            request.RequestFormat = DataFormat.Json;

            request.AddHeader("Authorization", "Bearer " + token);

            var response = client.Execute(request);
            var canais = new List<CanalWhatsAppDto>();

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // A base uri with "v2" in any letter case returns a DefaultResponse envelope whose
                // Data holds the list; otherwise the body is the bare list.
                if (uri.ToLower().Contains("v2"))
                {
                    canais = JsonConvert.DeserializeObject<DefaultResponse<List<CanalWhatsAppDto>>>(response.Content).Data;
                }
                else
                {
                    canais = JsonConvert.DeserializeObject<List<CanalWhatsAppDto>>(response.Content);
                }
            }

            return canais;
        }

        /// <summary>
        /// The four public senders differ only in endpoint; the V2 variants pass no channel
        /// arguments, so they always address messages by whatsAppId.
        /// </summary>
        public static RalteZoCommandResult EnviarMensagens(string uri, string token, string whatsAppId,
            List<Mensagem> mensagens, int? ticketStatus, bool usaCanalSecreJalralix = false, string channelId = null)
        {
            return EnviarMensagemJalralix(uri, MESSAGE_ENDPOINT, token, whatsAppId, mensagens, ticketStatus, usaCanalSecreJalralix, channelId);
        }

        public static RalteZoCommandResult EnviarMensagemImediatamente(string uri, string token, string whatsAppId,
            List<Mensagem> mensagens, int? ticketStatus, bool usaCanalSecreJalralix = false,string channelId = null)
        {
            return EnviarMensagemJalralix(uri, MESSAGE_INSTANTLY_ENDPOINT, token, whatsAppId, mensagens, ticketStatus, usaCanalSecreJalralix, channelId);
        }

        public static RalteZoCommandResult EnviarMensagensV2(string uri, string token, string whatsAppId, 
            List<Mensagem> mensagens, int? ticketStatus)
        {
            return EnviarMensagemJalralix(uri, MESSAGE_ENDPOINT, token, whatsAppId, mensagens, ticketStatus);
        }

        public static RalteZoCommandResult EnviarMensagemImediatamenteV2(string uri, string token, string whatsAppId,
            List<Mensagem> mensagens, int? ticketStatus)
        {
            return EnviarMensagemJalralix(uri, MESSAGE_INSTANTLY_ENDPOINT, token, whatsAppId, mensagens, ticketStatus);
        }

        private static RalteZoCommandResult EnviarMensagemJalralix(string uri, string endpoint, string token, string whatsAppId,
            List<Mensagem> mensagens, int? ticketStatus, bool usaCanalSecreJalralix = false, string channelId = null)
        {
            // Only 0 means open; any other value, null included, sends closed.
            var ticketStatusString = ticketStatus == 0 ? "open" : "closed";

            var result = new RalteZoCommandResult();
            var client = new RestClient(new Uri(uri));

            var request = new RestRequest(endpoint, Method.POST);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            request.RequestFormat = DataFormat.Json;

            request.AddHeader("Authorization", "Bearer " + token);

            // Building the DTO uploads the media of every message that has a media path, so this
            // line can make several HTTP calls and can throw before the send request is executed.
            var body = JsonConvert.SerializeObject(MontaObjetoEnviarMensagemDto(uri, token, whatsAppId, mensagens, ticketStatusString, usaCanalSecreJalralix, channelId));

            request.AddJsonBody(body);
            IRestResponse response = client.Execute(request);

            // The body is parsed before the status check so that a failure can report the server's
            // Message; on success this value is not used.
            EnviarMessageResult message = JsonConvert.DeserializeObject<EnviarMessageResult>(response.Content);

            // The header is recorded as JSON next to the body and endpoint, so the result shows
            // which request was made.
            string headers = JsonConvert.SerializeObject(
                new
                {
                    Authorization = "Bearer " + token
                });

            // Both branches fill the same fields, and only Success and Message differ; on failure
            // the message comes from the server and is null if the body carried none.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                result.Success = true;
                result.Message = "Mensagem de texto enviada com sucesso.";
                result.Headers = headers;
                result.Response = response.StatusCode;
                result.Content = response.Content;
                result.Body = body;
                result.Endpoint = endpoint;
            }
            else if (response.StatusCode != HttpStatusCode.OK)
            {
                result.Success = false;
                result.Message = message?.Message;
                result.Headers = headers;
                result.Response = response.StatusCode;
                result.Content = response.Content;
                result.Body = body;
                result.Endpoint = endpoint;
            }

            return result;
        }

        /// <summary>
        /// Maps a media kind to the API's media string (audio, document or image); Texto and any
        /// other value give an empty string, which callers read as no explicit media type.
        /// </summary>
        private static string TipoMidiaParaString(TipoMidia tipoMidia)
        {
            switch (tipoMidia)
            {
                case TipoMidia.Audio:
                    return TipoMidia.Audio.ToString().ToLower();
                case TipoMidia.Documento:
                    return "document";
                case TipoMidia.Imagem:
                    return "image";
                default:
                    return string.Empty;
            }

        }
        private static EnviarMensagemDto MontaObjetoEnviarMensagemDto(string uri, string token, string whatsAppId, 
            List<Mensagem> mensagens, string ticketStatusString, bool usaCanalSecreJalralix, string channelId)
        {
            // Channel addressing needs both the flag and a non-empty channelId; if either is
            // missing, the messages are addressed by whatsAppId instead.
            if (usaCanalSecreJalralix && !string.IsNullOrEmpty(channelId))
            {
                // MediaType uses the message's own TipoMidia and infers it from the file name only
                // when that maps to empty; QueueId is sent only when the base uri contains "v2".
                return new EnviarMensagemDto()
                {
                    ChannelId = channelId,
                    TicketStatus = ticketStatusString,
                    Messages = mensagens.Select(x => new Dto.Message
                    {
                        Number = ValidarApenasNumeros(x.Telefone),
                        Body = x.Corpo ?? string.Empty,
                        MediaType = string.IsNullOrEmpty(TipoMidiaParaString(x.TipoMidia)) ?
                        TipoMidiaParaString(FromMimeType(x.CaminhoMidia)) : TipoMidiaParaString(x.TipoMidia),
                        MediaKey = string.IsNullOrWhiteSpace(x.CaminhoMidia) ? string.Empty : CadastrarMidia(uri, token, x.CaminhoMidia),
                        QueueId = uri.Contains("v2") ? x.IdFila : string.Empty
                    }).ToList(),
                };
            }

            return new EnviarMensagemDto()
            {
                WhatsappId = whatsAppId,
                TicketStatus = ticketStatusString,
                Messages = mensagens.Select(x => new Dto.Message
                {
                    Number = ValidarApenasNumeros(x.Telefone),
                    Body = x.Corpo ?? string.Empty,
                    MediaType = string.IsNullOrEmpty(TipoMidiaParaString(x.TipoMidia)) ?
                    TipoMidiaParaString(FromMimeType(x.CaminhoMidia)) : TipoMidiaParaString(x.TipoMidia),
                    MediaKey = string.IsNullOrWhiteSpace(x.CaminhoMidia) ? string.Empty : CadastrarMidia(uri, token, x.CaminhoMidia),
                    QueueId = uri.Contains("v2") ? x.IdFila : string.Empty
                }).ToList(),
            };
        }

        /// <summary>
        /// Guesses the media kind from the MIME type of the file name. The part before the slash
        /// picks audio or image, and everything else counts as a document; for example, if the map
        /// gives image/png, the prefix image yields Imagem.
        /// </summary>
        private static TipoMidia FromMimeType(string nomeArquivo)
        {

            // No file name means no media, so Texto maps back to an empty media type string.
            if (string.IsNullOrEmpty(nomeArquivo))
            {
                return TipoMidia.Texto;
            }

            var mimeType = MimeTypeMap.GetMimeType(nomeArquivo);
            var mimeTypePrincipal = mimeType.Split('/')[0];

            switch (mimeTypePrincipal)
            {
                case "audio":
                    return TipoMidia.Audio;
                case "image":
                    return TipoMidia.Imagem;
                default:
                    return TipoMidia.Documento;
            }
        }

        /// <summary>
        /// Uploads one file as multipart form data to medias and returns the key that the send
        /// request references in MediaKey.
        /// </summary>
        private static string CadastrarMidia(string uri, string token, string caminhoMidia)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var client = new RestClient(new Uri(uri));

            var request = new RestRequest("medias", Method.POST, DataFormat.Json)
                .AddHeader("Authorization", "Bearer " + token)
                .AddHeader("Content-Type", "multipart/form-data")
                .AddFile("media", caminhoMidia, MimeTypes.MimeTypeMap.GetMimeType(caminhoMidia));

            IRestResponse response = client.Execute(request);

            // Only v2 fails loudly: a non-200 reply throws with the envelope's Mensagem, while a
            // v1 reply is parsed whatever its status.
            if(response.StatusCode != HttpStatusCode.OK && uri.ToLower().Contains("v2"))
            {
                throw new Exception((JsonConvert.DeserializeObject<DefaultResponse<List<CadastrarMidiaV2Dto>>>(response.Content).Mensagem));
            }

            if (uri.ToLower().Contains("v2"))
            {
               // v2 returns a list of keys; only the first is used, and an empty list gives null.
               return JsonConvert.DeserializeObject<DefaultResponse<CadastrarMidiaV2Dto>>(response.Content).Data.MediaKeys.FirstOrDefault();
            }
            return JsonConvert.DeserializeObject<CadastrarMidiaDto>(response.Content).MediaKey;
        }
        /// <summary>
        /// Keeps only the digits, so "+1 (23) 456-7890" becomes "1234567890"; a null input makes
        /// Regex.Replace throw.
        /// </summary>
        public static string ValidarApenasNumeros(string texto)
        {
            return Regex.Replace(texto, "[^0-9]", "");
        }
    }
}
