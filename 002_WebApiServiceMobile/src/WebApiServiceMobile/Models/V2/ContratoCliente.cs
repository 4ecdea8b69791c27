/*
 * Holds a client's contract settings: the communication channels as one readable label, the test
 * hour, the radio-test flag and the internet type. One constructor takes these values directly,
 * and the other loads them from the ClientesContratos table by client code. Both pass the four
 * channel flags through setMeioComunicacao. That method depends on meioComunicacao starting as the
 * empty string set by its field initializer, which runs before either constructor body.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public class ContratoCliente
    {
        #region PROPERTIES

        public string meioComunicacao = string.Empty;
        public string horaTeste = string.Empty;
        public string tipoInternet = string.Empty;
        public bool testeRadio = false;

        #endregion

        #region CONSTRUTORES

        public ContratoCliente(bool fone, bool radio, bool gprs, bool internet, string horaTeste, bool testeRadio, string tipoInternet)
        {
            setMeioComunicacao(fone, radio, gprs, internet);
            this.horaTeste = horaTeste;
            this.testeRadio = testeRadio;
            this.tipoInternet = tipoInternet;
        }

        /// <summary>
        /// If the client has no contract row, every field keeps its initializer value: empty
        /// strings and false.
        /// </summary>
        public ContratoCliente(long codCliente)
        {
            GetContrato(codCliente);
        }

        private void GetContrato(long codCliente)
        {
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    sqlConn.Open();

                    using (var sqlcmd = new SqlCommand())
                    {
                        sqlcmd.Connection = sqlConn;

                        sqlcmd.CommandText = @"SELECT 
	                                            Fone, 
	                                            Radio, 
	                                            GPRS, 
	                                            Internet, 
	                                            HoraTeste, 
	                                            TesteRadio,
	                                            TipoInternet
                                            FROM ClientesContratos
	                                            WHERE CodCliente = @codCliente";
                        // The long client code is bound as a 32-bit Int parameter.
                        sqlcmd.Parameters.Add("@codCliente", SqlDbType.Int).Value = codCliente;
                        using (SqlDataReader sdrContrato = sqlcmd.ExecuteReader())
                        {
                            // Only the first row is read; any further contract rows for the same
                            // client are ignored.
                            if (sdrContrato.Read())
                            {
                                setMeioComunicacao(
                                                Convert.ToBoolean(Funcoes.DbNull(sdrContrato, "Fone")),
                                                Convert.ToBoolean(Funcoes.DbNull(sdrContrato, "Radio")),
                                                Convert.ToBoolean(Funcoes.DbNull(sdrContrato, "GPRS")),
                                                Convert.ToBoolean(Funcoes.DbNull(sdrContrato, "Internet"))
                                                );
                                this.horaTeste = Convert.ToString(Funcoes.DbNull(sdrContrato, "HoraTeste"));
                                this.testeRadio = Convert.ToBoolean(Funcoes.DbNull(sdrContrato, "TesteRadio"));
                                this.tipoInternet = Convert.ToString(Funcoes.DbNull(sdrContrato, "TipoInternet"));
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Called inside the catch block, GetCurrentMethod puts GetContrato and its
                // declaring type ContratoCliente in the log entry. The rethrown Exception keeps
                // only the message.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, err.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(err.Message);
            }
        }

        #endregion

        #region METHODS
        /// <summary>
        /// Appends a label for each true flag in the fixed order Telefone, Rádio, GPRS, Internet,
        /// and puts " - " before every label after the first. For example, radio and gprs true with
        /// the rest false give "Rádio - GPRS", and all false leave the string empty. Because it
        /// appends, each constructor calls it only once.
        /// </summary>
        private void setMeioComunicacao(bool fone, bool radio, bool gprs, bool internet)
        {
            if (fone) { meioComunicacao += "Telefone"; }
            if (radio) { meioComunicacao += (string.IsNullOrWhiteSpace(meioComunicacao) ? "Rádio" : " - Rádio"); }
            if (gprs) { meioComunicacao += (string.IsNullOrWhiteSpace(meioComunicacao) ? "GPRS" : " - GPRS"); }
            if (internet) { meioComunicacao += (string.IsNullOrWhiteSpace(meioComunicacao) ? "Internet" : " - Internet"); }
        }
        #endregion
    }
}
