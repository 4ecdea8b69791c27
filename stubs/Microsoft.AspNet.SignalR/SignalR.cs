// Stand-in for Microsoft.AspNet.SignalR (not served): the plain base a hub derives from and the hub
// context a server-side caller reaches its clients through. No transport is hosted here: each call on
// Clients.All is delivered as the other messaging stand-ins deliver theirs, one file a message in
// RUN/outbox/signalr/ (RUN_DIR, which start.sh exports; else the folder above the web root) holding the
// client method and its arguments as JSON, and completes at once.
using System;
using System.Dynamic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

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

        /// <summary>Every client method called on it is sent to the connected clients: written to the outbox here.</summary>
        private class ClientesConectados : DynamicObject
        {
            private static int contador;

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                string pasta = Path.Combine(Environment.GetEnvironmentVariable("RUN_DIR") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."), "outbox", "signalr");
                Directory.CreateDirectory(pasta);
                File.WriteAllText(Path.Combine(pasta, $"{DateTime.Now:yyyyMMdd-HHmmss-ffffff}-{Interlocked.Increment(ref contador)}.json"),
                                  JsonConvert.SerializeObject(new { metodo = binder.Name, argumentos = args, servico = "signalr", recebidoEm = DateTime.Now.ToString("s") }));
                result = Task.CompletedTask;
                return true;
            }
        }
    }
}
