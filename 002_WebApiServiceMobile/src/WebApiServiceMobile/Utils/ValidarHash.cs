using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace WebApiServiceMobile.Utils
{
    /// <summary>
    /// The "hash" header of the partner endpoints (OS integration, slip query): it is the secret
    /// shared with the company's WhatsApp integration (Empresas.ChaveBearerSecreJalralix).
    /// </summary>
    public static class ValidarHash
    {
        public static async Task<bool> ValidarHashAsync(string hash)
        {
            if (string.IsNullOrWhiteSpace(hash))
                return false;

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                await con.OpenAsync();
                using (SqlCommand cmd = new SqlCommand("SELECT COUNT(1) FROM Empresas WHERE ISNULL(LTRIM(RTRIM(ChaveBearerSecreJalralix)), '') = @Hash", con))
                {
                    cmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash.Trim();
                    return Convert.ToInt32(await cmd.ExecuteScalarAsync()) > 0;
                }
            }
        }
    }
}
