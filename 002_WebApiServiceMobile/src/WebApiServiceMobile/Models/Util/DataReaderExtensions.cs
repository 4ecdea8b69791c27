using System.Data;

namespace WebApiServiceMobile.Models.Util
{
    public static class DataReaderExtensions
    {
        /// <summary>
        /// O valor da coluna, com DBNull como null (o mesmo que Funcoes.DbNull).
        /// </summary>
        public static object DbNull(this IDataReader reader, string column)
        {
            return Funcoes.DbNull(reader, column);
        }
    }
}
