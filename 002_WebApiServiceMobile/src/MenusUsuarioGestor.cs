/*
 * Reads and replaces the menu entries released to a gestor user, stored as one MenusUsuarioGestor
 * row per user and menu. The class serves both as the row type and as a FluorineFx remoting
 * service. listarMenusUsuario returns one instance per stored row. gravarMenusUsuario takes such a
 * list and, inside one transaction, deletes all of the user's rows and inserts the list. Each
 * method opens its own connection from Funcoes.ConnString(false).
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

/// <summary>
/// Summary description for MenusUsuarioGestor
/// </summary>
[RemotingService]
public class MenusUsuarioGestor
{
    public string usuUsuario { get; set; }
    public string menuLiberado { get; set; }

    public MenusUsuarioGestor()
    {
    }

    /// <summary>
    /// Builds one object per row, copying usuUsuario from the argument rather than from the column.
    /// A null user is queried as an empty string. Any failure is rethrown as a plain Exception
    /// whose message names the method, so callers lose the original exception type.
    /// </summary>
    public List<MenusUsuarioGestor> listarMenusUsuario(string usuario)
    {
        try
        {
            List<MenusUsuarioGestor> arrMenus = new List<MenusUsuarioGestor>();
            string strSql = "SELECT * FROM MenusUsuarioGestor WHERE Usu_Usuario = @Usu_Usuario";


            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand(strSql, con))
                {
                    cmd.Parameters.Add("@Usu_Usuario", SqlDbType.NVarChar).Value = usuario ?? string.Empty;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                        while (dr.Read())
                        {
                            MenusUsuarioGestor menusUsuario = new MenusUsuarioGestor();
                            menusUsuario.usuUsuario = usuario;
                            menusUsuario.menuLiberado = dr["MenuLiberado"].ToString();

                            arrMenus.Add(menusUsuario);
                        }
                }
            }
            return arrMenus;
        }
        catch (Exception err)
        {
            throw new Exception("Método:listarMenusUsuario()\n" + "ERRO:" + err.Message);
        }
    }

    /// <summary>
    /// Replaces the whole menu set: the delete and every insert share one transaction, so either
    /// all of them apply or none do. An empty list clears the user's menus and still returns true.
    /// Errors after the transaction starts, including a null list, roll back and return false. Only
    /// earlier failures, such as opening the connection, surface as an exception.
    /// </summary>
    public Boolean gravarMenusUsuario(List<MenusUsuarioGestor> arrMenus, string usuario)
    {
        try
        {
            string sql = "DELETE FROM MenusUsuarioGestor WHERE Usu_Usuario = @Usu_Usuario";

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                SqlTransaction trans = con.BeginTransaction(IsolationLevel.ReadUncommitted);
                try
                {
                    using (SqlCommand cmd = new SqlCommand(sql, con, trans))
                    {
                        cmd.Parameters.Add("@Usu_Usuario", SqlDbType.NVarChar).Value = usuario ?? string.Empty;
                        cmd.ExecuteNonQuery();
                        foreach (MenusUsuarioGestor menu in arrMenus)
                        {
                            cmd.CommandText = "INSERT INTO MenusUsuarioGestor (Usu_Usuario,MenuLiberado) VALUES (@Usu_Usuario,@MenuLiberado)";
                            // The same command object is reused for the delete and each insert, so
                            // its parameters are cleared before this row's values are added.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add("@Usu_Usuario", SqlDbType.NVarChar).Value = usuario ?? string.Empty;
                            cmd.Parameters.Add("@MenuLiberado", SqlDbType.NVarChar).Value = menu.menuLiberado;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    return false;
                }
            }
            return true;
        }
        catch (Exception err)
        {
            throw new Exception("Método:gravarMenusUsuario()\n" + "ERRO:" + err.Message);
        }
    }
}
