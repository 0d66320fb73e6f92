using System;
using System.Linq;
using System.Reflection;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Backend path of a type, relative to index.php, with the method it is used with. "{name}"
    /// placeholders are filled from the EndpointVariable properties of the item.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EndpointAttribute : Attribute
    {
        /// <summary>
        /// Downloads use Get.
        /// </summary>
        public EndpointAttribute(string endpoint) : this(HttpMethod.Get, endpoint)
        {
        }

        public EndpointAttribute(HttpMethod method, string endpoint)
        {
            Method = method;
            Endpoint = endpoint;
        }

        /// <summary>
        /// The endpoint is only used for items whose sync status equals status.
        /// </summary>
        public EndpointAttribute(HttpMethod method, string endpoint, SynchronizationStatus status) : this(method, endpoint)
        {
            Status = status;
        }

        public string Endpoint { get; }

        public HttpMethod Method { get; }

        /// <summary>
        /// Null when the endpoint applies to every item.
        /// </summary>
        public SynchronizationStatus? Status { get; }

        /// <summary>
        /// Without a status the endpoint applies to every item. With one, the item's property marked
        /// EndpointNeedsValue must hold that status; an item without such a property never matches.
        /// </summary>
        public bool UseEndpoint(object item)
        {
            if (Status == null)
            {
                return true;
            }

            PropertyInfo property = item?.GetType().GetProperties()
                .FirstOrDefault(p => p.GetCustomAttribute<EndpointNeedsValueAttribute>() != null);

            return property != null && Status.Value.Equals(property.GetValue(item));
        }

        public override string ToString()
        {
            return Endpoint;
        }
    }
}
