/*
 * Converts values to and from JSON text with Json.NET. Both directions use one replaceable
 * settings object.
 */
using System.Linq;
using Newtonsoft.Json;

namespace Prinonor.Common.Serializing
{
    public class JsonValueSerializer : IValueSerializer
    {
        /// <summary>
        /// TypeNameHandling.All writes a type name into each object, and reading uses those names
        /// to choose the type to create. Objects may be built through non-public parameterless
        /// constructors.
        /// </summary>
        private JsonSerializerSettings _settings = new JsonSerializerSettings {
            								 TypeNameHandling=TypeNameHandling.All,
                                             ConstructorHandling=ConstructorHandling.AllowNonPublicDefaultConstructor,
                                             ObjectCreationHandling=ObjectCreationHandling.Auto,
                                         };

        public JsonSerializerSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }


        public string Serialize<T>(T value)
        {
			return JsonConvert.SerializeObject (value, _settings);
        }

        public T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject <T>(value, _settings);
        }
    }
}
