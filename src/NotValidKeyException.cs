/*
 * Exception that only passes its message to the base Exception.
 */
using System;

namespace WatchBPO3
{
    class NotValidKeyException : Exception
    {
        public NotValidKeyException(string message)
            : base(message)
        {
        }
    }
}
