/*
 * Defines a plain technician record and a query that lists each technician under a supervisor
 * together with that technician's most recent geolocation. obterListaTecnicos is an instance
 * method but uses no instance state, so callers create an instance with the public parameterless
 * constructor and call it. Each result row passes through the private constructor, which replaces
 * commas with dots in the coordinates.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Holds only public fields and has no behaviour of its own. The position query below does not
    /// use it.
    /// </summary>
    public class Tecnico
    {
        public int codCliente;
        public int codSupervisor;
        public string nome;
        public string endereco;
        public string latitude;
        public string longitude;
        public int idTecnicoMonitoramento;
    }

    public class UltimaPosicaoTecnico
    {
        public int codTecnico { get; set; }
        public string nome { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public DateTime dataEvento { get; set; }
        public UltimaPosicaoTecnico(){ }
        /// <summary>
        /// Commas become dots in both coordinates, so "-23,55" is stored as "-23.55". The name,
        /// code and event date are stored unchanged.
        /// </summary>
        private UltimaPosicaoTecnico(int codTecnico, string nome, string latitude, string longitude, DateTime dataEvento) {
            this.codTecnico = codTecnico;
            this.nome = nome;
            this.latitude = latitude.Replace(',','.');
            this.longitude = longitude.Replace(',', '.');
            this.dataEvento = dataEvento;
        }

        /// <summary>
        /// The CTE takes each CodCliente's highest CodInterno in Geolocalização as that client's
        /// latest position. The inner joins drop technicians with no position at all. The LEFT JOIN
        /// to Senhas keeps clients that have no Senhas row. Clients whose Senhas row is marked
        /// inactive, or whose DataDesativação is now or earlier, are excluded.
        /// </summary>
        public List<UltimaPosicaoTecnico> obterListaTecnicos(long codSupervisor)
        {
            try
            {
                List<UltimaPosicaoTecnico> listaTecnicos = new List<UltimaPosicaoTecnico>();
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var comm = new SqlCommand(
                                      @"WITH UltimoCodInternoGeoLocalizacao AS (
	                                                            SELECT CodCliente, Max(CodInterno) As CodInterno
	                                                                From Geolocalização
	                                                                Group By CodCliente
                                                            )
                                                            SELECT 
	                                                            C.Nome,
	                                                            C.CodCliente,
	                                                            GL.Latitude,
	                                                            GL.Longitude,
	                                                            GL.DataEvento
                                                            FROM Clientes C
	                                                            INNER JOIN UltimoCodInternoGeoLocalizacao UCGL ON UCGL.CodCliente = C.CodCliente
	                                                            INNER JOIN Geolocalização GL ON GL.CodInterno = UCGL.CodInterno
	                                                            LEFT JOIN Senhas S ON S.Funcionário = C.CodCliente
	                                                            WHERE Tipo = 'Z' AND Gecom = @supervisor AND (ISNULL(S.UsuárioInativo, 0) = 0 AND (S.DataDesativação IS NULL OR S.DataDesativação > GETDATE()))"
                                     , conn))
                    {
                        comm.Parameters.Add("@supervisor", System.Data.SqlDbType.Int).Value = codSupervisor;
                        using (var reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                listaTecnicos.Add(new UltimaPosicaoTecnico(
                                                    Convert.ToInt32(Funcoes.DbNull(reader, "CodCliente")),
                                                    Convert.ToString(Funcoes.DbNull(reader, "Nome")),
                                                    Convert.ToString(Funcoes.DbNull(reader, "Latitude")),
                                                    Convert.ToString(Funcoes.DbNull(reader, "Longitude")),
                                                    Convert.ToDateTime(Funcoes.DbNull(reader, "DataEvento"))
                                    )
                                 );
                            }
                        }
                    }
                }
                return listaTecnicos;
            }
            catch (Exception ex)
            {
                // Logs under the current method's name and the name of its declaring type, both
                // taken by reflection. It then rethrows with only the message.
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }
    }
   
}
