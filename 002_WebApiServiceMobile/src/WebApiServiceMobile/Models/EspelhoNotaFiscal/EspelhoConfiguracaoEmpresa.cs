namespace WebApiServiceMobile.Models.EspelhoNotaFiscal
{
    /// <summary>
    /// Configuração de NFS-e da empresa usada no espelho: o item da lista de serviços padrão, para
    /// a nota gravada sem item.
    /// </summary>
    public class EspelhoConfiguracaoEmpresa
    {
        public string ItemListaServico { get; set; }
    }
}
