using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Marks the property whose value EndpointAttribute.UseEndpoint compares with the endpoint's
    /// status.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EndpointNeedsValueAttribute : Attribute
    {
    }
}
