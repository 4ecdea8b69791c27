/*
 * Plain data holder: seven public string fields and one int field, with no logic.
 */
using System.Web;

namespace WebApiServiceMobile.Models
{
    public class AceiteDigitalBase
    {
        public string aceDocumentoInformado;

        public string aceNomeInformado;

        public string aceIp;

        /// <summary>
        /// Coordinates are stored as text, not as numbers.
        /// </summary>
        public string precisao_latitude;

        public string precisao_longitude;

        public string motivoRecusa;

        public int codigo;

        public string tipo;


    }
}
