/*
 * Serializes a SoWill zone to JSON with ISO dates.
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WebApiServiceMobile.Models.V2.SoWill;

namespace WebApiServiceMobile.Models.V3.SoWill
{
    public static class Serialize
    {
        public static string ToJson(this Zonas self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// AssumeUniversal treats date strings without an offset as UTC; DateParseHandling.None
        /// leaves date-like strings as strings when parsing.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal } }
        };
    }
}
