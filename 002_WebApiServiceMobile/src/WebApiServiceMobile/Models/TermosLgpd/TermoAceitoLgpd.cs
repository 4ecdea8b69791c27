/*
 * Records and queries acceptances of terms. Gravar validates the object, then inserts one row into
 * TermosAceiteLGPD inside a transaction committed after the insert. Obter reports whether the
 * given CodCliente or CodTestemunha, exactly one of them, accepted a given IdTermo within the last
 * year. Both use the ValidacaoParametros overloads, where zero means an ID was not given.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Extensions;

namespace WebApiServiceMobile.Models.TermosLgpd
{
    public class TermoAceitoLgpd
    {
        public int IdTermo { get; set; }
        public int CodCliente { get; set; }
        public int CodTestemunha { get; set; }
        public DateTimeOffset DataAceite { get; set; }
        public string Aplicativo { get; set; }
        public static void Gravar(TermoAceitoLgpd aceitaTermoLgpd)
        {
            ValidacaoParametros(aceitaTermoLgpd);

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                const string query = @"
                    INSERT INTO TermosAceiteLGPD
                                (CodCliente, CodTestemunha, DataAceite, Aplicativo, IdTermo)
                         VALUES (@CodCliente, @CodTestemunha, @DataAceite, @Aplicativo, @IdTermo)";

                conn.Open();
                // If ExecuteNonQuery throws, Commit is never reached and disposing the connection
                // ends the transaction uncommitted.
                var trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                using (SqlCommand cmd = new SqlCommand(query, conn, trans))
                {
                    cmd.Parameters.Add("@IdTermo", SqlDbType.Int).Value = aceitaTermoLgpd.IdTermo;
                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = aceitaTermoLgpd.CodCliente;
                    cmd.Parameters.Add("@CodTestemunha", SqlDbType.Int).Value = aceitaTermoLgpd.CodTestemunha;
                    cmd.Parameters.Add("@DataAceite", SqlDbType.DateTimeOffset).Value = aceitaTermoLgpd.DataAceite;
                    cmd.Parameters.Add("@Aplicativo", SqlDbType.NVarChar).Value = aceitaTermoLgpd.Aplicativo;
                    cmd.ExecuteNonQuery();
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Defaults of 0 mean "not given": the shared validation rejects both being zero and the
        /// check below rejects both being set.
        /// </summary>
        public static bool Obter(int idTermo, int codCliente = 0, int codTestemunha = 0)
        {
            ValidacaoParametros(idTermo, codCliente, codTestemunha);


            if (codCliente != 0 && codTestemunha != 0)
            {
                throw new ValidacaoParametroException("Não é possível informar ambos os parâmetros 'codCliente' e 'codTestemunha'", true);
            }

            // Example: Obter(3, codCliente: 10) filters on CodCliente = 10, while Obter(3,
            // codTestemunha: 7) filters on CodTestemunha = 7; the integers go straight into the
            // SQL text.
            var campoWhere = codCliente != 0 ? $"CodCliente = {codCliente}" : $"CodTestemunha = {codTestemunha}";

            // The query yields the string 'TRUE' or 'FALSE', which ToBoolean turns into a bool;
            // only acceptances dated after one year before now count.
            return  Funcoes.Pesquisa($@"
                SELECT
                    CASE WHEN EXISTS
                    (
                    SELECT TOP 1 CodInterno AS Quantidade
                    FROM TermosAceiteLGPD 
                    WHERE {campoWhere}
                        AND IdTermo = {idTermo}
                        AND DataAceite > Convert(datetime, (DATEADD(YEAR, -1, GETDATE())))
                    )
                    THEN 'TRUE' ELSE 'FALSE' END
                AS Existe").ToBoolean();


        }

        /// <summary>
        /// A null object fails with ArgumentException; other failures raise
        /// ValidacaoParametroException naming the field.
        /// </summary>
        private static void ValidacaoParametros(TermoAceitoLgpd termoAceito)
        {
            if (termoAceito == null)
            {
                throw new ArgumentException("Parâmetros inválidos");
            }

            ValidacaoParametros(termoAceito.IdTermo, termoAceito.CodCliente, termoAceito.CodTestemunha);

            if (string.IsNullOrEmpty(termoAceito.Aplicativo))
            {
                throw new ValidacaoParametroException("aplicativo");
            }

            // DataAceite left unset keeps the struct default DateTimeOffset.MinValue, so that
            // value is treated as missing.
            if (termoAceito.DataAceite == DateTimeOffset.MinValue)
            {
                throw new ValidacaoParametroException("dataAceite");
            }
        }

        private static void ValidacaoParametros(int idTermo, int codCliente, int codTestemunha)
        {
            if (idTermo == 0)
            {
                throw new ValidacaoParametroException("idTermo");
            }

            if (codCliente == 0 && codTestemunha == 0)
            {
                throw new ValidacaoParametroException("Deve ser informado o 'codCliente' ou o 'codTestemunha'", true);
            }
        }
    }
}
