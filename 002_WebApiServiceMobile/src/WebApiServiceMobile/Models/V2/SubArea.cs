/*
 * Sub-area with its code, description and the code of the area it belongs to.
 */
namespace WebApiServiceMobile.Models.V2
{
    public struct SubArea
    {
        public int codigo;

        public string descricao;

        public int codArea;
    }
}
