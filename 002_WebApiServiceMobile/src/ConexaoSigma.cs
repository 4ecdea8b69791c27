/*
 * Loads the ConexãoSigma rows of one Unidade into ConexaoSigma objects. Two overloads of
 * listaConexaoSigma build the query: one filters on the ConexãoPadrão bit and the other appends a
 * condition supplied by the caller. Both open their own connection, read every row and pass it to
 * PreencheObjectoConexaoSigma, which copies the columns into a fresh instance. An empty result
 * gives an empty list, and any failure is rethrown as a plain Exception holding only the original
 * message and source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

public class ConexaoSigma
{
    #region VariaveisPublicas
    /// <summary>
    /// Each public field holds one column of a row and is filled by PreencheObjectoConexaoSigma.
    /// Some column names carry accents the field names lack, such as TipoConexão, Usuário and
    /// VersãoNova.
    /// </summary>
    public int CodInterno;
    public int Unidade;
    public int IDSigma;
    public int IDGrupoSigma;
    public int QtDigitosSigma;
    public int TipoConexao;
    public String Servidor;
    public String Banco;
    public String Usuario;
    public String Senha;
    public String ServidorIris;
    public String BancoIris;
    public String UsuarioIris;
    public String SenhaIris;
    public String BancoMDBIris;
    public String ChaveInicial;
    public String SenhaIrisMDB;
    public String IdentificacaoServidor;
    public String EventosIgnorar;
    public String ParceiraIris;
    public String TokenSigmaCloud;
    public Boolean VersaoNova;
    public Boolean PesquisaChaveGeral;
    public Boolean ConexaoPadrao;
    public Boolean NovaVersaoIris;
    #endregion
    
    /// <summary>
    /// Leaves every field at its default value. The list methods use it to create one instance per
    /// row before filling that instance.
    /// </summary>
    public ConexaoSigma()
	{        
	}

    /// <summary>
    /// Retorna a lista de conexões para o sigma.
    /// </summary>
    /// <param name="unidade">Unidade.</param>
    /// <returns>Lista preenchida.</returns>
    public List<ConexaoSigma> listaConexaoSigma(int unidade, bool conexaoPadrao)
    {
        var retorno = new List<ConexaoSigma>();
        try
        {
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            using (SqlCommand cmd = new SqlCommand())
            {
                con.Open();
                cmd.Connection = con;
                // Both conditions are bound parameters, so the list holds only this unit's
                // connections whose ConexãoPadrão equals the given flag.
                cmd.CommandText = "SELECT * FROM ConexãoSigma WHERE Unidade = @Unidade AND ConexãoPadrão = @ConexaoPadrao";
                cmd.Parameters.Add("@Unidade", SqlDbType.Int).Value = unidade;
                cmd.Parameters.Add("@ConexaoPadrao", SqlDbType.Bit).Value = conexaoPadrao;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var newItem = new ConexaoSigma();
                        newItem.PreencheObjectoConexaoSigma(reader);
                        retorno.Add(newItem);
                    }
                }
            }
            return retorno;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message + " - " + e.Source);
        }
    }
    /// <summary>
    /// Retorna a lista de conexões para o sigma.
    /// </summary>
    /// <param name="unidade">Unidade.</param>
    /// <param name="andWhere">Ex: ConexaoPadrao = True</param>
    /// <returns></returns>
    public List<ConexaoSigma> listaConexaoSigma(int unidade, string andWhere = "")
    {
        // A call with only the unit picks this overload, because the string defaults to empty; the
        // query then returns every connection of the unit. Passing a bool as the second argument
        // picks the overload above instead.
        var retorno = new List<ConexaoSigma>();
        string sqlQuery = "SELECT * FROM ConexãoSigma WHERE Unidade = @Unidade";
        try
        {
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            using (SqlCommand cmd = new SqlCommand(sqlQuery, con))
            {
                con.Open();
                cmd.Parameters.Add("@Unidade", SqlDbType.Int).Value = unidade;
                // andWhere is appended word for word after AND, before the query runs. It must
                // therefore be a complete SQL condition that uses the table's own column names,
                // and @Unidade is the only bound parameter.
                if (!string.IsNullOrEmpty(andWhere)) {
                    cmd.CommandText += string.Format(" AND {0}", andWhere);
                }
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var newItem = new ConexaoSigma();
                        newItem.PreencheObjectoConexaoSigma(reader);
                        retorno.Add(newItem);
                    }
                }
            }
            return retorno;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message + " - " + e.Source);
        }
    }

    /// <summary>
    /// Copies the reader's current row into this instance. Call it only after Read has returned
    /// true on a result that contains all these columns, as SELECT * on ConexãoSigma does.
    /// </summary>
    private void PreencheObjectoConexaoSigma(SqlDataReader reader)
    {
        this.CodInterno = Convert.ToInt32(Funcoes.DbNull(reader, "CodInterno"));
        this.Unidade = Convert.ToInt32(Funcoes.DbNull(reader, "Unidade"));
        this.IDSigma = Convert.ToInt32(Funcoes.DbNull(reader, "IDSigma"));
        this.IDGrupoSigma = Convert.ToInt32(Funcoes.DbNull(reader, "IDGrupoSigma"));
        this.QtDigitosSigma = Convert.ToInt32(Funcoes.DbNull(reader, "QtDigitosSigma"));
        this.TipoConexao = Convert.ToInt32(Funcoes.DbNull(reader, "TipoConexão"));
        // Text columns are stripped of surrounding whitespace before they are stored, so
        // comparisons against these fields see no leading or trailing spaces.
        this.Servidor = Convert.ToString(Funcoes.DbNull(reader, "Servidor")).Trim();
        this.Banco = Convert.ToString(Funcoes.DbNull(reader, "Banco")).Trim();
        this.Usuario = Convert.ToString(Funcoes.DbNull(reader, "Usuário")).Trim();
        this.Senha = Convert.ToString(Funcoes.DbNull(reader, "Senha")).Trim();
        this.ServidorIris = Convert.ToString(Funcoes.DbNull(reader, "ServidorIris")).Trim();
        this.BancoIris = Convert.ToString(Funcoes.DbNull(reader, "BancoIris")).Trim();
        this.UsuarioIris = Convert.ToString(Funcoes.DbNull(reader, "UsuarioIris")).Trim();
        this.SenhaIris = Convert.ToString(Funcoes.DbNull(reader, "SenhaIris")).Trim();
        this.BancoMDBIris = Convert.ToString(Funcoes.DbNull(reader, "BancoMDBIris")).Trim();
        this.ChaveInicial = Convert.ToString(Funcoes.DbNull(reader, "ChaveInicial")).Trim();
        this.SenhaIrisMDB = Convert.ToString(Funcoes.DbNull(reader, "SenhaIrisMDB")).Trim();
        this.IdentificacaoServidor = Convert.ToString(Funcoes.DbNull(reader, "IdentificaçãoServidor")).Trim();
        this.EventosIgnorar = Convert.ToString(Funcoes.DbNull(reader, "EventosIgnorar")).Trim();
        this.ParceiraIris = Convert.ToString(Funcoes.DbNull(reader, "ParceiraIris")).Trim();
        this.TokenSigmaCloud = Convert.ToString(Funcoes.DbNull(reader, "TokenSigmaCloud")).Trim();
        // Flag columns go through Convert.ToBoolean, which takes the bool value read from a bit
        // column directly.
        this.VersaoNova = Convert.ToBoolean(Funcoes.DbNull(reader, "VersãoNova"));
        this.PesquisaChaveGeral = Convert.ToBoolean(Funcoes.DbNull(reader, "PesquisaChaveGeral"));
        this.ConexaoPadrao = Convert.ToBoolean(Funcoes.DbNull(reader, "ConexãoPadrão"));
        this.NovaVersaoIris = Convert.ToBoolean(Funcoes.DbNull(reader, "NovaVersãoIris"));
    }
}
