/*
 * Exception type that can be raised either with a message or with none at all.
 */
using System;

namespace MisaNor.Core.Exceptions
{
    public class SyncStateException : Exception
    {
        public SyncStateException(string message)
            : base(message)
        { }

        public SyncStateException()
        { }
    }
}
