/*
 * Overwrites the Ficha column of the Prospects row identified by codProspect with the given text.
 * On success it returns true. On failure it writes an error log entry and then throws a new
 * Exception that joins the message and source.
 */
using System;
using System.Data.SqlClient;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public class FichaTecnica
    {
        public FichaTecnica(){}

        /// <summary>
        /// The method returns true even when no row has this codProspect, because it ignores the
        /// affected-row count from ExecuteNonQuery. AddWithValue infers each parameter's SQL type
        /// from the .NET value.
        /// </summary>
        public bool alterarFichaTecnica(int codProspect, string fichaCadastral)
        {
            try {
                using (var _myCon = new SqlConnection(global::Funcoes.ConnString(false)))
                {
                    _myCon.Open();
                    using (var _mySqlCmd = new SqlCommand())
                    {
                        _mySqlCmd.CommandText = @"UPDATE Prospects SET Ficha=@FichaCadastral WHERE CodProspect=@CodProspect";
                        _mySqlCmd.Connection = _myCon;
                        _mySqlCmd.Parameters.AddWithValue("@CodProspect", codProspect);
                        _mySqlCmd.Parameters.AddWithValue("@FichaCadastral", fichaCadastral);
                        _mySqlCmd.ExecuteNonQuery();
                    }
                }
                return true;
            } catch(Exception X) {
                // The error is logged before the rethrow, so the failure is still recorded if the
                // caller catches and discards the new exception.
                LogHandler.WriteErrorLog("alterarFichaTecnica", $"{X.Message}", "FichaTecnica");
                throw new Exception($"{X.Message} - {X.Source}");
            }
        }
    }
}
