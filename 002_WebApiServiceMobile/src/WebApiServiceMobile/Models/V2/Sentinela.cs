/*
 * Reads a client's alarm account keys and partitions from the database, and calls an HTTP API to
 * set an account's maintenance status and fetch its event and zone-customisation history. Account
 * lookup goes through SQL, while the three HTTP methods each build a fresh RestClient from the
 * shared base URL plus a path holding the escaped account id. Each method catches any exception
 * and rethrows a new one whose text is the original message plus its Source.
 */
namespace WebApiServiceMobile.Models.V2
{
    using FluorineFx;
    using RestSharp;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    public class Sentinela
    {
        /// <summary>
        /// Ends in a slash, so each method appends its relative path directly.
        /// </summary>
        private static string BASE_URL = "http://portal.monitoring.example:8084/apisentinela/";

        public string Chave { get; set; }
        public int Particao { get; set; }
        

        /// <summary>
        /// Returns one entry per Chaves row for the client, or throws if there are none.
        /// </summary>
        public static List<Sentinela> getContas(int codCliente)
        {
            try
            {
                List<Sentinela> contas = new List<Sentinela>();

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = "SELECT Chave, Partição FROM Chaves WHERE CodCliente = @codCliente";
                        cmd.Parameters.Add("@codCliente", SqlDbType.NVarChar).Value = codCliente;

                        using (var rd = cmd.ExecuteReader())
                        {
                            // An empty result is raised inside the try, so the caller gets this
                            // message with " - " and the exception Source appended.
                            if (rd.HasRows)
                            {

                                while (rd.Read())
                                {
                                    Sentinela conta = new Sentinela();
                                    conta.Chave = Convert.ToString(Funcoes.DbNull(rd, "Chave"));
                                    conta.Particao = Convert.ToInt16(Funcoes.DbNull(rd, "Partição"));

                                    contas.Add(conta);
                                }
                            }
                            else
                            {
                                throw new Exception("Cliente não possui conta no Sentinela");
                            }

                        }
                    }
                }

                return contas;
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message + " - " + exception.Source);
            }
        }

        /// <summary>
        /// Sends status as a multipart form field and returns the response body text.
        /// </summary>
        public static string contaManutencao(string idConta, int status)
        {
            try
            {
                // A null idConta is escaped as an empty string, so the URL ends at the manutencao
                // segment.
                var client = new RestClient(BASE_URL + "contas/manutencao/" + Uri.EscapeDataString(idConta ?? string.Empty));
                var request = new RestRequest(Method.PUT);
                request.AddHeader("content-type", "multipart/form-data");
                // The hand-built body uses a fixed boundary that must match the one in the
                // content-type value; status is written as its decimal text.
                request.AddParameter("multipart/form-data; boundary=----WebKitFormBoundary7MA4YWxkTrZu0gW",
                                     "------WebKitFormBoundary7MA4YWxkTrZu0gW\r\nContent-Disposition: form-data; name=\"status\"\r\n\r\n" + status + "\r\n------WebKitFormBoundary7MA4YWxkTrZu0gW--",
                                     ParameterType.RequestBody);
                // Execute returns the response even on HTTP error status, so a transport error or
                // a non-success status is raised as an exception here.
                IRestResponse iRestResponse = client.Execute(request);
                if (iRestResponse.ResponseStatus != ResponseStatus.Completed || (int)iRestResponse.StatusCode < 200 || (int)iRestResponse.StatusCode > 299)
                {
                    throw new Exception(iRestResponse.ErrorMessage ?? ("HTTP " + (int)iRestResponse.StatusCode + " " + iRestResponse.StatusDescription));
                }

                return iRestResponse.Content;
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message + " - " + exception.Source);
            }
        }

        /// <summary>
        /// Returns the raw response without checking its status, so callers must inspect
        /// ResponseStatus and StatusCode themselves.
        /// </summary>
        public static IRestResponse getEventos(string idConta, DateTime dataAtual, bool mostraTresDias)
        {
            try
            {
                var data = dataAtual;
                // The range runs from midnight of the start day to 23:59:59 of dataAtual, written
                // with an escaped space and colons. With mostraTresDias the start is two days
                // earlier, covering three calendar days inclusive; otherwise only dataAtual's day.
                var client = new RestClient(BASE_URL + "historicos/eventos/" + Uri.EscapeDataString(idConta ?? string.Empty) + "/" + (mostraTresDias ? data.AddDays(-2).ToString("yyyy-MM-dd") : data.ToString("yyyy-MM-dd")) + "%2000%3A00%3A00/" + dataAtual.ToString("yyyy-MM-dd") + "%2023%3A59%3A59");
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);

                return response;
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message + " - " + exception.Source);
            }
        }

        /// <summary>
        /// Like getEventos, returns the unchecked response for the account's zone-customisation
        /// history.
        /// </summary>
        public static IRestResponse getHistoricoPersonalizacaoZona(string idConta)
        {
            try
            {
                var client = new RestClient(BASE_URL + "historicos/personalizacao/" + Uri.EscapeDataString(idConta ?? string.Empty));
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse response = client.Execute(request);

                return response;
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message + " - " + exception.Source);
            }
        }
    }
}
