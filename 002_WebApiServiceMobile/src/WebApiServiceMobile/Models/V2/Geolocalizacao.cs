/*
 * Records device positions and pushes corrected coordinates into client records. registraGeocoder
 * inserts a row into GeoLocalização, and gravaLogGeolocation appends a readable record to a text
 * log. verificaAtualizacaoEndereco looks up a service order and writes the coordinates either to
 * the order's address row or, when the order has no address, to the client row through
 * atualizaCoordenadasCadastroCliente. That method can then forward the same coordinates to Sigma,
 * either by a direct SQL update or through the Sigma Cloud REST API, using the account key read by
 * getEmpresaSigma. Each shown method that touches the local database opens its own SqlConnection,
 * so no connection is shared between them.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Constants;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Models.V2
{
    public class Geolocalizacao
    {
        public int codInterno;
        public int codCliente;
        public float latitude;
        public float longitude;
        public float precisao;
        public int atividade;
        public string dataEvento;

        public Geolocalizacao()
        {
        }

        /// <summary>
        /// Appends one record to geolocationlog.txt under the application base directory, reading
        /// geo with the string keys latitudeCli, longitudeCli, usuario, unidade, latitude,
        /// longitude, precisao and distancia. Any exception, such as a missing key or a file error,
        /// is swallowed and reported as false.
        /// </summary>
        public bool gravaLogGeolocation(dynamic geo)
        {
            try
            {
                System.IO.StreamWriter arquivo;

                string nome = AppDomain.CurrentDomain.BaseDirectory + @"\geolocationlog.txt";

                var arq = System.IO.File.Exists(nome);

                // The second argument is append mode: true when the file exists, so earlier
                // records are kept; otherwise the writer creates the file.
                arquivo = new System.IO.StreamWriter(nome, arq);

                // Each record is two lines: the timestamp with the client coordinates, then user,
                // unit, device position, precision and the caller-supplied distance; the next
                // WriteLine adds a blank separator.
                arquivo.WriteLine(DateTime.Now + "- "+
                    "Cliente=> lat: "+
                    geo["latitudeCli"] + " lon: " +
                    geo["longitudeCli"]
                    +"\r\nUser: "+geo["usuario"]
                    + " Unidade: " + geo["unidade"]
                    + " lat: " + geo["latitude"] + " lon: " + geo["longitude"]
                    + " precisão: " + geo["precisao"]
                    +" Distância calculada: " + geo["distancia"]
                    );
                arquivo.WriteLine(""); //Quebra Linha
                // Close flushes the buffered text; without it the record may never reach the file.
                arquivo.Close();
            }
            catch(Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inserts one position row, storing codFuncionario in the CodCliente column and using the
        /// server clock (GetDate) as event time. The result is true when the table's largest
        /// CodInterno is above zero after the insert. Failures are rethrown as a new exception
        /// carrying only the original message and source.
        /// </summary>
        public static bool registraGeocoder(int codFuncionario,string latitude, string longitude, int atividade, string precisao, char evento, int codRota = 0, string informacaoBateria = "")
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        // Receives the command after its connection is attached and before the
                        // insert text is assigned.
                        AtualizaBancoScripts.AdicionaInformacaoBateriaGeolocalizacao(cmd);

                        // The Precisão column and its value are included only when precisao is
                        // non-empty: "" gives eight columns ending at InfoBateria, while "12.5"
                        // adds a ninth. The parameter add below uses the same test, so the text
                        // and the parameter set stay in step.
                        cmd.CommandText =
                            $@"Insert Into GeoLocalização 
                                        (CodCliente, DataEvento, Latitude, Longitude, Atividade, Evento, CodRota, InfoBateria 
                                                {(precisao != "" ? ",Precisão" : "")} ) 
                                        Values 
                                         (@CodCliente, GetDate(), @Latitude, @Longitude, @Atividade, @Evento, @CodRota, @InfoBateria {(precisao != "" ? ",@Precisao" : "")});";

                        cmd.Parameters.Add("@CodCliente", System.Data.SqlDbType.Int).Value = codFuncionario;
                        cmd.Parameters.Add("@Latitude", System.Data.SqlDbType.Float).Value = latitude;
                        cmd.Parameters.Add("@Longitude", System.Data.SqlDbType.Float).Value = longitude;
                        cmd.Parameters.Add("@Atividade", System.Data.SqlDbType.Int).Value = atividade;
                        if (precisao != "")
                        {
                            cmd.Parameters.Add("@Precisao", System.Data.SqlDbType.Float).Value = precisao;
                        }
                        cmd.Parameters.Add("@Evento", System.Data.SqlDbType.Char).Value = evento;
                        cmd.Parameters.Add("@CodRota", System.Data.SqlDbType.Char).Value = codRota;
                        // A null battery string is stored as empty text rather than DBNull.
                        cmd.Parameters.Add("@InfoBateria", System.Data.SqlDbType.Char).Value = informacaoBateria ?? string.Empty;

                        cmd.ExecuteNonQuery();

                        // Reuses the command; its parameters stay attached, but this text does not
                        // reference them. The result is the highest CodInterno in the whole table,
                        // or 0 when it is empty.
                        cmd.CommandText = "SELECT ISNULL(MAX(CodInterno),0) FROM Geolocalização";
                        int codInterno = Convert.ToInt32(cmd.ExecuteScalar());

                        return codInterno > 0;

                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message + "-" + Ex.Source);
            }
        }

        /// <summary>
        /// Routes the coordinates for each OS row matching ordemOS: an order without an address
        /// updates the client record, which may be forwarded to Sigma, and an order with one
        /// updates that ClientesEndereços row. Returns an ExpandoObject with atualizado = true and
        /// mensagem holding the client path's warning, empty when there was none or no order
        /// matched.
        /// </summary>
        public dynamic verificaAtualizacaoEndereco(string latitude, string longitude, int ordemOS, int unidade, bool atualizaSigma)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                try
                {
                    string retorno = string.Empty;

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                            
                        cmd.CommandText = "SELECT Cliente, ISNULL(CodEndereço, 0) AS CodEndereco, EmpresaSigma FROM OSs WHERE Ordem = @ordem";

                        cmd.Parameters.Add("@ordem", System.Data.SqlDbType.Int).Value = ordemOS;

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // ISNULL in the query turns a missing address into 0, so null and
                                // zero both take the client branch.
                                if(Convert.ToInt32(Funcoes.DbNull(dr, "CodEndereco")) == 0)
                                {
                                    // The helpers open their own connections, so the reader still
                                    // open on conn is not used for their commands. If several rows
                                    // match, the last client-branch message wins.
                                    retorno = atualizaCoordenadasCadastroCliente(latitude, longitude, Convert.ToInt32(Funcoes.DbNull(dr, "Cliente")), unidade, atualizaSigma, Convert.ToInt32(Funcoes.DbNull(dr, "EmpresaSigma")));
                                }
                                else
                                {
                                    atualizaCoordenadasEnderecoCliente(latitude, longitude, Convert.ToInt32(Funcoes.DbNull(dr, "CodEndereco")));
                                }
                            }
                        }
                    }

                    dynamic retornoRequisicao = new System.Dynamic.ExpandoObject();

                    retornoRequisicao.atualizado = true;
                    retornoRequisicao.mensagem = retorno;

                    return retornoRequisicao;
                }
                catch (Exception Ex)
                {
                    throw new Exception(Ex.Message + " - " + Ex.Source);
                }
                finally
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Overwrites latitude and longitude of one ClientesEndereços row matched by CodInterno;
        /// matching no row raises no error.
        /// </summary>
        private void atualizaCoordenadasEnderecoCliente(string latitude, string longitude, int codEndereco)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        cmd.CommandText = "UPDATE ClientesEndereços SET latitude = @latitude, longitude = @longitude WHERE CodInterno = @CodInterno";

                        cmd.Parameters.Add("@CodInterno", System.Data.SqlDbType.Int).Value = codEndereco;
                        // Dots become commas before the string reaches the Float parameter, e.g.
                        // "-23.55" becomes "-23,55".
                        cmd.Parameters.Add("@latitude", System.Data.SqlDbType.Float).Value = latitude.Replace(".", ",");
                        cmd.Parameters.Add("@longitude", System.Data.SqlDbType.Float).Value = longitude.Replace(".", ",");

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception Ex)
                {
                    throw new Exception(Ex.Message + " - " + Ex.Source);
                }
                finally
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores the coordinates on the client row, then optionally forwards them to Sigma. A
        /// forwarding failure does not undo the local update; it is turned into a warning message,
        /// and success returns an empty string.
        /// </summary>
        public string atualizaCoordenadasCadastroCliente(string latitude, string longitude, int codCliente, int unidade, bool atualizaSigma, int empresaSigma)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                try
                {
                    // Starts true so clients without a Sigma company (empresaSigma 0) skip the
                    // lookup; it turns false only when that company's connection type equals MONI,
                    // which blocks forwarding below.
                    bool tipoUtilizadoPadrao = true;

                    if (empresaSigma != 0)
                    {
                        tipoUtilizadoPadrao = (Convert.ToInt32(Funcoes.Pesquisa("TipoConexão", "ConexãoSigma", "IDSigma=" + empresaSigma, false)) == Aplicacoes.TipoMonitoramento.MONI) ? false : true;
                    }

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        cmd.CommandText = "UPDATE clientes SET latitude = @latitude, longitude = @longitude WHERE codCliente = @codCliente";

                        cmd.Parameters.Add("@latitude", System.Data.SqlDbType.Float).Value = latitude.Replace(".", ",");
                        cmd.Parameters.Add("@longitude", System.Data.SqlDbType.Float).Value = longitude.Replace(".", ",");
                        cmd.Parameters.Add("@CodCliente", System.Data.SqlDbType.Int).Value = codCliente;

                        cmd.ExecuteNonQuery();

                        try
                        {
                            if (atualizaSigma && tipoUtilizadoPadrao)
                            {
                                var chaveSigma = getEmpresaSigma(codCliente);

                                // The target comes from the unit's default Sigma connection, not
                                // the client's company: SIGMA_CLOUD uses the REST API, any other
                                // value the direct database update.
                                var tipoConexao = Funcoes.Pesquisa("TipoConexão", "ConexãoSigma", "Isnull(ConexãoPadrão,0)<>0 AND Unidade=" + unidade, false);

                                if (Convert.ToInt32(tipoConexao) == Aplicacoes.TipoMonitoramento.SIGMA_CLOUD)
                                {
                                    atualizaCoordenadasClienteSigmaCloud(latitude, longitude, chaveSigma, unidade);
                                }
                                else
                                {
                                    atualizaCoordenadasClienteSigma(latitude, longitude, chaveSigma, unidade);
                                }
                            }
                            
                        }
                        catch(Exception)
                        {
                            // Errors from either forwarding path end here and produce this
                            // message.
                            return "Coordenadas atualizadas com sucesso! Não foi possível atualizar as coordenadas no Sigma Cloud!";
                        }

                        return string.Empty;
                    }
                }
                catch (Exception Ex)
                {
                    throw new Exception(Ex.Message + " - " + Ex.Source);
                }
                finally
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Updates the dbCENTRAL row addressed by account key, company and partition in the Sigma
        /// database for this unit. When connStringSigma returns an empty string, nothing is updated
        /// and no error is raised.
        /// </summary>
        private void atualizaCoordenadasClienteSigma(string latitude, string longitude, ChaveSigma chave, int unidade)
        {
            string strConn = Funcoes.connStringSigma(unidade, chave.empresaSigma);

            if (!strConn.Equals(""))
            {
                try
                {
                    using (SqlConnection connSigma = new SqlConnection(strConn))
                    {
                        connSigma.Open();

                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = connSigma;

                            cmd.CommandText = "UPDATE dbCENTRAL SET NU_LATITUDE = @latitude, NU_LONGITUDE = @longitude WHERE dbCENTRAL.ID_CENTRAL = @chave AND dbCENTRAL.ID_EMPRESA= @empresa AND PARTICAO= @particao";

                            // Same dot-to-comma replacement as the local updates, as float.Parse
                            // reads the current culture.
                            cmd.Parameters.Add("@latitude", System.Data.SqlDbType.Float).Value = float.Parse(latitude.Replace(".", ","));
                            cmd.Parameters.Add("@longitude", System.Data.SqlDbType.Float).Value = float.Parse(longitude.Replace(".", ","));
                            // Key and partition are sent as text to match the VarChar parameters;
                            // chave itself is the integer read from Chaves.
                            cmd.Parameters.Add("@chave", System.Data.SqlDbType.VarChar).Value = chave.chave.ToString();
                            cmd.Parameters.Add("@empresa", System.Data.SqlDbType.Int).Value = chave.empresaSigma;
                            cmd.Parameters.Add("@particao", System.Data.SqlDbType.VarChar).Value = chave.particao.ToString();

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch(Exception Ex)
                {
                    throw new Exception(Ex.Message + " - " + Ex.Source);
                }
            }
        }

        /// <summary>
        /// Makes two calls with the same token: a GET on v2/accounts resolves the Sigma clientId
        /// from company, account code and partition, then a PUT on
        /// v1/clients/{clientId}/coordinates sends the coordinate strings as received, without the
        /// comma replacement. An empty token, any non-200 status or a failure reading the reply is
        /// rethrown wrapped.
        /// </summary>
        private bool atualizaCoordenadasClienteSigmaCloud(string latitude, string longitude, ChaveSigma chave, int unidade)
        {
            try
            {
                new SigmaCloud();
                var token = SigmaCloud.ConexaoSigma(chave.empresaSigma);

                if (String.IsNullOrEmpty(token))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service");
                }

                var client = new RestSharp.RestClient($"{SigmaCloud.URL}v2/accounts?companyId={chave.empresaSigma}&accountCode={chave.chave}&partition={chave.particao}");
                var request = new RestSharp.RestRequest(RestSharp.Method.GET);

                request.AddHeader("Authorization", token);
                RestSharp.IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível atualizar as coordenadas geográficas.");
                }

                // Only the first account in the returned JSON array is used; its clientId builds
                // the second URL.
                var responseObj = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(response.Content)[0];

                var clientSigma = new RestSharp.RestClient($"{SigmaCloud.URL}v1/clients/" + responseObj.clientId + "/coordinates");
                request = new RestSharp.RestRequest(RestSharp.Method.PUT);
                request.AddHeader("Authorization", token);
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(new { Latitude = latitude, Longitude = longitude });

                response = clientSigma.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception("Não foi possível atualizar as coordenadas geográficas.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return true;
        }

        /// <summary>
        /// Reads the client's Sigma account from Chaves. With several rows the last one read wins;
        /// with none, the struct keeps its defaults: chave 0, empresaSigma 0 and particao null.
        /// </summary>
        private Models.V2.Geolocalizacao.ChaveSigma getEmpresaSigma(int codCliente)
        {
            var chaveSigma = new Models.V2.Geolocalizacao.ChaveSigma();

            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        cmd.CommandText = "SELECT Chave, Partição, EmpresaSigma FROM Chaves WHERE CodCliente = @CodCliente";

                        cmd.Parameters.Add("@CodCliente", System.Data.SqlDbType.Int).Value = codCliente;

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                chaveSigma.chave = Convert.ToInt32(Funcoes.DbNull(dr, "Chave"));
                                chaveSigma.empresaSigma = Convert.ToInt32(Funcoes.DbNull(dr, "EmpresaSigma"));
                                chaveSigma.particao = Funcoes.DbNull(dr, "Partição").ToString();
                            }
                        }
                    }
                }
            }
            catch(Exception Ex)
            {
                throw new Exception(Ex.Message + " - " + Ex.Source);
            }

            return chaveSigma;
        }

        /// <summary>
        /// Sigma account address, made of the central's key, its partition and the Sigma company
        /// id, as used by both forwarding paths.
        /// </summary>
        public struct ChaveSigma
        {
            public int chave;
            public string particao;
            public int empresaSigma;
        }
    }
}
