/*
 * Defines deadline-status codes with fixed numeric values, and a record naming a service-order
 * modality by code, type and description.
 */
namespace WebApiServiceMobile.Models.V2.HorusModels
{
    /// <summary>
    /// The values are explicit and not sequential. Zero is the default but matches no member, and
    /// casting an int does not check it.
    /// </summary>
    public enum StatusPrazo
    {
        NoPrazo = 80,
        ForaDoPrazo = 70,
        DorbevioFinalizouOS = 88,
        DorbevioEmDeslocamento = 68,
        DorbevioChegouNoLocal = 78,
        DorbevioNaoConfirmado = 67
    }
    
    public struct ModalidadeOs
    {
        public int codigo;
        public string tipo;
        public string descricao;
    }
}
