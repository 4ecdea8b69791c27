/*
 * Handles a technician's service order requisitions in OSRequisições: finding the open one,
 * reporting its outcome, and setting its Visto, Cancelado or Aceito flag. The lookups go through
 * Funcoes.Pesquisa and the updates run as direct SQL statements. Every method catches any
 * exception and throws a new plain Exception whose message is the original message, a dash and the
 * source, so the original exception type is not passed on.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using FluorineFx;

[RemotingService]
public class OSRequisicoes
{	//=========================================== Construtor
	public OSRequisicoes(){}
	
	#region Métodos
	
	//+++++++++++++++++++++++++++++++++++++++++++++++++++++++++ verificaRequisicao
	public int verificaRequisicao(int codTecnico)
	{
		try
		{
			// Returns the CodInterno of a requisition for this technician that is not cancelled.
			return Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "OSRequisições", "Cancelado=0 And Técnico=" + codTecnico));
		}
		catch (Exception x)
		{
			throw new Exception(x.Message + "-" + x.Source);
		}
	}
	
	//+++++++++++++++++++++++++++++++++++++++++++++++++++++++++ verificaStatusRequisicao
	public int verificaStatusRequisicao(int codRequisicao)
	{
		// The return codes are: the order sheet number when the requisition is confirmed and
		// linked to a startup record, -1 when it is cancelled, and 0 when it is still pending or
		// confirmed without a startup.
		int codOs = 0;
		try
		{
			// OSConfirmada is checked before Cancelado, so a requisition with both flags set
			// reports as confirmed.
			if (Convert.ToBoolean(Funcoes.Pesquisa("OSConfirmada", "OSRequisições", "CodInterno="+ codRequisicao)))
			{
				int codStart = Convert.ToInt32(Funcoes.Pesquisa("CodStartup", "OSRequisições", "CodInterno="+ codRequisicao));
				if (codStart != 0)
				{
					codOs = Convert.ToInt32(Funcoes.Pesquisa("PlanílhaOS", "VigzulStartup", "CodInterno="+ codStart));
				}
			}
            else if(Convert.ToBoolean(Funcoes.Pesquisa("Cancelado", "OSRequisições", "CodInterno=" + codRequisicao)))
			{
                codOs = -1;
			}
			return codOs;
		}
		catch (Exception x)
		{
			throw new Exception(x.Message + "-" + x.Source);
		}
	}
	
	//+++++++++++++++++++++++++++++++++++++++++++++++++++++++++ marcarVisto
	public bool marcarVisto(int codRequisicao)
	{
		try
		{
			using(SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();
				using (SqlCommand cmd = new SqlCommand())
				{
					cmd.CommandText = "Update OSRequisições Set Visto=1 Where CodInterno=" + codRequisicao;
					cmd.Connection = conn;

					cmd.ExecuteNonQuery();
					// Returns true once the update has run, whether or not a row matched the code.
					return true;
				}
			}
		}
		catch(Exception x)
		{
			throw new Exception(x.Message + "-" + x.Source);
		}
	}

    //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++ rejeitar
    public bool rejeitar(int codRequisicao)
    {
        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = "Update OSRequisições Set Cancelado=1 Where CodInterno=" + codRequisicao;
                    cmd.Connection = conn;

                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
        }
        catch(Exception x)
        {
            throw new Exception(x.Message + "-" + x.Source);
        }
    }

    //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++ aceitar
    public bool aceitar(int codRequisicao)
    {
        try
        {
            // Acceptance is refused for a cancelled requisition. Its "expired" message reaches the
            // caller with the dash and source suffix added by the catch below.
            if (!Convert.ToBoolean(Funcoes.Pesquisa("Cancelado", "OSRequisições", "CodInterno=" + codRequisicao)))
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = "Update OSRequisições Set Aceito=1 Where CodInterno=" + codRequisicao;
                        cmd.Connection = conn;

                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
            }
            else
            {
                throw new Exception("A requisição já expirou!");
            }
        }
        catch(Exception x)
        {
            throw new Exception(x.Message + "-" + x.Source);
        }
    }
	
	#endregion
}
