/*
 * Maps mobile app package identifiers to display names and terms-of-use descriptions. Each nested
 * struct groups the constants for one app. The static helpers compare an incoming package string
 * against these constants using exact, case-sensitive equality. ServiceOsSupervisor has a single
 * package id, so only that one value matches it. An unknown package gives an empty string, not
 * null.
 */
using System;
using System.Web;

namespace WebApiServiceMobile.Constants
{
    public static class Aplicacoes
    {
        public struct ServiceProspectMobile
        {
            public const string ID_PACOTE = "air.com.inside.mobvendas";
            public const string ID_PACOTE_IOS = "com.inside.mobvendas";
            public const string APP_ID = "YOUR_APP_ID";
            public const string API_KEY = "YOUR_API_KEY";
            public const string VERSION_TEXT = "Service Prospect Mobile";
            public const string DESC_APP_TERMOS = "prospect-mobile";
        }

        public struct ServiceOsSupervisor
        {
            public const string ID_PACOTE = "air.com.inside.mobossuper";
            public const string APP_ID = "YOUR_APP_ID";
            public const string API_KEY = "YOUR_API_KEY";
            public const string VERSION_TEXT = "Service OS Supervisor";
            public const string DESC_APP_TERMOS = "os-supervisor";
        }

        public struct ServiceOSMobile
        {
            public const string ID_PACOTE = "air.com.inside.mobos";
            public const string VERSION_TEXT = "Service OS Mobile";
            public const string ID_PACOTE_IOS = "br.com.inside.mobos";
            public const string DESC_APP_TERMOS = "os-mobile";
        }

        /// <summary>
        /// These integer codes are not sequential in declaration order, so compare against the
        /// named constants rather than relying on position.
        /// </summary>
        public struct TipoMonitoramento
        {
            public const Int32 SIGMA = 0;
            public const Int32 SIGMA_CLOUD = 2;
            public const Int32 MONI = 1;
            public const Int32 REMOTY = 3;
            public const Int32 SENTINELA = 890;
        }

        /// <summary>
        /// True only when pacote exactly equals one of the two ServiceOSMobile ids; a null pacote
        /// gives false.
        /// </summary>
        public static bool isOsMobile(string pacote)
        {
            return string.Equals(pacote, Aplicacoes.ServiceOSMobile.ID_PACOTE) || string.Equals(pacote, Aplicacoes.ServiceOSMobile.ID_PACOTE_IOS);
        }

        public static bool isProspectMobile(string pacote)
        {
            return string.Equals(pacote, Aplicacoes.ServiceProspectMobile.ID_PACOTE) || string.Equals(pacote, Aplicacoes.ServiceProspectMobile.ID_PACOTE_IOS);
        }

        /// <summary>
        /// Returns the VERSION_TEXT of the app that owns the package, e.g. "com.inside.mobvendas"
        /// gives "Service Prospect Mobile"; a null or unknown value falls to the default case.
        /// </summary>
        public static string retornaPacoteMobile(string pacote)
        {
            switch (pacote)
            {
                case Aplicacoes.ServiceProspectMobile.ID_PACOTE:
                case Aplicacoes.ServiceProspectMobile.ID_PACOTE_IOS:
                    return Aplicacoes.ServiceProspectMobile.VERSION_TEXT;
                case Aplicacoes.ServiceOsSupervisor.ID_PACOTE:
                    return Aplicacoes.ServiceOsSupervisor.VERSION_TEXT;
                case Aplicacoes.ServiceOSMobile.ID_PACOTE:
                case Aplicacoes.ServiceOSMobile.ID_PACOTE_IOS:
                    return Aplicacoes.ServiceOSMobile.VERSION_TEXT;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Uses the same matching as retornaPacoteMobile but returns DESC_APP_TERMOS, e.g.
        /// "air.com.inside.mobossuper" gives "os-supervisor".
        /// </summary>
        public static string retornaDescricaoMobileTermos(string pacote)
        {
            switch (pacote)
            {
                case Aplicacoes.ServiceProspectMobile.ID_PACOTE:
                case Aplicacoes.ServiceProspectMobile.ID_PACOTE_IOS:
                    return Aplicacoes.ServiceProspectMobile.DESC_APP_TERMOS;
                case Aplicacoes.ServiceOsSupervisor.ID_PACOTE:
                    return Aplicacoes.ServiceOsSupervisor.DESC_APP_TERMOS;
                case Aplicacoes.ServiceOSMobile.ID_PACOTE:
                case Aplicacoes.ServiceOSMobile.ID_PACOTE_IOS:
                    return Aplicacoes.ServiceOSMobile.DESC_APP_TERMOS;
                default:
                    return "";
            }
        }
    }
}
