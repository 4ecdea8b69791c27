using System;
using System.IO;
using Newtonsoft.Json;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Services
{
    /// <summary>
    /// Grava os logs da API (avisos e erros) em um arquivo por dia, na pasta Logs da aplicação.
    /// </summary>
    public class LogService
    {
        private static readonly object _trava = new object();

        public void AddLog(Log log)
        {
            try
            {
                string pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                Directory.CreateDirectory(pasta);

                lock (_trava)
                {
                    File.AppendAllText(Path.Combine(pasta, $"{log.HorarioLog:yyyy-MM-dd}.log"), JsonConvert.SerializeObject(log) + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{DateTime.Now} LogService - {ex.Message}");
            }
        }
    }
}
