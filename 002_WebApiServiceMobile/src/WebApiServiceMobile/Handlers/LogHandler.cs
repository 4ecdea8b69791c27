/*
 * Static entry points that build warning or error log records and pass them to one shared
 * LogService.
 */
using System;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Services;

namespace WebApiServiceMobile.Handlers
{
  public static class LogHandler
  {
    /// <summary>
    /// One instance shared by every caller for the life of the process.
    /// </summary>
    private static LogService _service = new LogService();

    /// <summary>
    /// Records type "AVISO" stamped with local time.
    /// </summary>
    public static void WriteAlertLog(string mensagem, string rota)
    {
      _service.AddLog(new Log
      {
        Mensagem = mensagem,
        Rota = rota,
        Tipo = "AVISO",
        HorarioLog = DateTime.Now
      });
    }

    /// <summary>
    /// Builds an ErrorLog, which also carries the function name, with type "ERRO" and local time.
    /// </summary>
    public static void WriteErrorLog(string funcao, string mensagem, string rota)
    {
      _service.AddLog(new ErrorLog
      {
        Mensagem = mensagem,
        Rota = rota,
        Tipo = "ERRO",
        HorarioLog = DateTime.Now,
        Funcao = funcao
      });
    }
  }
}
