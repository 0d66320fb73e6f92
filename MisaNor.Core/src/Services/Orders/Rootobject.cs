/*
 * Wraps one string tagged "pdf"; its JSON conversion goes through the IdocJsonConverter attached
 * to the class.
 */
using MisaNor.Core.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MisaNor.Core.Converter;

namespace MisaNor.Core.Services.Orders
{
    [JsonConverter(typeof(IdocJsonConverter))]
    public class Rootobject
    {
        [IdocProperty("pdf")]
        public string Pdf { get; set; }
    }
}
