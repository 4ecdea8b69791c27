/*
 * Sends login and logout events as JSON POSTs to a metrics endpoint, without ever letting a
 * failure reach the caller. Each method builds a fresh RestClient for _urlBase plus _path, sends
 * the fields of MetricsRegisterParams with a UTC timestamp and an acao value, and treats any
 * status other than 200 as an error. The error text comes from the response's "mensagem" field,
 * and every exception, from the request, parsing or that check, is caught and written through
 * LogHandler.WriteErrorLog.
 */
using System;
using System.Net;
using System.Reflection;
using RestSharp;
using Newtonsoft.Json;

namespace WebApiServiceMobile.Handlers
{
  public static class LogMetrics
  {
    /// <summary>
    /// Joined with _path on each call to form the request address.
    /// </summary>
    private static string _urlBase = "https://metricas.example";
    private static string _path = "/v2/acessos/logInOut";

    public static void RegisterLogout(MetricsRegisterParams registerParams, string rota)
    {
      try
      {
        // ServicePointManager is process-wide, so this forces TLS 1.2 for all later outgoing
        // connections, not only this request.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        var client = new RestClient($"{_urlBase}{_path}");

        var request = new RestRequest(Method.POST);
        request.AddHeader("Content-Type", "application/json");
        request.AddJsonBody(new
        {
          dataHora = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
          email = registerParams.email,
          unidade = registerParams.unidade,
          usuario = registerParams.usuario,
          versao = registerParams.versao,
          app = registerParams.app,
          acao = "LOGOFF"
        });

        var response = client.Execute(request);
        // Parsed before the status check, so a body that is not JSON also throws here and ends up
        // only in the log.
        dynamic parsedResponse = JsonConvert.DeserializeObject(response.Content);

        if (response.StatusCode != HttpStatusCode.OK)
          throw new Exception(parsedResponse.mensagem.ToString());
      }
      catch (Exception ex)
      {
        // Logs under this method's name and its declaring type (LogMetrics), not the rota
        // argument.
        LogHandler.WriteErrorLog($"{MethodBase.GetCurrentMethod().Name}", ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
      }
    }
    /// <summary>
    /// Same request as RegisterLogout except acao is "LOGIN"; any failure is only logged, with rota
    /// passed through.
    /// </summary>
    public static void RegisterLogin(MetricsRegisterParams registerParams, string rota)
    {
      try
      {
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        var client = new RestClient($"{_urlBase}{_path}");

        var request = new RestRequest(Method.POST);
        request.AddHeader("Content-Type", "application/json");
        request.AddJsonBody(new
        {
          dataHora = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
          email = registerParams.email,
          unidade = registerParams.unidade,
          usuario = registerParams.usuario,
          versao = registerParams.versao,
          app = registerParams.app,
          acao = "LOGIN"
        });

        var response = client.Execute(request);
        dynamic parsedResponse = JsonConvert.DeserializeObject(response.Content);

        if (response.StatusCode != HttpStatusCode.OK)
          throw new Exception(parsedResponse.mensagem.ToString());
      }
      catch (Exception ex)
      {
        LogHandler.WriteErrorLog($"RegisterLogin(MetricsRegisterParams: params)", ex?.Message, rota);
      }
    }

    /// <summary>
    /// Lower-case fields go into the JSON body under the same names; unidade is an int, so unset it
    /// is sent as 0.
    /// </summary>
    public struct MetricsRegisterParams
    {
      public string app;
      public string versao;
      public string usuario;
      public string email;
      public int unidade;
    }
  }
}
