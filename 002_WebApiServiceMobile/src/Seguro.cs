/*
 * Reads a client's insurance policies from ApoliceSeguradora and downloads that client's
 * certificate PDF into the PDF folder, returning the saved file name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FluorineFx;
using System.IO;
using RestSharp;
using System.Net;
using MyApp;

[RemotingService]
public class Seguro
{
    /// <summary>
    /// One policy row as sent to the caller; the money value and both dates are carried as text.
    /// </summary>
    public struct Apolice
    {
        public int codCotacao;
        public string valorApolice;
        public string dataCriacao;
        public string dataCancelamento;
        public bool statusApolice;
    }

    public struct RetornoPortal
    {
        public List<Apolice> ListarApolices;
    }

    public static List<Apolice> ListarApolices(int codCliente)
    {
        try
        {
            List<Apolice> apolices = new List<Apolice>();

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand command = new SqlCommand("", conn))
                {
                    // Filters on codCliente only, so a client with no rows gets an empty list.
                    command.CommandText = string.Format(@"SELECT CodCotacao, 
                                                ValorApoliceServiceMensal, 
                                                DataCriacao, 
                                                DataCancelamento, 
                                                StatusApolice 
                                           FROM ApoliceSeguradora 
                                          WHERE CodCliente = {0}", codCliente);

                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A DBNull date becomes an empty string through ToString, and the
                            // monthly value is turned into text with the current culture's number
                            // format.
                            Apolice apolice = new Apolice
                            {
                                codCotacao = dr["CodCotacao"].DefaultInt(0),
                                valorApolice = dr["ValorApoliceServiceMensal"].DefaultDouble(0).ToString(),
                                dataCriacao = dr["DataCriacao"].ToString(),
                                dataCancelamento = dr["DataCancelamento"].ToString(),
                                statusApolice = dr["StatusApolice"].DefaultBoolean(false)
                            };

                            apolices.Add(apolice);
                        }
                    }
                }
            }

            return apolices;
        }
        catch (Exception ex)
        {
            // Callers get only the original message, without its exception type or stack trace.
            throw new Exception(ex.Message);
        }
    }

    public static string BuscaSeguro(int codCliente)
    {
        try
        {
            string url = string.Format("https://portal.pingseguro.com.br/certificado/download/{0}", codCliente);

            var client = new RestClient(url);
            var request = new RestRequest(Method.GET);

            // Sets TLS 1.2 for the whole process before the download runs.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // The whole certificate is held in memory before being written out.
            var reader = new MemoryStream(client.DownloadData(request));
            // The name joins codCliente with the local time; hh is the 12-hour clock, so calls at
            // 02:05:06 and 14:05:06 on the same day produce the same name.
            string filename = string.Format("CertificadoDeSeguro_{0}_{1}.pdf", codCliente, string.Format("{0:ddMMyyyyhhmmss}", DateTime.Now));
            // FileMode.Create overwrites any file already at that path.
            FileStream file = new FileStream(Funcoes.RetornaPastaPDF() + filename, FileMode.Create, FileAccess.Write);

            reader.WriteTo(file);

            file.Close();
            reader.Close();

            // Only the file name is returned; the folder comes from RetornaPastaPDF.
            return filename;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
}
