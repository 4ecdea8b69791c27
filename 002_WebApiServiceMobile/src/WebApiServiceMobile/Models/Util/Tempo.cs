using System;

namespace WebApiServiceMobile.Models.Util
{
    /// <summary>
    /// Campo de duração das classes gravadas por DataBase: vai ao banco como um valor de tempo.
    /// </summary>
    public class Tempo
    {
        public TimeSpan valor;

        public TimeSpan convertTempo()
        {
            return valor;
        }
    }
}
