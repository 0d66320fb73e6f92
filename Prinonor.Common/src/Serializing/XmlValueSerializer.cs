/*
 * Converts values to and from XML text with XmlSerializer, creating a serializer for the static
 * type T on each call.
 */
using System.IO;
using System.Xml.Serialization;

namespace Prinonor.Common.Serializing
{
    public class XmlValueSerializer : IValueSerializer
    {
        public string Serialize<T>(T value)
        {
            StringWriter writer = new StringWriter();
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // The serializer is built for T, not for the value's runtime type.
            serializer.Serialize(writer, value);
            return writer.ToString();
        }

        public T Deserialize<T>(string value)
        {
            StringReader reader = new StringReader(value);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(reader);
        }
    }
}
