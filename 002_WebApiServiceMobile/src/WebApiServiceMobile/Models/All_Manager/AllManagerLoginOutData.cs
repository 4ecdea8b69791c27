/*
 * Carries the user, action, version and platform of an All Manager login or logout; the
 * constructor fixes the platform label, and the version setter turns an empty string into "0.0.0".
 */
namespace WebApiServiceMobile.Models.All_Manager
{
    public class AllManagerLoginOutData
    {
        public string Usuario { get; set; }
        public string Acao { get; set; }
        string versao;
        public string Versao { get => versao;
            set
            {
                if (value == string.Empty)
                {
                    versao = "0.0.0";
                    return;
                }
                versao = value;
            }
        }
        public string Plataforma { get; set; }

        public AllManagerLoginOutData()
        {
            Plataforma = "All Manager";
        }
    }
}
