using System;
using System.Data;
using System.Data.SqlClient;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile
{
    /// <summary>
    /// Requests for a manager's approval (table Liberações). A request is pending while Ok = 0;
    /// it is approved when LiberadoPor is set and denied when BloqueadoPor is set.
    /// </summary>
    public class Liberacoes
    {
        public int codigo;
        public int unidade;
        public string usuario;
        public DateTime data;
        public string mensagem;
        public int nivel;
        public string liberadoPor;

        public struct ParametrosGravacaoMobile
        {
            public int unidade;
            public string usuario;
            public string mensagem;
            public int nivel;
        }

        public struct ParametrosLiberacaoMobile
        {
            public int codigo;
            public string senha;
            public int unidade;
            public string usuario;
        }

        /// <summary>
        /// Records a new pending request and returns its code.
        /// </summary>
        public static int GeraLiberacao(int unidade, string usuario, string mensagem, int nivel)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("", connection))
                    {
                        command.CommandText = @"INSERT INTO Liberações (Usuário, Data, Mensagem, Nível, Ok, Unidade)
                                                VALUES (@Usuario, @Data, @Mensagem, @Nivel, 0, @Unidade)";
                        command.Parameters.Add("@Usuario", SqlDbType.NVarChar).Value = usuario;
                        command.Parameters.Add("@Data", SqlDbType.DateTime).Value = DateTime.Now;
                        command.Parameters.Add("@Mensagem", SqlDbType.NVarChar).Value = mensagem;
                        command.Parameters.Add("@Nivel", SqlDbType.Int).Value = nivel;
                        command.Parameters.Add("@Unidade", SqlDbType.Int).Value = unidade;
                        command.ExecuteNonQuery();

                        command.CommandText = "SELECT MAX(CodInterno) FROM Liberações";
                        return Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("GeraLiberacao", ex.Message, "Liberacoes");
                throw new Exception(ex.Message);
            }
        }

        public int removeLiberacao(int codLiberacao)
        {
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand("DELETE FROM Liberações WHERE CodInterno = @CodInterno", connection))
                {
                    command.Parameters.Add("@CodInterno", SqlDbType.Int).Value = codLiberacao;
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Approval on the device: usuario and senha are those of the approving user, whose
        /// NívelLiberação must reach the level of the request. An approved request of a quote is
        /// written to the quote's history.
        /// </summary>
        public static bool Liberar(int codigo, string senha, int unidade, string usuario, int numOrcamento = 0, int codEmpresa = 0)
        {
            try
            {
                SqlParameter[] condicoes = new SqlParameter[] { new SqlParameter("@Usuário", usuario) };
                string senhaSis = Funcoes.DescriptografaSenha(Convert.ToString(Funcoes.Pesquisa("SenhaSis", "Senhas", condicoes, false))).ToUpper();
                if (string.IsNullOrEmpty(senhaSis) || !senhaSis.Equals((senha ?? "").ToUpper()))
                    return false;

                Liberacoes liberacao = obtemLiberacao(codigo);
                condicoes = new SqlParameter[] { new SqlParameter("@Usuário", usuario) };
                int nivelUsuario = Convert.ToInt32(Funcoes.Pesquisa("NívelLiberação", "Senhas", condicoes, false));
                if (nivelUsuario < liberacao.nivel)
                    return false;

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(@"UPDATE Liberações SET Ok = 1, LiberadoPor = @Usuario, DataLiberação = @Data, BloqueadoPor = NULL
                                                                 WHERE CodInterno = @CodInterno", connection))
                    {
                        command.Parameters.Add("@Usuario", SqlDbType.NVarChar).Value = usuario;
                        command.Parameters.Add("@Data", SqlDbType.DateTime).Value = DateTime.Now;
                        command.Parameters.Add("@CodInterno", SqlDbType.Int).Value = codigo;
                        if (command.ExecuteNonQuery() == 0)
                            return false;
                    }
                }

                if (numOrcamento > 0)
                    OrcamentoEventos.gravarEventoOrcamento(numOrcamento, codEmpresa, codigo);

                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("Liberar", ex.Message, "Liberacoes");
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// "0" pending, "1" approved, "2" denied. When a quote's request is found approved, it is
        /// written to the quote's history.
        /// </summary>
        public string retornaStatus(int codigoLiberacao, int numOrcamento = 0, int codEmpresa = 0)
        {
            string status = "0";
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand("SELECT Ok, LiberadoPor, BloqueadoPor FROM Liberações WHERE CodInterno = @CodInterno", connection))
                {
                    command.Parameters.Add("@CodInterno", SqlDbType.Int).Value = codigoLiberacao;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read() && Convert.ToInt32(Funcoes.DbNull(reader, "Ok")) != 0)
                        {
                            if (!string.IsNullOrEmpty(Convert.ToString(Funcoes.DbNull(reader, "LiberadoPor"))))
                                status = "1";
                            else if (!string.IsNullOrEmpty(Convert.ToString(Funcoes.DbNull(reader, "BloqueadoPor"))))
                                status = "2";
                        }
                    }
                }
            }

            if (status == "1" && numOrcamento > 0)
                OrcamentoEventos.gravarEventoOrcamento(numOrcamento, codEmpresa, codigoLiberacao);

            return status;
        }

        public static Liberacoes obtemLiberacao(int codigoLiberacao)
        {
            Liberacoes liberacao = new Liberacoes { codigo = codigoLiberacao };
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand("SELECT * FROM Liberações WHERE CodInterno = @CodInterno", connection))
                {
                    command.Parameters.Add("@CodInterno", SqlDbType.Int).Value = codigoLiberacao;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            liberacao.unidade = Convert.ToInt32(Funcoes.DbNull(reader, "Unidade"));
                            liberacao.usuario = Convert.ToString(Funcoes.DbNull(reader, "Usuário"));
                            liberacao.data = Convert.ToDateTime(Funcoes.DbNull(reader, "Data") ?? DateTime.MinValue);
                            liberacao.mensagem = Convert.ToString(Funcoes.DbNull(reader, "Mensagem"));
                            liberacao.nivel = Convert.ToInt32(Funcoes.DbNull(reader, "Nível"));
                            liberacao.liberadoPor = Convert.ToString(Funcoes.DbNull(reader, "LiberadoPor"));
                        }
                    }
                }
            }
            return liberacao;
        }

        public static string obtemNivel(int nivel)
        {
            return Convert.ToString(nivel);
        }
    }
}
