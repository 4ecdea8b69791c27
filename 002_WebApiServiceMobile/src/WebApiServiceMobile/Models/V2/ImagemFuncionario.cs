/*
 * Loads resized photos of active employees of one or more units from SQL Server. Both query
 * methods read the Foto column as text and treat it as a path to an image file. ResizeImage scales
 * each image to 42x42 and returns it as base64 BMP data, or returns an empty string when the file
 * is missing. Those empty entries are then dropped from the result. ObterImagens returns class
 * instances keyed by long; BuscarImagens returns ImagemFuncionarioV2 structs keyed by int and logs
 * errors before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Web;
using System.Net.Http;
using System.Diagnostics;
using WebApiServiceMobile.Handlers;
using System.Linq;

namespace WebApiServiceMobile.Models.V2
{
    public class ImagemFuncionario
    {
        public long CodCliente { get; set; }
        public string Base64 { get; set; }

        /// <summary>
        /// Reads every row and closes the connection before resizing, so the file reads happen
        /// after the reader is done. The unit code is passed as an SQL parameter.
        /// </summary>
        public List<ImagemFuncionario> ObterImagens(long codUnidade)
        {
            try
            {
                List<ImagemFuncionario> listaRetorno = new List<ImagemFuncionario>();
                SqlConnection conexao = new SqlConnection(Funcoes.ConnString(false));

                // Keeps employees whose Senhas row is not marked inactive, whose photo is
                // non-empty, whose photo differs from the trimmed Descreve of DadosEntidades row
                // 172, and who belong to the given unit.
                string SQL =
                               @"Select
                                    Cast(cli.Foto as NVarchar(4000)) AS Foto,
                                    cli.CodCliente
                                From
                                    Clientes cli
                                    Inner Join Senhas se On cli.CodCliente = se.Funcionário
                                Where
                                    se.UsuárioInativo != 1
                                    and Cast(cli.Foto as nvarchar(4000)) <> (Select rtrim(Descreve) From DadosEntidades Where CodEntidade = 172)
                                    and DATALENGTH(cli.Foto) > 0
                                    and cli.Unidade = @CodUnidade";
                using (conexao)
                {
                    conexao.Open(); //INICIA A CONEXÃO

                    using (SqlCommand cmd = new SqlCommand(SQL, conexao))  //PASSA O COMANDO SQL E A CONEXÃO COMO PARAMETROS
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        SqlDataReader sqlDataReader = cmd.ExecuteReader();
                        while (sqlDataReader.Read())  //ENQUANTO ELE ESTIVE LENDO OS DADOS ELE ADICIONA NA LISTA
                        {
                            listaRetorno.Add(new ImagemFuncionario
                            {
                                CodCliente = Convert.ToInt64(sqlDataReader["CodCliente"]),
                                Base64 = Convert.ToString(sqlDataReader["Foto"]),
                            });
                        }
                    }
                }

                foreach (var imagem in listaRetorno)
                    imagem.Base64 = ResizeImage(imagem.Base64, new Size(42, 42), imagem.CodCliente);

                // ResizeImage returned an empty string for each missing file; those entries are
                // removed here, so the list can be shorter than the row count.
                listaRetorno.RemoveAll(x => string.IsNullOrEmpty(x.Base64));

                return listaRetorno;
            }
            catch (Exception ex)
            {
                // Rewraps any failure with only its message and source, so the original exception
                // type and stack are not carried over.
                throw new Exception(ex.Message + "-" + ex.Source);
            }
        }

        /// <summary>
        /// Uses the same filter as ObterImagens but for several units. The list is joined into the
        /// IN clause, e.g. [1, 5] gives In (1, 5); an empty list gives In (), which SQL Server
        /// rejects.
        /// </summary>
        public List<ImagemFuncionarioV2> BuscarImagens(List<int> unidades)
        {
            try
            {
                List<ImagemFuncionarioV2> listaRetorno = new List<ImagemFuncionarioV2>();
                SqlConnection conexao = new SqlConnection(Funcoes.ConnString(false));

                string SQL = $@"
                    Select
                        Cast(cli.Foto as NVarchar(4000)) AS Foto,
                        cli.CodCliente
                    From
                        Clientes cli
                        Inner Join Senhas se On cli.CodCliente = se.Funcionário
                    Where
                        se.UsuárioInativo != 1
                        and Cast(cli.Foto as nvarchar(4000)) <> (Select rtrim(Descreve) From DadosEntidades Where CodEntidade = 172)
                        and DATALENGTH(cli.Foto) > 0
                        and cli.Unidade In ({string.Join(", ", unidades)})";
                using (conexao)
                {
                    conexao.Open(); //INICIA A CONEXÃO

                    using (SqlCommand cmd = new SqlCommand(SQL, conexao))  //PASSA O COMANDO SQL E A CONEXÃO COMO PARAMETROS
                    {
                        SqlDataReader sqlDataReader = cmd.ExecuteReader();
                        while (sqlDataReader.Read())  //ENQUANTO ELE ESTIVE LENDO OS DADOS ELE ADICIONA NA LISTA
                        {
                            var imagem = new ImagemFuncionarioV2();
                            imagem.codigo = Convert.ToInt32(sqlDataReader["CodCliente"]);
                            // Resizes inside the read loop, so each file is read while the reader
                            // and connection are still open. CodCliente must fit in an int here.
                            imagem.base64 = ResizeImage(Convert.ToString(sqlDataReader["Foto"]), new Size(42, 42), imagem.codigo);
                            listaRetorno.Add(imagem);
                        }
                    }
                }
                listaRetorno.RemoveAll(x => string.IsNullOrEmpty(x.base64));

                return listaRetorno;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Reads caminhoImagem as a file path and base64-encodes the bytes, then decodes them back
        /// to the same bytes before GDI+ loads the image. A missing file or directory is logged and
        /// traced, and the method returns an empty string. Any other failure, such as bytes that
        /// are not an image, is logged and rethrown with the client code.
        /// </summary>
        public string ResizeImage(string caminhoImagem, Size tamanho, long codCliente)
        {
            try
            {
                string strBase64 = Convert.ToBase64String(File.ReadAllBytes(caminhoImagem));
                byte[] imageBytes = Convert.FromBase64String(strBase64);
                using (MemoryStream ms = new MemoryStream(imageBytes))
                using (Image original = Image.FromStream(ms))
                using (Image imagem = new Bitmap(original, tamanho))
                    return ConvertToBase64FromImage(imagem);
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, "FileNotFoundException", MethodBase.GetCurrentMethod().DeclaringType.Name);
                Trace.WriteLine($"Não foi possível acessar o caminho {caminhoImagem} para obtenção da imagem do usuário {codCliente}");
                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"Ocorreu um erro ao obter a imagem do usuário {codCliente}! \r\n {ex.Message}");
            }
        }

        private string ConvertToBase64FromImage(Image imagem)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Saves as BMP whatever the source file's format was, so the returned base64
                // always holds BMP data.
                imagem.Save(stream, ImageFormat.Bmp);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Result shape returned by BuscarImagens: an int code and the base64 BMP.
        /// </summary>
        public struct ImagemFuncionarioV2
        {
            public int codigo;
            public string base64;
        }
    }
}
