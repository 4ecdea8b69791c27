/*
 * Saves, lists and summarizes sales prospects in SQL Server and manages their image files under
 * the web application's Arquivos folder. The public fields make an instance double as the prospect
 * record that remoting clients send and receive. gravarProspect inserts or updates a row, adds a
 * first contact for new rows, and re-reads the result through listarProspects, which fills names,
 * descriptions and counts with one lookup per value per row through Funcoes. moverUpLoad prefixes
 * an uploaded image with the prospect code, copies it to the unit's folder, writes a thumbnail and
 * returns listaArquivos. retornaRanking counts each seller's activity for today and for the
 * current month, and every method rethrows failures as a plain Exception carrying only the message
 * and source.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using WebApiServiceMobile.Models.V2;

/// <summary>
/// The FluorineFx RemotingService attribute exposes the public methods to remoting clients, which
/// is why records travel as this class and these nested structs.
/// </summary>
[RemotingService]
public class Prospects
{
    /// <summary>
    /// Zero marks a new prospect: gravarProspect inserts and runs the duplicate check only when
    /// this is 0, and updates the row with this key otherwise.
    /// </summary>
    public int codProspect;
    public string nome;
    public string endereco;
    public string numeroEndereco;
    public string bairro;
    public string cidade;
    public string estado;
    public string cep;
    public string codIBGE;
    public string emailUrl;
    /// <summary>
    /// Held as decimal here but written through SqlDbType.Float parameters and read back with
    /// Convert.ToDecimal.
    /// </summary>
    public decimal geoLatitude;
    public decimal geoLongitude;
    public string fone;
    public string fax;
    /// <summary>
    /// Only ever set to true by listarProspects, because its query already drops rows flagged
    /// Inativo.
    /// </summary>
    public bool ativo;
    public int codDEInteresse;
    public string descreveInteresse;
    public int codDEAtividade;
    public string descreveAtividade;
    public int codVendedor;
    public string nomeVendedor;
    public int codDEOrigem;
    public string descreveOrigem;
    public DateTime dataCadastro;
    public string status;
    public int codClienteGerado;
    public string fichaCadastral;
    public int codUnidade;
    /// <summary>
    /// Sum of two counts of Orçamentos rows: those whose Cliente is codClienteGerado and those
    /// whose Prospect is codProspect.
    /// </summary>
    public int totalOrcamentos;
    public int totalAcaoVendas;
    /// <summary>
    /// Taken from the prospect's latest sales action and rounded to a whole number before it is
    /// stored here.
    /// </summary>
    public decimal probabilidade;
    public string usuario;
    public bool repassado;

    /// <summary>
    /// One seller's counts for a single period; retornaRanking fills one per Clientes row of type
    /// 'V' in the unit.
    /// </summary>
    public struct ResultadoVendedor
    {
        public int codVendedor;
        public string nome;
        public int prospects;
        public int acoes;
        public int propostas;
        public int fechamentos;
    }

    /// <summary>
    /// Both lists come from the same seller query run over two ranges, so they hold the same
    /// sellers in the same order.
    /// </summary>
    public struct Ranking
    {
        public List<ResultadoVendedor> rankingDia;
        public List<ResultadoVendedor> rankingMes;
    }

    public struct Arquivos
    {
        /// <summary>
        /// Holds just the file name inside the Arquivos folder, not a path or address.
        /// </summary>
        public string url;
    }

    [Obsolete]
    public List<Prospects> gravarProspect(Prospects prospect)
    {
        try
        {
            var retorno = "";

            if (prospect.codProspect == 0)
            {
                // Day window for the duplicate check below, read from the Codigo column of the
                // DadosEntidades row matching this unit and CodEntidade 81.
                long diasInteresse = Convert.ToInt64(Funcoes.Pesquisa("Codigo", "DadosEntidades", "Unidade=" + prospect.codUnidade + " And CodEntidade=81"));

                // A new prospect is refused when an existing one has the same name (case- and
                // accent-insensitive) or the same street and number, and its last activity, the
                // later of its newest sales action and newest quote, each defaulting to
                // DataCadastro, is fewer than diasInteresse days old. With a 30-day window, a
                // match last touched 10 days ago blocks the insert; one idle for 45 days does not.
                // Quotes are doubled so names like D'Ávila stay inside the literal.
                if (Convert.ToInt32(Funcoes.DCount("CodProspect", "Prospects", "(Nome Collate Latin1_General_CI_AI = '" + (prospect.nome ?? "").Replace("'", "''") + "' Or (Endereço='" + (prospect.endereco ?? "").Replace("'", "''") + "' And NumCasa='" + (prospect.numeroEndereco ?? "").Replace("'", "''") + "')) And (Case When Isnull((Select Top 1 Data From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc), DataCadastro)>Isnull((Select Top 1 Emissão From Orçamentos Where CodProspect=Prospects.CodProspect Order By Emissão Desc), DataCadastro) Then DATEDIFF(DAY, Isnull((Select Top 1 Data From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc), DataCadastro), GetDate()) Else DATEDIFF(DAY, Isnull((Select Top 1 Emissão From Orçamentos Where CodProspect=Prospects.CodProspect Order By Emissão Desc), DataCadastro), GetDate()) End)<" + diasInteresse)) > 0)
                    throw new Exception("Prospect já existente!");
            }

            // emailUrl, cep and the fields trimmed below must be non-null, since their methods are
            // called directly.
            prospect.emailUrl = prospect.emailUrl.ToLower();

            // An 8-digit CEP such as "12345678" is stored as "12345-678"; any other length is
            // stored as sent. listarProspects strips the hyphen again, so clients always see
            // digits only.
            if(prospect.cep.Length == 8)
                prospect.cep = prospect.cep.Substring(0, 5) + "-" + prospect.cep.Substring(5, 3);

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    if (prospect.codProspect == 0)
                    {
                        retorno = "cadastrou";

                        // Only the insert writes DataCadastro, Status, CodCliente, Unidade,
                        // Usuário and the OrigemMobile flag; an update leaves those columns as
                        // they were.
                        cmd.CommandText = "INSERT INTO Prospects (Nome, Endereço, NumCasa, Bairro, Cidade, Estado, CEP, Latitude, Longitude, Fone1, Fax, Interesse, Atividade, Vendedor, Origem, DataCadastro, Status, CodCliente, Ficha, Unidade, Email, Usuário, OrigemMobile) VALUES (@Nome, @Endereco, @NumeroEndereco, @Bairro, @Cidade, @Estado, @CEP, @GeoLatitude, @GeoLongitude, @Fone, @Fax, @CodDEInteresse, @CodDEAtividade, @CodVendedor, @CodDEOrigem, @DataCadastro, @Status, @CodClienteGerado, @FichaCadastral, @CodUnidade, @Email, @Usuario, 1)";
                    }
                    else
                    {
                        retorno = "alterou";

                        cmd.CommandText = "UPDATE Prospects SET Nome=@Nome, Endereço=@Endereco, NumCasa=@NumeroEndereco, Bairro=@Bairro, Cidade=@Cidade, Estado=@Estado, CEP=@CEP, Latitude=@GeoLatitude, Longitude=@GeoLongitude, Fone1=@Fone, Fax=@Fax, Interesse=@CodDEInteresse, Atividade=@CodDEAtividade, Vendedor=@CodVendedor, Origem=@CodDEOrigem, Ficha=@FichaCadastral, Email=@Email WHERE CodProspect=@CodProspect";

                        cmd.Parameters.AddWithValue("@CodProspect", prospect.codProspect);
                    }

                    cmd.Connection = con;

                    cmd.Parameters.Add("@Nome", SqlDbType.NVarChar).Value = prospect.nome.Trim();
                    cmd.Parameters.Add("@Endereco", SqlDbType.NVarChar).Value = prospect.endereco.Trim();
                    cmd.Parameters.Add("@NumeroEndereco", SqlDbType.NVarChar).Value = prospect.numeroEndereco.Trim();
                    cmd.Parameters.Add("@Bairro", SqlDbType.NVarChar).Value = prospect.bairro.Trim();
                    cmd.Parameters.Add("@Cidade", SqlDbType.NVarChar).Value = prospect.cidade.Trim();
                    cmd.Parameters.Add("@Estado", SqlDbType.NVarChar).Value = prospect.estado.Trim();
                    cmd.Parameters.Add("@CEP", SqlDbType.NVarChar).Value = prospect.cep.Trim();
                    cmd.Parameters.Add("@GeoLatitude", SqlDbType.Float).Value = prospect.geoLatitude;
                    cmd.Parameters.Add("@GeoLongitude", SqlDbType.Float).Value = prospect.geoLongitude;
                    cmd.Parameters.Add("@Fone", SqlDbType.NVarChar).Value = prospect.fone;
                    cmd.Parameters.Add("@Fax", SqlDbType.NVarChar).Value = prospect.fax;
                    cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = prospect.emailUrl;
                    cmd.Parameters.Add("@CodDEInteresse", SqlDbType.Int).Value = prospect.codDEInteresse;
                    cmd.Parameters.Add("@CodDEAtividade", SqlDbType.Int).Value = prospect.codDEAtividade;
                    cmd.Parameters.Add("@CodVendedor", SqlDbType.Int).Value = prospect.codVendedor;
                    cmd.Parameters.Add("@CodDEOrigem", SqlDbType.Int).Value = prospect.codDEOrigem;

                    if (prospect.codProspect == 0)
                    {
                        // These parameters are added only for inserts because the UPDATE text does
                        // not reference them; the registration time is the server's clock, not a
                        // client value.
                        cmd.Parameters.Add("@DataCadastro", SqlDbType.DateTime).Value = DateTime.Now;
                        cmd.Parameters.Add("@CodUnidade", SqlDbType.Int).Value = prospect.codUnidade;
                        cmd.Parameters.Add("@Status", SqlDbType.NVarChar).Value = prospect.status;
                        cmd.Parameters.Add("@CodClienteGerado", SqlDbType.Int).Value = prospect.codClienteGerado;
                        cmd.Parameters.Add("@Usuario", SqlDbType.NVarChar).Value = prospect.usuario;
                    }

                    // Ficha is bound as NText and trimmed, so fichaCadastral must be non-null even
                    // on updates.
                    cmd.Parameters.Add("@FichaCadastral", SqlDbType.NText).Value = prospect.fichaCadastral.Trim();                    

                    cmd.ExecuteNonQuery();
                }
            }

            // The new key is read back as the largest CodProspect after the insert, since the
            // INSERT returns no identity value.
            if (retorno == "cadastrou")
            {
                prospect.codProspect = Convert.ToInt32(Funcoes.Pesquisa("MAX(CodProspect)", "Prospects"));

                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // Every new prospect gets a first contact that mirrors its name, phone,
                        // fax, origin and email.
                        cmd.CommandText = "INSERT INTO ProspectsContatos (CodProspect, Nome, Fone1, Fax, Origem, Email) VALUES (@CodProspect, @Nome, @Fone, @Fax, @CodDEOrigem, @Email)";

                        cmd.Connection = con;

                        cmd.Parameters.Add("@CodProspect", SqlDbType.Int).Value = prospect.codProspect;
                        cmd.Parameters.Add("@Nome", SqlDbType.NVarChar).Value = prospect.nome.Trim();
                        cmd.Parameters.Add("@Fone", SqlDbType.NVarChar).Value = prospect.fone;
                        cmd.Parameters.Add("@Fax", SqlDbType.NVarChar).Value = prospect.fax;
                        cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = prospect.emailUrl;
                        cmd.Parameters.Add("@CodDEOrigem", SqlDbType.Int).Value = prospect.codDEOrigem;                        

                        cmd.ExecuteNonQuery();
                    }
                }
            }

            // Re-reading through listarProspects returns the saved row with its looked-up
            // descriptions and counts as a one-element list; it comes back empty if that row is
            // flagged Inativo.
            return listarProspects("CodProspect=" + prospect.codProspect);

        }
        catch (Exception ex)
        {
            // Callers receive only a plain Exception whose text is the original message plus its
            // Source.
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    /// <summary>
    /// filtro is appended verbatim as SQL after the Inativo condition, so it must be a complete
    /// boolean expression such as "CodProspect=15". Each returned row costs several further queries
    /// through Funcoes.Pesquisa and Funcoes.DCount.
    /// </summary>
    public List<Prospects> listarProspects(string filtro)
    {
        try
        {
            var prospects = new List<Prospects>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    // Isnull treats a null Inativo as 0, so rows without the flag are listed.
                    cmd.CommandText = "SELECT * FROM Prospects WHERE Isnull(Inativo,0)=0 And " + filtro;

                    cmd.Connection = con;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var prospectList = new Prospects();

                            prospectList.codProspect = Convert.ToInt32(dr["CodProspect"]);
                            prospectList.nome = dr["Nome"].ToString();
                            prospectList.endereco = dr["Endereço"].ToString();
                            prospectList.numeroEndereco = dr["NumCasa"].ToString();
                            prospectList.bairro = dr["Bairro"].ToString();
                            prospectList.cidade = dr["Cidade"].ToString();
                            prospectList.estado = dr["Estado"].ToString();
                            prospectList.emailUrl = dr["Email"].ToString();

                            prospectList.cep = dr["CEP"].ToString();
                            // Undoes the CEP formatting done when saving: "12345-678" becomes
                            // "12345678".
                            prospectList.cep = prospectList.cep.Replace("-","");

                            prospectList.geoLatitude = Convert.ToDecimal(Funcoes.DbNull(dr, "Latitude"));
                            prospectList.geoLongitude = Convert.ToDecimal(Funcoes.DbNull(dr, "Longitude"));
                            prospectList.fone = dr["Fone1"].ToString();
                            // Phone and fax lose hyphens, parentheses and spaces, so "(11)
                            // 1234-5678" becomes "1112345678".
                            prospectList.fone = prospectList.fone.Replace("-","");
                            prospectList.fone = prospectList.fone.Replace("(", "");
                            prospectList.fone = prospectList.fone.Replace(")", "");
                            prospectList.fone = prospectList.fone.Replace(" ", "");

                            prospectList.fax = dr["Fax"].ToString();
                            prospectList.fax = prospectList.fax.Replace("-", "");
                            prospectList.fax = prospectList.fax.Replace("(", "");
                            prospectList.fax = prospectList.fax.Replace(")", "");
                            prospectList.fax = prospectList.fax.Replace(" ", "");

                            prospectList.ativo = true;
                            prospectList.codDEInteresse = Convert.ToInt32(dr["Interesse"]);
                            // Interest, activity and origin codes are resolved to their
                            // DadosEntidades descriptions by CodInterno and upper-cased; the
                            // seller name comes from Clientes by CodCliente.
                            prospectList.descreveInteresse = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + prospectList.codDEInteresse));
                            prospectList.descreveInteresse = prospectList.descreveInteresse.ToUpper();
                            prospectList.codDEAtividade = Convert.ToInt32(dr["Atividade"]);
                            prospectList.descreveAtividade = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + prospectList.codDEAtividade));
                            prospectList.descreveAtividade = prospectList.descreveAtividade.ToUpper();
                            prospectList.codVendedor = Convert.ToInt32(dr["Vendedor"]);
                            prospectList.nomeVendedor = Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + prospectList.codVendedor));
                            prospectList.nomeVendedor = prospectList.nomeVendedor.ToUpper();
                            prospectList.codDEOrigem = Convert.ToInt32(dr["Origem"]);
                            prospectList.descreveOrigem = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + prospectList.codDEOrigem));
                            prospectList.descreveOrigem = prospectList.descreveOrigem.ToUpper();
                            prospectList.dataCadastro = Convert.ToDateTime(dr["DataCadastro"]);
                            prospectList.status = dr["Status"].ToString();
                            // Funcoes.DbNull is used on the columns that may be null before they
                            // are converted.
                            prospectList.codClienteGerado = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));
                            prospectList.repassado = Convert.ToBoolean(Funcoes.DbNull(dr, "Repassado"));
                            prospectList.fichaCadastral = dr["Ficha"].ToString();
                            prospectList.codUnidade = Convert.ToInt32(dr["Unidade"]);

                            // The newest action is the one with the highest CodAção, and
                            // Convert.ToInt32 rounds its probability to a whole number before it
                            // is stored in the decimal field.
                            prospectList.probabilidade = Convert.ToInt32(Funcoes.Pesquisa("Top 1 Probabilidade", "ProspectsAçãoVendas", "CodProspect=" + prospectList.codProspect + " Order By CodAção Desc"));

                            // Quotes are counted both by the client the prospect turned into and
                            // by the prospect itself, so 2 under the client and 3 under the
                            // prospect give totalOrcamentos 5.
                            Int32 totalClientes = Convert.ToInt32(Funcoes.DCount("Cliente", "Orçamentos", "Cliente=" + prospectList.codClienteGerado));
                            Int32 totalProspects = Convert.ToInt32(Funcoes.DCount("Prospect", "Orçamentos", "Prospect=" + prospectList.codProspect));
                            Int32 total = totalClientes + totalProspects;

                            prospectList.totalOrcamentos = total;
                            // Counts every sales action recorded for this prospect.
                            prospectList.totalAcaoVendas = Convert.ToInt32(Funcoes.DCount("CodAção", "ProspectsAçãoVendas", "CodProspect=" + prospectList.codProspect));

                            prospects.Add(prospectList);
                        }
                    }
                }
            }

            return prospects;
        } catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    /// <summary>
    /// Rewrites only the Ficha column; it returns true once the statement runs, whether or not a
    /// row had that CodProspect.
    /// </summary>
    [Obsolete]
    public bool alterarFichaTecnica(int codProspect, string fichaCadastral)
    {
        try {
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
             {
                 con.Open();

                 using (SqlCommand cmd = new SqlCommand())
                 {
                     cmd.CommandText = "UPDATE Prospects SET Ficha=@FichaCadastral WHERE CodProspect=@CodProspect";

                     cmd.Connection = con;

                     cmd.Parameters.AddWithValue("@CodProspect", codProspect);
                     cmd.Parameters.AddWithValue("@FichaCadastral", fichaCadastral);

                     cmd.ExecuteNonQuery();
                 }
             }

             return true;
         } catch (Exception ex)

         {
             throw new Exception(ex.Message + " - " + ex.Source);
         }
     }

    /// <summary>
    /// Lists .jpg, .png and .jpeg files directly inside Arquivos whose names start with the
    /// prospect code followed by a hyphen.
    /// </summary>
    [Obsolete]
     public List<Arquivos> listaArquivos(string codProspect)
     {
         try
         {
             DirectoryInfo diretorio = new DirectoryInfo(HttpContext.Current.Server.MapPath("~") + "\\Arquivos");
             var allFiles = diretorio.GetFiles("*.jpg", SearchOption.TopDirectoryOnly).Union(diretorio.GetFiles("*.png")).Union(diretorio.GetFiles("*.jpeg"));
             List<FileInfo> files = new List<FileInfo>(allFiles);

             var retorno = new List<Arquivos>();

             for (var y = 0; y < files.Count; y++)
             {
                 // IndexOf equal to 0 means a prefix match, and the hyphen keeps code "15" from
                 // matching "150-foto.jpg". Thumbnails start with "Tumb", so they are never
                 // listed.
                 if (files[y].Name.IndexOf(codProspect + "-") == 0)
                 {
                     Arquivos aq;
                     aq.url = files[y].Name;
                     retorno.Add(aq);
                 }
             }

             return retorno;
         }
         catch (Exception ex)
         {
             throw new Exception(ex.Message + " - " + ex.Source);
         }
     }

    /// <summary>
    /// Like the single-argument overload but only for .jpg and .jpeg, and it also accepts files
    /// whose names start with codSupervisor.
    /// </summary>
    [Obsolete]
    public List<Arquivos> listaArquivos(string codProspect, string codSupervisor)
    {
        try
        {
            DirectoryInfo diretorio = new DirectoryInfo(HttpContext.Current.Server.MapPath("~") + "\\Arquivos");
            var files = diretorio.GetFiles("*.jpg", SearchOption.TopDirectoryOnly).Union(diretorio.GetFiles("*.jpeg")).ToArray();

            var retorno = new List<Arquivos>();

            for (var y = 0; y < files.Length; y++)
            {
                // The supervisor test needs no hyphen, so codSupervisor "7" matches both "7-a.jpg"
                // and "70-a.jpg".
                if (files[y].Name.IndexOf(codProspect + "-") == 0 || files[y].Name.IndexOf(codSupervisor) == 0)
                {
                    Arquivos aq;

                    aq.url = files[y].Name;

                    retorno.Add(aq);
                }
            }

            return retorno;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    [Obsolete]
     public bool excluiArquivo(string arquivo)
     {
         try
         {
             // Path.GetFileName keeps only the last path segment, so the delete always targets a
             // name directly inside Arquivos.
             arquivo = Path.GetFileName(arquivo);
             var path = HttpContext.Current.Server.MapPath("~") + "\\Arquivos\\";

             if (File.Exists(path + arquivo))
                 File.Delete(path + arquivo);

             // The thumbnail written by moverUpLoad is removed along with the image; a missing
             // file of either kind is skipped and the call still returns true.
             if (File.Exists(path + "Tumb" + arquivo))
                 File.Delete(path + "Tumb" + arquivo);

             return true;
         } catch (Exception ex)
         {
             throw new Exception(ex.Message + " - " + ex.Source);
         }
     }

    /// <summary>
    /// Expects the upload to be in Arquivos under its plain name already. The steps run in order:
    /// copy to "code-name", copy that to the unit's folder, delete the plain file, write the
    /// thumbnail, then list the prospect's files.
    /// </summary>
    [Obsolete]
     public List<Arquivos> moverUpLoad(string arquivo, string codProspect)
     {
         try {
             arquivo = Path.GetFileName(arquivo);
             codProspect = Path.GetFileName(codProspect);
             // Both inputs are reduced to bare names so the built paths stay inside this folder.
             var path = Path.Combine(HttpContext.Current.Server.MapPath("~"), "Arquivos") + Path.DirectorySeparatorChar;

             //verifica se existe uma pasta, se não cria.
             if (!Directory.Exists(path))
             {
                 Directory.CreateDirectory(path);
             }

             // The unit is looked up before any file is touched, so a failed lookup leaves the
             // upload where it was.
             var unidade = Unidade.BuscarUnidadeProspectOS(codProspect);

             // Copies with overwrite, so re-sending the same name for the same prospect replaces
             // the earlier image.
             File.Copy(path + arquivo, path + codProspect + "-" + arquivo, true);
             File.SetAttributes(path + codProspect + "-" + arquivo, FileAttributes.Normal);

             // RetornaPastaArquivos is joined to the file name by plain concatenation, so the
             // folder it returns must end with a separator.
             File.Copy(path + codProspect + "-" + arquivo, Funcoes.RetornaPastaArquivos(unidade.CodUnidade) + codProspect + "-" + arquivo, true);
             File.SetAttributes(Funcoes.RetornaPastaArquivos(unidade.CodUnidade) + codProspect + "-" + arquivo, FileAttributes.Normal);

             File.Delete(path + arquivo);

             // GetThumbnailImage requires this abort delegate; ThumbnailCallback returns false so
             // generation is never cut short.
             Image.GetThumbnailImageAbort myCallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);

             Bitmap imagemOriginal = new Bitmap(path + codProspect + "-" + arquivo);
             // The thumbnail is stretched to exactly 155 by 155 pixels whatever the original
             // proportions.
             Image imagemThumb = imagemOriginal.GetThumbnailImage(155, 155, myCallback, new IntPtr());

             // Saved as "Tumb" plus the prefixed name, which is the name excluiArquivo deletes
             // with the image.
             imagemThumb.Save(path + "Tumb" + codProspect + "-" + arquivo);

             // A Bitmap built from a file keeps that file locked until disposed, so these calls
             // release the prefixed image for later deletion.
             imagemOriginal.Dispose();
             imagemThumb.Dispose();

             return listaArquivos(codProspect);
         }
         catch (Exception ex)
         {
             throw new Exception(ex.Message + " - " + ex.Source);
         }
     }

    /// <summary>
    /// Needed to satisfy the GetThumbnailImageAbort delegate; false means do not abort.
    /// </summary>
    public bool ThumbnailCallback() { return false; }

    /// <summary>
    /// Returns each seller's counts of new prospects, sales actions, quotes issued and quotes
    /// closed for today and for the current month, both limited to sellers of the given unit.
    /// </summary>
    public Ranking retornaRanking(int codUnidade)
    {
        DateTime now = default(DateTime);
        now = DateTime.Now;
        string dataFormatadaDiaIni = string.Format("{0:MM/dd/yyyy}", now);
        // The month range starts on day 01 of the current month, written month-first like the day
        // string.
        string dataFormatadaMesIni = string.Format("{0:MM}", now) + "/01/" + string.Format("{0:yyyy}", now);
        DateTime lastDayOfTheMonth = now;
        while (lastDayOfTheMonth.Month == now.Month) lastDayOfTheMonth = lastDayOfTheMonth.AddDays(1);
        lastDayOfTheMonth = lastDayOfTheMonth.AddDays(-1);
        string dataFormatadaMesFim = string.Format("{0:MM/dd/yyyy}", lastDayOfTheMonth);

        try
        {
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    var rankingDia = new List<ResultadoVendedor>();
                    var rankingMes = new List<ResultadoVendedor>();

                    // Dates are embedded as month-first literals spanning 00:00:00 to 23:59:59 of
                    // today, so the server must read them as MM/dd/yyyy. Closings count only
                    // quotes whose Status is not 'A' and whose Fechamento falls in the range, and
                    // Isnull turns a missing count into 0.
                    cmd.CommandText = "Select CodCliente, Nome, Isnull((Select Count(CodProspect) From Prospects Where Vendedor=Clientes.CodCliente And DataCadastro BetWeen '" + dataFormatadaDiaIni + " 00:00:00' And '" + dataFormatadaDiaIni + " 23:59:59'),0) As Prospects, Isnull((Select Count(CodAção) From ProspectsAçãoVendas Where Vendedor=Clientes.CodCliente And Data BetWeen '" + dataFormatadaDiaIni + " 00:00:00' And '" + dataFormatadaDiaIni + " 23:59:59'),0) As Ações, Isnull((Select Count(CodInterno) From Orçamentos Where Vendedor=Clientes.CodCliente And Emissão BetWeen '" + dataFormatadaDiaIni + " 00:00:00' And '" + dataFormatadaDiaIni + " 23:59:59'),0) As Propostas, Isnull((Select Count(CodInterno) From Orçamentos Where Vendedor=Clientes.CodCliente And Status<>'A' And Fechamento BetWeen '" + dataFormatadaDiaIni + " 00:00:00' And '" + dataFormatadaDiaIni + " 23:59:59'),0) As Fechamentos From Clientes Where Tipo='V' And Unidade=" + codUnidade;

                    cmd.Connection = con;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ResultadoVendedor valorRetorno;
                            valorRetorno = default(ResultadoVendedor);

                            valorRetorno.codVendedor = Convert.ToInt32(dr["CodCliente"]);
                            valorRetorno.nome = Convert.ToString(dr["Nome"]);
                            valorRetorno.acoes = Convert.ToInt32(dr["Ações"]);
                            valorRetorno.propostas = Convert.ToInt32(dr["Propostas"]);
                            valorRetorno.prospects = Convert.ToInt32(dr["Prospects"]);
                            valorRetorno.fechamentos = Convert.ToInt32(dr["Fechamentos"]);
                            rankingDia.Add(valorRetorno);
                        }
                    }

                    // Same query over the month range; it reuses the command and connection, which
                    // works because the first reader is closed by its using block before this one
                    // opens.
                    cmd.CommandText = "Select CodCliente, Nome, Isnull((Select Count(CodProspect) From Prospects Where Vendedor=Clientes.CodCliente And DataCadastro BetWeen '" + dataFormatadaMesIni + " 00:00:00' And '" + dataFormatadaMesFim + " 23:59:59'),0) As Prospects, Isnull((Select Count(CodAção) From ProspectsAçãoVendas Where Vendedor=Clientes.CodCliente And Data BetWeen '" + dataFormatadaMesIni + " 00:00:00' And '" + dataFormatadaMesFim + " 23:59:59'),0) As Ações, Isnull((Select Count(CodInterno) From Orçamentos Where Vendedor=Clientes.CodCliente And Emissão BetWeen '" + dataFormatadaMesIni + " 00:00:00' And '" + dataFormatadaMesFim + " 23:59:59'),0) As Propostas, Isnull((Select Count(CodInterno) From Orçamentos Where Vendedor=Clientes.CodCliente And Status<>'A' And Fechamento BetWeen '" + dataFormatadaMesIni + " 00:00:00' And '" + dataFormatadaMesFim + " 23:59:59'),0) As Fechamentos From Clientes Where Tipo='V' And Unidade=" + codUnidade;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ResultadoVendedor valorRetorno;
                            valorRetorno = default(ResultadoVendedor);

                            valorRetorno.codVendedor = Convert.ToInt32(dr["CodCliente"]);
                            valorRetorno.nome = Convert.ToString(dr["Nome"]);
                            valorRetorno.acoes = Convert.ToInt32(dr["Ações"]);
                            valorRetorno.propostas = Convert.ToInt32(dr["Propostas"]);
                            valorRetorno.prospects = Convert.ToInt32(dr["Prospects"]);
                            valorRetorno.fechamentos = Convert.ToInt32(dr["Fechamentos"]);
                            rankingMes.Add(valorRetorno);
                        }
                    }

                    // Both lists are returned together, built from the same open connection.
                    return new Ranking { rankingDia = rankingDia, rankingMes = rankingMes };
                }
            }
        } catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }
}
