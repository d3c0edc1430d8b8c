/*
 * Exception subclass that carries only a caller-supplied message to the base Exception.
 */
using System;

namespace EVVETIA.GEN.Tools
{
    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message) { }
    }
}
