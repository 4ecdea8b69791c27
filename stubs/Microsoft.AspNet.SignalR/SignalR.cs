// Stand-in for Microsoft.AspNet.SignalR (not served): the plain base a hub derives from and the hub
// context a server-side caller reaches its clients through. No transport is hosted here, so no client
// is ever connected: a call on Clients.All reaches nobody and completes at once.
using System;
using System.Dynamic;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new GerenciadorConexoes();

        private class GerenciadorConexoes : IConnectionManager, IHubContext, IHubConnectionContext<object>
        {
            public IHubContext GetHubContext<T>() where T : Hub
            {
                return this;
            }

            public IHubConnectionContext<dynamic> Clients
            {
                get { return this; }
            }

            public object All { get; } = new ClientesConectados();
        }

        /// <summary>Every client method called on it is sent to the connected clients: none here.</summary>
        private class ClientesConectados : DynamicObject
        {
            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                result = Task.CompletedTask;
                return true;
            }
        }
    }
}
