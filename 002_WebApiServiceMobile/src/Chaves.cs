using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Models.V2;
using SigmaModels = WebApiServiceMobile.Models.V2.SigmaModels;

/// <summary>
/// Classe utilizada em todo mobile, que se repete em outros pontos. Usada para busca de dados relacionados a chaves.
/// </summary>
public class Chaves
{
    /// <summary>
    /// Código interno da chave (PK).
    /// </summary>
    public int codInterno;
    /// <summary>
    /// FK referente a tabela de Clientes (Tabela pai).
    /// </summary>
    public int codCliente;
    /// <summary>
    /// Chave relacionada ao Cliente.
    /// </summary>
    public String chave;
    /// <summary>
    /// Partição da chave atual
    /// </summary>
    public String particao;
    /// <summary>
    /// Descrição da Partição da chave atual
    /// </summary>
    public String descParticao;
    /// <summary>
    /// Armazena dados da central, quando for vindo da SigmaCloud.
    /// </summary>
    public dynamic dadosCentral;
    /// <summary>
    /// Código de associação com a conexão com Sigma.
    /// </summary>
    public int empresaSigma;
    /// <summary>
    /// Código de associação com o MonitoramentoID do Sigma.
    /// </summary>
    public int idMonitoramento;

    public Chaves() { }

    /// <summary>
    /// With primeiraChave true, only the key with the lowest CodInterno is returned. Returns an
    /// empty list when the client has no keys.
    /// </summary>
    public static List<Chaves> listarChaves(int codCliente, bool primeiraChave = false)
    {
        var listaChaves = new List<Chaves>();

        try
        {
            // Only the TOP and ORDER BY fragments are formatted into the SQL; the client code goes
            // in as a parameter.
            var sql = string.Format("SELECT {0} * FROM Chaves WHERE CodCliente = @CodCliente {1}"
                , primeiraChave ? " TOP 1 " : string.Empty, primeiraChave ? " ORDER BY CodInterno ASC " : string.Empty);
            using (var conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = codCliente;

                    // The unit lookup runs once per call, before reading, and not once per key
                    // row.
                    var usaSigmaCloud = Funcoes.usaSigmacloud(Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Clientes", string.Format("CodCliente={0}", codCliente), false)));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var chav = new Chaves();
                            chav.codInterno = Convert.ToInt32(Funcoes.DbNull(reader, "CodInterno"));
                            chav.codCliente = Convert.ToInt32(Funcoes.DbNull(reader, "CodCliente"));
                            chav.idMonitoramento = Convert.ToInt32(Funcoes.DbNull(reader, "IDMonitoramento"));
                            chav.empresaSigma = Convert.ToInt32(Funcoes.DbNull(reader, "EmpresaSigma"));
                            chav.chave = Funcoes.DbNull(reader, "Chave").ToString();
                            chav.particao = Funcoes.DbNull(reader, "Partição").ToString();
                            if (usaSigmaCloud)
                            {
                                chav.obtemDescricaoParticao();
                            }
                            listaChaves.Add(chav);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception(e.Message + " - " + e.Source);
        }

        return listaChaves;
    }

    /// <summary>
    /// Cloud lookups are best effort: any failure leaves descParticao empty so that listing keys
    /// does not fail. dadosCentral keeps its prior value when nothing is returned.
    /// </summary>
    private void obtemDescricaoParticao()
    {
        try
        {
            this.descParticao = new SigmaCloud().RetornaObsParticao(this.empresaSigma, this.chave, this.particao, this.idMonitoramento) ?? string.Empty;
            var dados = SigmaModels.CentralSigma.RetornaDadosCentralCloud(this.empresaSigma, this.chave, this.particao);
            if (dados != null)
            {
                this.dadosCentral = dados;
            }
        }
        catch
        {
            this.descParticao = string.Empty;
        }
    }

    public static Chaves buscarPrimeiraChave(int codCliente)
    {
        Chaves chave;

        try
        {
            // An empty list makes [0] throw ArgumentOutOfRangeException, which becomes the "no
            // active keys" message. Any other failure gets the generic message.
            chave = Chaves.listarChaves(codCliente, true)[0];
        }
        catch (ArgumentOutOfRangeException)
        {
            throw new Exception("Você não possui chaves ativas de monitoramento.");
        }
        catch
        {
            throw new Exception("Não foi possível encontrar chaves cadastradas, por favor, entre em contato com a empresa.");
        }

        return chave;
    }
}
