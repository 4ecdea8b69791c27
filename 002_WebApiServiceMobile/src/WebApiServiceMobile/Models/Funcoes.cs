namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Name under which Models code calls the global Funcoes (Models.Funcoes.DbNull, ...): every
    /// static member is Funcoes' own, reached through this subclass.
    /// </summary>
    public class Funcoes : global::Funcoes
    {
    }
}
