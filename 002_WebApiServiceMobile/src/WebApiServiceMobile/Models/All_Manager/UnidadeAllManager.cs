/*
 * Stores a document ID against a unit row: atualizaDocumentIdUnidade adds the DocumentIDFirebase
 * column to Unidades if it is missing, then sets that column on the row whose CodUnidade equals
 * codigo, all on one connection.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.All_Manager {
	public class UnidadeAllManager {
		public string documentID { get; set; }
		public int codigo { get; set; }
		public List<EmpresaAllManager> empresasUnidade { get; set; }

		public bool atualizaDocumentIdUnidade() {
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
				conn.Open();

				// The INFORMATION_SCHEMA guard makes this a no-op once the column exists, so it
				// can run on every call, and it must run before script2, which references the
				// column.
				string script1 = @"
                        IF NOT EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                            WHERE TABLE_NAME = 'Unidades' AND COLUMN_NAME = 'DocumentIDFirebase'
                        )
                        BEGIN
                            ALTER TABLE Unidades
                            ADD DocumentIDFirebase NVARCHAR(50)
                        END";


				string script2 = @"UPDATE Unidades SET DocumentIDFirebase = @documentID WHERE CodUnidade = @unidade";

				using (SqlCommand cmd = new SqlCommand(script1, conn)) {
					cmd.ExecuteNonQuery();
					cmd.CommandText = script2;
					// Parameters are added only after script1 has run, so the schema batch
					// executes without them and the same command is then reused for the update.
					cmd.Parameters.AddWithValue("@documentID", documentID);
					cmd.Parameters.AddWithValue("@unidade", codigo);

					// True only when a row matched codigo; an unknown unit code returns false
					// instead of throwing.
					return cmd.ExecuteNonQuery() > 0;
				}
			}
		}
	}
}
