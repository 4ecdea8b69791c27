/*
 * Holds service-line data as public fields only, plus an embedded insurer plan, with no behaviour;
 * the attribute marks the class for FluorineFx remoting.
 */
using System.Web;
using FluorineFx;

[RemotingService]
public class ServicosAdicionais
{
    #region VARIÁVEIS PUBLICAS
    public string descreve = "";
    public string observacao = "";        
    public int codServico;
    public bool manutencao;
    public decimal valor;
    public decimal quantidade;
    public decimal descontoTotal;
    public decimal valorMinimo;

    /// <summary>
    /// SeguradoraPlano is a struct, so this field is copied on assignment and starts with zero or
    /// null members rather than being null.
    /// </summary>
    public SeguradoraPlano seguradoraPlano;
    public struct SeguradoraPlano
    {
        // Dados dos campos
        public int codInterno;
        public string descricao;
        public decimal valor;
        public int codSeguradora;
        public string produtoSeguradora;
        public string planoProduto;
        public bool ativo;
        public int unidade;
        public int seguroLimiteIdade;
        public int seguroLimiteAnoVeiculo;
    }
    #endregion
}
