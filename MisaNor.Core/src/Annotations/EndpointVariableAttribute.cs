using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// The property's value replaces "{name}" in the endpoint path.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EndpointVariableAttribute : Attribute
    {
        public EndpointVariableAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
