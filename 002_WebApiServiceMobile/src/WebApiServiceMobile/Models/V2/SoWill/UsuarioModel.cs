/*
 * Copies a SoWill user between Usuarios and UsuarioModel by reflection, one public property of
 * Usuarios at a time. It also serializes a Usuarios to JSON with dates as yyyy-MM-dd HH:mm:ss in
 * the invariant culture.
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WebApiServiceMobile.Models.V2.SoWill
{
    /// <summary>
    /// A SoWill user as exchanged with the app; the copy goes both ways property by property.
    /// </summary>
    public class UsuarioModel : Usuarios
    {
        /// <summary>
        /// Fills this instance from usuario and returns it, so a new UsuarioModel can be filled and
        /// used in one expression; a null usuario makes GetValue throw.
        /// </summary>
        public UsuarioModel ConvertPropertiesToModel(Usuarios usuario)
        {
            foreach (var propriedade in typeof(Usuarios).GetProperties())
                propriedade.SetValue(this, propriedade.GetValue(usuario));
            return this;
        }

        /// <summary>
        /// Does not read this: the new Usuarios is built from the argument alone.
        /// </summary>
        public Usuarios ConvertPropertiesFromModel(UsuarioModel usuarioModel)
        {
            var usuario = new Usuarios();
            foreach (var propriedade in typeof(Usuarios).GetProperties())
                propriedade.SetValue(usuario, propriedade.GetValue(usuarioModel));
            return usuario;
        }
    }

    public static class SerializeUsuario
    {
        public static string ToJson(this Usuarios self) => JsonConvert.SerializeObject(self, ConverterUsuario.SettingsSerialize);
    }

    /// <summary>
    /// The SoWill service writes and reads its dates as "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    internal static class ConverterUsuario
    {
        /// <summary>
        /// Reading and writing use identical settings, so a date written by ToJson parses back with
        /// the same format.
        /// </summary>
        public static readonly JsonSerializerSettings SettingsDeserialize = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            Converters = { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss", Culture = CultureInfo.InvariantCulture } }
        };

        public static readonly JsonSerializerSettings SettingsSerialize = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            Converters = { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss", Culture = CultureInfo.InvariantCulture } }
        };
    }
}
