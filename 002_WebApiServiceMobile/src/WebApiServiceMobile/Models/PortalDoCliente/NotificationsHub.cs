using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;

namespace WebApiServiceMobile.Models.PortalDoCliente
{
    /// <summary>
    /// Real-time channel of the customer portal: a new notification is pushed to every connected
    /// portal, which shows it when it is meant for its logged-in client.
    /// </summary>
    public class NotificationsHub : Hub
    {
        public static async Task SendMessageForAll(object notification)
        {
            await GlobalHost.ConnectionManager.GetHubContext<NotificationsHub>().Clients.All.receiveMessage(notification);
        }
    }
}
