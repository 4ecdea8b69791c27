/*
 * Builds customer and company address objects and looks up their coordinates through the Google
 * Geocoding web service. Customer addresses come from one SQL query that merges the main address
 * stored on the customer record with that customer's active extra addresses. Each row goes through
 * MapToModel, and the caller then fills in the columns that only that query returns. Company
 * addresses arrive as loose strings. The street and number are split apart, the parts are joined
 * into one search string, and that string is geocoded with BuscarGeolocalicacao.
 */
using Microsoft.CSharp.RuntimeBinder;
using MyApp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Helpers;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public class Endereco
    {
        /// <summary>
        /// Filled only by BuscarEnderecosCliente. It is 0 for the main address taken from Clientes,
        /// and CodInterno for rows from ClientesEndereços.
        /// </summary>
        public int codigo;
        public string numero;
        public string identificacao;
        public string endereco;
        public string bairro;
        public string cidade;
        public string estado;
        public string cep;
        public string complemento;
        /// <summary>
        /// Set from the database columns or from geocoding. It stays 0 when geocoding finds no
        /// match or is skipped.
        /// </summary>
        public double latitude;
        public double longitude;
        public bool padrao;

        /// <summary>
        /// Makes a synchronous HTTP call and returns the coordinates of the first result. When the
        /// service reports any status other than OK, the returned struct keeps its default 0/0
        /// values and no error is raised.
        /// </summary>
        public static Geolocalizacao BuscarGeolocalicacao(string enderecoCompleto)
        {
            try
            {
                Geolocalizacao geolocalizacao = new Geolocalizacao();

                Endereco endereco = new Endereco();

                string enderecoParaBuscaGis = enderecoCompleto;

                // Both the address and the key are URI-escaped, so commas, spaces and accents in
                // the address do not break the query string. Setting region=br biases the results
                // toward Brazil.
                WebRequest webReq = WebRequest.Create(string.Format("https://maps.googleapis.com/maps/api/geocode/json?address={0}&key={1}&region=br", Uri.EscapeDataString(enderecoParaBuscaGis), Uri.EscapeDataString(_TOKEN_GEOCODING_API)));
                using (var webReqStream = webReq.GetResponse().GetResponseStream())
                {
                    if (webReqStream != null)
                    {
                        using (StreamReader webResponseStrReader = new StreamReader(webReqStream))
                        {
                            dynamic jsonBody = Json.Decode(webResponseStrReader.ReadToEnd());

                            // The status field is compared as a string. Any other value, such as
                            // no results, leaves the coordinates unset.
                            if (jsonBody.status == "OK")
                            {
                                // Coordinates are converted with the invariant culture, so the
                                // result does not depend on the server's decimal separator. Only the first
                                // result is used; ambiguous addresses take Google's top match.
                                geolocalizacao.latitude = Convert.ToDouble(jsonBody.results[0].geometry.location.lat, CultureInfo.InvariantCulture);
                                geolocalizacao.longitude = Convert.ToDouble(jsonBody.results[0].geometry.location.lng, CultureInfo.InvariantCulture);
                            }
                            webReqStream.Close();
                        }
                    }
                }
                return geolocalizacao;
            }
            catch (Exception ex)
            {
                // The failure is logged with the method and type names, then rethrown as a plain
                // Exception that carries only the original message.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the customer's main address first in the query, followed by every extra address
        /// that is not marked inactive. A customer with no matching rows gets an empty list, not
        /// null.
        /// </summary>
        public static List<Endereco> BuscarEnderecosCliente(long codigoCliente)
        {
            try
            {
                List<Endereco> listaEnderecosCliente = new List<Endereco>();

                using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
                {
                    conexao.Open();

                    using (SqlCommand sql = new SqlCommand())
                    {
                        StringBuilder commandText = new StringBuilder();
                        // The first SELECT turns the address columns of Clientes into an address
                        // row with code 0, the label 'PADRÃO' and a Padrão flag of 0. UNION ALL
                        // then appends the extra addresses, which carry their own code, label and
                        // flag. Both halves must list matching columns in the same order.
                        commandText.Append(@"
                            SELECT 0 AS CodEndereco,
                                'PADRÃO' AS IdentificacaoEndereco,
                                Endereço,
                                NumCasa,
                                Cep,
                                Bairro,
                                Cidade,
                                Estado,
                                Latitude,
                                Longitude,
                                0 as Padrão
                            FROM Clientes
                            WHERE CodCliente = @CodigoCliente
                            UNION ALL
                            SELECT CodInterno AS CodEndereco,
                                Identificação AS IdentificacaoEndereco,
                                Endereço,
                                NumCasa,
                                Cep,
                                Bairro,
                                Cidade,
                                Estado,
                                Latitude,
                                Longitude,
                                Padrão
                            FROM ClientesEndereços
                            WHERE ISNULL(Inativo, 0) = 0 
                              AND CodCliente = @CodigoCliente
                        ");

                        sql.CommandText = commandText.ToString();
                        // The same parameter feeds both WHERE clauses of the union.
                        sql.Parameters.AddWithValue("@CodigoCliente", codigoCliente);
                        sql.Connection = conexao;
                        using (DataTable dtEndereco = new DataTable())
                        {
                            dtEndereco.Load(sql.ExecuteReader());

                            foreach (DataRow dr in dtEndereco.Rows)
                            {
                                Endereco endereco = MapToModel(dr);

                                // These three columns exist only in this query, so they are set
                                // here rather than in MapToModel, which other callers share.
                                endereco.identificacao = dr["IdentificacaoEndereco"].DefaultString("PADRAO");
                                endereco.codigo = dr["CodEndereco"].DefaultInt();
                                endereco.padrao = dr["Padrão"].DefaultBoolean();

                                listaEnderecosCliente.Add(endereco);
                            }
                        }
                    }
                }

                return listaEnderecosCliente;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(string.Format("{0}({1})", MethodBase.GetCurrentMethod().Name, codigoCliente), ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Copies only the address columns common to the address tables. It leaves codigo,
        /// identificacao, padrao and complemento for the caller to set. The DataRow must contain
        /// every column named here.
        /// </summary>
        public static Endereco MapToModel(DataRow dataRow)
        {
            Endereco endereco = new Endereco
            {
                endereco = dataRow["Endereço"].DefaultString(),
                numero = dataRow["NumCasa"].DefaultString(),
                bairro = dataRow["Bairro"].DefaultString(),
                cidade = dataRow["Cidade"].DefaultString(),
                estado = dataRow["Estado"].DefaultString(),
                cep = dataRow["Cep"].DefaultString(),
                latitude = dataRow["Latitude"].DefaultDouble(),
                longitude = dataRow["Longitude"].DefaultDouble()
            };
            return endereco;
        }

        /// <summary>
        /// Because of the geocoding, this call can trigger an HTTP request and can throw. Example:
        /// "Rua A, 123" with bairro "Centro" gives endereco "Rua A", numero "123" and the search
        /// string "Rua A,123-Centro-…".
        /// </summary>
        public static Endereco MapCompanyToModel(string enderecoComNumero, string bairro,
            string cidade, string estado, string cep, string nomeEmpresa)
        {
            Endereco endereco = new Endereco
            {
                endereco = enderecoComNumero.DefaultString()
            };

            // Only the text before the first comma is kept as the street. The second
            // comma-separated segment, trimmed, becomes numero. So "Rua A, 12, fundos" yields
            // numero "12".
            if (endereco.endereco.Contains(","))
            {
                endereco.endereco = endereco.endereco.Substring(0, endereco.endereco.IndexOf(","));

                string enderecoSplit = enderecoComNumero.DefaultString().Split(',')[1].Trim();

                endereco.numero = enderecoSplit.DefaultString();
            }

            endereco.bairro = bairro.DefaultString();
            endereco.cidade = cidade.DefaultString();
            endereco.estado = estado.DefaultString();
            endereco.cep = cep.DefaultString();

            // Geocoding runs only when a street is present. Otherwise latitude and longitude stay
            // 0.
            if (!string.IsNullOrWhiteSpace(endereco.endereco))
            {
                StringBuilder endNormalizado = new StringBuilder();
                endNormalizado.Append(endereco.endereco);
                // Each part is appended only when it has content, so no empty separators appear.
                // The state is not part of the search string.
                endNormalizado.Append(!string.IsNullOrWhiteSpace(endereco.numero) ? string.Format(",{0}", endereco.numero) : string.Empty);
                endNormalizado.Append(!string.IsNullOrWhiteSpace(endereco.bairro) ? string.Format("-{0}", endereco.bairro) : string.Empty);
                endNormalizado.Append(!string.IsNullOrWhiteSpace(endereco.cidade) ? string.Format("-{0}", endereco.cidade) : string.Empty);
                endNormalizado.Append(!string.IsNullOrWhiteSpace(endereco.cep) ? string.Format("-{0}", endereco.cep) : string.Empty);
                // The company name is appended last as an extra hint for the geocoder.
                endNormalizado.Append(!string.IsNullOrWhiteSpace(nomeEmpresa) ? string.Format("-{0}", nomeEmpresa) : string.Empty);


                Geolocalizacao geolocalizacao = BuscarGeolocalicacao(endNormalizado.ToString());
                endereco.latitude = geolocalizacao.latitude;
                endereco.longitude = geolocalizacao.longitude;
            }

            return endereco;
        }

        /// <summary>
        /// This struct is what BuscarGeolocalicacao returns. As a value type, it defaults to 0/0
        /// when no result is assigned.
        /// </summary>
        public struct Geolocalizacao
        {
            public double latitude;
            public double longitude;
        }

        #region Constantes

        /// <summary>
        /// This value is sent URI-escaped as the key parameter of every geocoding request.
        /// </summary>
        internal static readonly string _TOKEN_GEOCODING_API = "<Key>";

        #endregion
    }
}
