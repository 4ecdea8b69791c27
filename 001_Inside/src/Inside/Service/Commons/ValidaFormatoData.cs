using System;
using System.Globalization;

namespace Inside.Service.Commons
{
    public static class ValidaFormatoData
    {
        private static readonly string[] FORMATOS = { "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss" };

        /// <summary>
        /// Aceita só datas no formato brasileiro dd/MM/yyyy, com ou sem a hora.
        /// </summary>
        public static bool IsValidDateFormat(string data)
        {
            return DateTime.TryParseExact(data, FORMATOS, new CultureInfo("pt-BR"), DateTimeStyles.None, out _);
        }
    }
}
