/*
 * Plain data holders for log entries: Log carries route, message, type and time, and ErrorLog adds
 * the function name.
 */
using System;

namespace WebApiServiceMobile.Models
{
    public class Log
    {
        public string Rota { get; set; }
        public string Mensagem { get; set; }
        public string Tipo { get; set; }
        public DateTime HorarioLog { get; set; }

        public Log()
        {
        }
    }

    public class ErrorLog : Log
    {
        public string Funcao { get; set; }

        public ErrorLog() { }
    }
}
