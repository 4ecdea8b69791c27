/*
 * Holds the phone number and message text for one SMS send.
 */
namespace WebApiServiceMobile.Controllers.Sms.Commands
{
    public class EnviarSmsCommand
    {
        public string Telefone { get; set; }
        public string Mensagem { get; set; }
    }
}
