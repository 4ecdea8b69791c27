/*
 * Carries the outcome of a send request: a success flag, a summary message, HTTP details and a
 * list of notifications. Validation adds notifications to it, and the request is treated as failed
 * once that list is not empty.
 */
using System.Collections.Generic;
using System.Net;

namespace Inside.Service.RalteZo.Commands.Results
{
    public class RalteZoCommandResult
    {
        /// <summary>
        /// The list is created here so that validators can add to it, and callers can test it with
        /// Any(), without a null check.
        /// </summary>
        public RalteZoCommandResult()
        {
            Notifications = new List<Notification>();
        }

        public bool Success { get; set; }
        public string Message { get; set; }
        public string Headers { get; set; }
        public string Content { get; set; }
        public string Body { get; set; }
        public string Endpoint { get; set; }
        public HttpStatusCode Response { get; set; }
        public List<Notification> Notifications { get; set; }
    }

    public class Notification
    {
        public string Message { get; set; }
    }
}
