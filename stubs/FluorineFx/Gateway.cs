// Stand-in for FluorineFx's remoting gateway (the AMF endpoint that the web application hosted for its Flex
// client): a plain IHttpHandler, joined in Web.config (system.web/httpHandlers, path Gateway.aspx). No AMF.
// POST JSON {"service":"Widgets","method":"retornaValorPercentual","args":["instalacao",[{...}]]}: the class is
// found among the application's types by its [RemotingService] attribute (simple or full name), the public method
// by name and number of arguments; it runs on a new instance (or statically), each argument bound from JSON to the
// parameter's type (an ASObject from a JSON object). The answer is the method's result as JSON; a class without
// the attribute or an unknown method is 404, an exception of the method 500 {"error": message}.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FluorineFx
{
    public class Gateway : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            JObject pedido;
            using (var leitor = new StreamReader(context.Request.InputStream))
            {
                pedido = JObject.Parse(leitor.ReadToEnd());
            }
            string servico = (string)pedido["service"], metodo = (string)pedido["method"];
            JArray args = pedido["args"] as JArray ?? new JArray();

            Type tipo = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => (t.Name == servico || t.FullName == servico) && t.IsDefined(typeof(RemotingServiceAttribute), false));
            MethodInfo metodoInfo = tipo?.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == metodo && m.GetParameters().Length == args.Count);
            if (metodoInfo == null)
            {
                Responder(context, 404, new { error = "Serviço ou método de remoting não encontrado: " + servico + "." + metodo });
                return;
            }

            object[] valores = metodoInfo.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray();
            try
            {
                object alvo = metodoInfo.IsStatic ? null : Activator.CreateInstance(tipo);
                Responder(context, 200, metodoInfo.Invoke(alvo, valores));
            }
            catch (TargetInvocationException e)
            {
                Responder(context, 500, new { error = e.InnerException?.Message });
            }
        }

        private static void Responder(HttpContext context, int status, object corpo)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            context.Response.Write(JsonConvert.SerializeObject(corpo));
        }
    }
}
