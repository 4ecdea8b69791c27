/*
 * Searches customers visible to one unit and returns at most 50 matches with code, names, CPF/CNPJ
 * and modality. GetClientes validates the filter first. It then picks an exact-code or a substring
 * condition and adds a unit condition. After reading the rows, it trims the text fields. The
 * protected constructor and private setters mean instances are only built by this query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace WebApiServiceMobile.Models.All_Manager
{
    public class ClientesAllManager
    {
        protected ClientesAllManager()
        {
        }

        public int Codigo { get; private set; }
        public string Nome { get; private set; }
        public string Fantasia { get; private set; }
        public string CpfCnpj { get; private set; }
        public string Modalidade { get; private set; }

        public static List<ClientesAllManager> GetClientes(string filterValue, int unidade)
        {
            try
            {
                // Because && binds tighter than ||, null or blank input is always rejected, while
                // shorter input is rejected only when it does not end in '*'. For example, "ab"
                // fails and "5*" passes. This also guarantees a length of at least 1 for the
                // Substring below.
                if (string.IsNullOrWhiteSpace(filterValue) ||
                    filterValue.Length < 3 &&
                    !filterValue.Last().Equals('*'))
                {
                    throw new Exception("É necessário informar pelos menos 3 caracteres.");
                }

                // A trailing '*' asks for an exact customer code: "123*" matches CodCliente 123
                // only. Without it, the text is searched inside the code, Nome, Fantasia and
                // CGCCPF.
                var queryWhere = filterValue.Last().Equals('*') ? "WHERE ((Cast(CodCliente AS VARCHAR(30)) = @Codigo))" : "WHERE ((Cast(CodCliente AS VARCHAR(30)) LIKE @Filtro) OR (Nome LIKE @Filtro) OR (Fantasia LIKE @Filtro) OR (CGCCPF LIKE @Filtro))";

                var _result = new List<ClientesAllManager>();

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    // The unit number is an int interpolated into the SQL. Rows whose Unidade is
                    // null or 0 are returned for every unit. Modality codes other than V, L and R
                    // come back as "Venda".
                    using (var cmd = new SqlCommand($@"SELECT TOP 50 
                                                             CodCliente, 
                                                             ISNULL(Nome, '') AS Nome, 
                                                             ISNULL(Fantasia, '')AS Fantasia, 
                                                             ISNULL(CGCCPF, '') AS CGCCPF, 
                                                             Case Modalidade 
                                                                When 'V' Then 'Venda'  
                                                                When 'L' Then 'Locação' 
                                                                When 'R' Then 'Rastreamento' 
                                                                ELSE 'Venda' 
			                                                END AS Modalidade
                                                       FROM Clientes
                                                       {queryWhere} AND (ISNULL(Unidade, 0) = 0 OR Unidade = {unidade})", conn))
                    {
                        // Both parameters are always added, although only the one named in the
                        // chosen WHERE is used. For "abc", @Codigo is "ab" and @Filtro is "%abc%".
                        cmd.Parameters.AddWithValue("@Codigo", filterValue.Substring(0, filterValue.Length - 1));
                        cmd.Parameters.AddWithValue("@Filtro", $"%{filterValue}%");

                        using (var rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                _result.Add(new ClientesAllManager
                                {
                                    Codigo = Convert.ToInt32(Funcoes.DbNull(rd, "CodCliente")),
                                    Nome = Funcoes.DbNull(rd, "Nome").ToString().Trim(),
                                    Fantasia = Funcoes.DbNull(rd, "Fantasia").ToString().Trim(),
                                    CpfCnpj = Funcoes.DbNull(rd, "CGCCPF").ToString().Trim(),
                                    Modalidade = Funcoes.DbNull(rd, "Modalidade").ToString().Trim(),
                                });
                            }
                        }
                    }
                }

                return _result;
            }
            catch
            {
                throw;
            }
        }
    }
}
