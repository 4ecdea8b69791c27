// Stand-in for FluorineFx's remoting gateway (the AMF endpoint that the web application hosted for its Flex
// client): a plain HTTP handler, joined in Web.config (system.web/httpHandlers, path Gateway.aspx). No AMF.
// POST JSON {"service":"Widgets","method":"retornaValorPercentual","args":["instalacao",[{...}]]}: the class is
// found among the application's types by its [RemotingService] attribute (simple or full name), the public method
// by name among the overloads whose parameters take the arguments, as FluorineFx did (those whose parameter types are
// of the JSON values' kinds first, then those that convert them): each argument bound from JSON to the parameter's
// type (an ASObject from a JSON object), omitted optional parameters taking their defaults. It runs on a new
// instance (or statically); an async method is awaited. The answer is the method's
// result as JSON; a class without the attribute or an unknown method is 404, a request that is not JSON or
// arguments that no overload takes 400 {"error": message}, an exception of the method 500 {"error": message}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FluorineFx
{
    public class Gateway : HttpTaskAsyncHandler
    {
        public override bool IsReusable { get { return true; } }

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            try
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
                List<MethodInfo> candidatos = (tipo?.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) ?? new MethodInfo[0])
                    .Where(m => m.Name == metodo && m.GetParameters().Length >= args.Count && m.GetParameters().Skip(args.Count).All(p => p.IsOptional))
                    .OrderBy(m => m.GetParameters().Zip(args, (p, a) => Combina(a, p.ParameterType)).All(c => c) ? 0 : 1)
                    .ThenBy(m => m.GetParameters().Length).ToList();
                if (candidatos.Count == 0)
                {
                    Responder(context, 404, new { error = "Serviço ou método de remoting não encontrado: " + servico + "." + metodo });
                    return;
                }

                MethodInfo metodoInfo = null;
                object[] valores = null;
                string erro = null;
                foreach (MethodInfo candidato in candidatos)
                {
                    try
                    {
                        valores = candidato.GetParameters().Select((p, i) => i < args.Count ? args[i].ToObject(p.ParameterType) : p.DefaultValue).ToArray();
                        metodoInfo = candidato;
                        break;
                    }
                    catch (Exception e)
                    {
                        erro = erro ?? e.Message;
                    }
                }
                if (metodoInfo == null)
                {
                    Responder(context, 400, new { error = "Argumentos inválidos para " + servico + "." + metodo + ": " + erro });
                    return;
                }

                object alvo = metodoInfo.IsStatic ? null : Activator.CreateInstance(tipo);
                object resultado = metodoInfo.Invoke(alvo, valores);
                if (resultado is Task tarefa)
                {
                    await tarefa;
                    resultado = metodoInfo.ReturnType.IsGenericType ? tarefa.GetType().GetProperty("Result").GetValue(tarefa) : null;
                }
                Responder(context, 200, resultado);
            }
            catch (JsonReaderException e)
            {
                Responder(context, 400, new { error = e.Message });
            }
            catch (TargetInvocationException e)
            {
                Responder(context, 500, new { error = e.InnerException?.Message });
            }
            catch (Exception e)
            {
                Responder(context, 500, new { error = e.Message });
            }
        }

        // The JSON value is of the parameter's kind (a number for a number, text for text or a date, an object or array for
        // an object): such overloads are tried first, as FluorineFx matched the AMF types; then those that only convert.
        private static bool Combina(JToken valor, Type tipo)
        {
            TypeCode codigo = Type.GetTypeCode(Nullable.GetUnderlyingType(tipo) ?? tipo);
            switch (valor.Type)
            {
                case JTokenType.Integer: case JTokenType.Float: return (codigo >= TypeCode.Char && codigo <= TypeCode.Decimal) || tipo == typeof(object);
                case JTokenType.Boolean: return codigo == TypeCode.Boolean || tipo == typeof(object);
                case JTokenType.String: case JTokenType.Date: return codigo == TypeCode.String || codigo == TypeCode.DateTime || codigo == TypeCode.Char || codigo == TypeCode.Object;
                case JTokenType.Object: case JTokenType.Array: return codigo == TypeCode.Object;
                default: return true;
            }
        }

        private static void Responder(HttpContext context, int status, object corpo)
        {
            string json = JsonConvert.SerializeObject(corpo);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            context.Response.Write(json);
        }
    }
}
