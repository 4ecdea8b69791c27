using System.Runtime.InteropServices;

namespace Inside.Integradocs
{
    /// <summary>
    /// Interface Guid is the COM contract; changing it, or the order of members, breaks callers
    /// compiled against it.
    /// </summary>
    [ComVisible(true), Guid("f1acc10b-7a49-455d-9cb3-2021a83cb2fd")]
    public interface IIntegraDocs
    {
        /// <summary>
        /// Método para geração do link para o IntegraDocs.
        /// </summary>
        /// <param name="serial">A constante serial se refere a primeira parte do hash e serão 3 campos que são 3 letras que representam o tipo do código utilizado.</param>
        /// <param name="identificador">A variável identificador é unica para cada rotina do sistema compliance e tem referência com o registro de seu próprio banco de dados.</param>
        /// <param name="urlIntegraService">Essa variável se refere ao seu complemento pois a rotina irá trazer a base dela porém o complemento será informado.</param>
        string GerarLink(string serial, string identificador, string urlIntegraService);
        /// <summary>
        /// Unit is a string so callers can pass it as text; it must still parse to a positive
        /// integer.
        /// </summary>
        string CotacaoDigital(int codCotacao, int codFornecedor, string codUnidade);
        /// <summary>
        /// Shortens the given link as is, with no encryption or directory lookup.
        /// </summary>
        string GerarLinkAceiteDigital(string linkOriginal);
    }
}
