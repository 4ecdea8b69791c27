/*
 * Public-field data class marked for FluorineFx remoting, with a parameterless constructor for
 * creation.
 */
using FluorineFx;

[RemotingService()]
public class Fornecedores
{
    public int cliCodigo;
    public string cliNome;
    public decimal qtdCompras;
    public decimal media;
    public decimal valor;

    public int ordem;

    public Fornecedores()
    {
    }
}
