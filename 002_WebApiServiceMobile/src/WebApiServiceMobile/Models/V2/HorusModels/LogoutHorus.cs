/*
 * Records a Horus logout by passing the upper-cased user, the app version and the unit to
 * Login.GravarLog under the action "Logout".
 */
using System;
namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public class LogoutHorus
    {
        public string Usuario { get; set; }
        public string VersaoApp { get; set; }
        public int Unidade { get; set; }
        public static void GravaRegistroLogoutHorus(LogoutHorus logoutHorus)
        {
            Login.GravarLog(logoutHorus.Usuario.ToUpper(), "Logout", logoutHorus.VersaoApp, "Horus", logoutHorus.Unidade);
        }

    }
}
