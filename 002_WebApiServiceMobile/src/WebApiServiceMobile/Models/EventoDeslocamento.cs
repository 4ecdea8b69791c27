/*
 * Stores one location event of a trip and returns it with its new server id. The event is linked
 * through codigoDeslocamentoService, the trip's server id, which sincronizaDados fills before
 * calling; codigoDeslocamento is the device-side trip id used only for that mapping. A caller's
 * connection is used with trans and neither opened nor disposed here; when con is null one is
 * created, opened and disposed locally.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models
{
    public class EventoDeslocamento
    {
        public int codigo;
        public int codigoService;
        public int codigoDeslocamento;
        public int codigoDeslocamentoService;
        public float latitude;
        public float longitude;
        public int precisao;
        public DateTime dataMobile;
        public DateTime dataGravacao;
        public bool checkin;

        /// <summary>
        /// DataGravacao is stamped with the server's DateTime.Now at insert, while dataMobile keeps
        /// the device time. Failures are logged and rethrown wrapped.
        /// </summary>
        public static EventoDeslocamento gravarNovoEvento(EventoDeslocamento evento, SqlConnection con, SqlTransaction trans)
        {
            bool isExternalCon = (con != null);

            if (con == null)
                con = new SqlConnection(Funcoes.ConnString(false));

            try
            {
                if (!isExternalCon)
                    con.Open();

                using (SqlCommand cmd = new SqlCommand(@"INSERT INTO EventoDeslocamento 
                        (CodigoDeslocamento, Latitude, Longitude, Precisao, DataMobile, DataGravacao, Checkin ) VALUES 
                        (@codDeslocamento, @latitude, @longitude, @precisao, @dtMobile, @dtGravacao, @checkin)", con, trans))
                {

                    // Must be the id of a stored trip; sincronizaDados calls this only when it is
                    // greater than 0.
                    cmd.Parameters.Add("@codDeslocamento", SqlDbType.Int).Value = evento.codigoDeslocamentoService;
                    cmd.Parameters.Add("@latitude", SqlDbType.Float).Value = evento.latitude;
                    cmd.Parameters.Add("@longitude", SqlDbType.Float).Value = evento.longitude;
                    cmd.Parameters.Add("@precisao", SqlDbType.Int).Value = Convert.ToInt32(evento.precisao);
                    cmd.Parameters.Add("@dtMobile", SqlDbType.DateTime).Value = evento.dataMobile;
                    cmd.Parameters.Add("@dtGravacao", SqlDbType.DateTime).Value = DateTime.Now;
                    cmd.Parameters.Add("@checkin", SqlDbType.Bit).Value = evento.checkin;

                    // SCOPE_IDENTITY() runs in the same batch as the insert, so it returns the id
                    // of the row inserted here.
                    cmd.CommandText += "; SELECT SCOPE_IDENTITY()";
                    evento.codigoService = Convert.ToInt32(cmd.ExecuteScalar());

                    return evento;
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("EventoDeslocamento: gravarNovoevento() ->" + e.Message);
            }
            finally
            {
                if (!isExternalCon)
                    con.Dispose();
            }
        }
    }
}
