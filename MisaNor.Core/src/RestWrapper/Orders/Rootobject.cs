/*
 * Holds a single pdf string; the JsonConverter attribute makes Newtonsoft read this type through
 * IdocJsonConverter.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using Newtonsoft.Json;

namespace MisaNor.Core.RestWrapper.Orders
{
    [JsonConverter(typeof(IdocJsonConverter))]
    public class Rootobject
    {
        [IdocProperty("pdf")]
        public string Pdf { get; set; }
    }
}
