/*
 * Names three system folder choices with implicit values 0, 1 and 2.
 */
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.Util
{
    public enum SystemFolder
    {
        Sys,
        Sys32,
        SysWOW
    }
}
