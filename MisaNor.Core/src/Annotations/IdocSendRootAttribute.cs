using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Sets the root key IdocJsonConverter writes the object under. The default empty root writes
    /// the fields straight into the outer JSON object; without this attribute the root is "IDOC".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IdocSendRootAttribute : Attribute
    {
        public IdocSendRootAttribute(string root = "", bool nullStringIsEmpty = false, bool stringToUppercase = false)
        {
            Root = root;
            NullStringIsEmpty = nullStringIsEmpty;
            StringToUppercase = stringToUppercase;
        }

        public string Root { get; }

        /// <summary>
        /// Null strings are sent as empty strings.
        /// </summary>
        public bool NullStringIsEmpty { get; }

        /// <summary>
        /// Strings are sent in upper case.
        /// </summary>
        public bool StringToUppercase { get; }
    }
}
