/*
 * Parameterless exception type with no message or extra data of its own.
 */
using System;

namespace MisaNor.Core.Exceptions
{
    public class AlreadySyncException : Exception
    {
        public AlreadySyncException()
        {
        }
    }
}
