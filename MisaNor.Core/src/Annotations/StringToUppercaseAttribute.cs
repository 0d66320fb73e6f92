using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Sends the string values of this class, and of the objects below it, in upper case.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StringToUppercaseAttribute : Attribute
    {
        public StringToUppercaseAttribute(bool upcase = true)
        {
            Upcase = upcase;
        }

        public bool Upcase { get; }
    }
}
