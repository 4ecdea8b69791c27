/*
 * Holds the outcome of a Syvania call: a success flag, a message, request and response details,
 * and the validation notifications that the controller adds before it decides whether to call the
 * service.
 */
using System.Collections.Generic;

namespace BrariFen.Commands.Results
{
    public class SyvaniaCommandResult
    {
        /// <summary>
        /// Both lists start empty and never null, so callers can Add to them and call Any()
        /// directly.
        /// </summary>
        public SyvaniaCommandResult()
        {
            Parameters = new List<string>();
            Notifications = new List<Notification>();
        }
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Token { get; set; }
        public string AttendenceId { get; set; }
        public string Method { get; set; }
        public string Url { get; set; }
        public string Response { get; set; }
        public List<string> Parameters { get; set; }
        public int StatusCode { get; set; }
        public List<Notification> Notifications { get; set; }
    }
    public class Notification
    {
        public string Message { get; set; }
    }
}
