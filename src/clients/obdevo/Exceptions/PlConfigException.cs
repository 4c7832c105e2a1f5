/*
 * Exception that only wraps a message and an inner cause.
 */
using System;

namespace Obdevo.Exceptions
{
    public class PlConfigException : Exception
    {
        public PlConfigException(string message, Exception innerException) : base(message, innerException) { }
    }
}
