// Stand-in for System.Web.Helpers.Json (ASP.NET Web Pages), which is not served: Decode and Encode,
// handed on to Newtonsoft.Json. Decode without a type gives a dynamic object whose members are read
// by name (a missing member reads as null) and whose arrays are indexed, like the original's.
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Web.Helpers
{
    public static class Json
    {
        public static string Encode(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static dynamic Decode(string value)
        {
            return Converter(JToken.Parse(value));
        }

        public static T Decode<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }

        private static object Converter(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return new DynamicJsonObject(((JObject)token).Properties().ToDictionary(p => p.Name, p => Converter(p.Value)));
                case JTokenType.Array:
                    return token.Select(Converter).ToArray();
                default:
                    return ((JValue)token).Value;
            }
        }
    }

    public class DynamicJsonObject : DynamicObject
    {
        private readonly IDictionary<string, object> valores;

        public DynamicJsonObject(IDictionary<string, object> valores)
        {
            this.valores = valores;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            valores.TryGetValue(binder.Name, out result);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            valores[binder.Name] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return valores.Keys;
        }
    }
}
