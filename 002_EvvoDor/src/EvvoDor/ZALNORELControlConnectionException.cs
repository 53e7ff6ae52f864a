/*
 * Thrown by ZALNORELControl when a send or receive fails, after it has closed that connection, so
 * callers must reconnect before sending further commands.
 */
using System;

namespace EvvoDor
{
    /// <summary>
    /// Exception class for problem during device communication.
    /// </summary>
    public class ZALNORELControlConnectionException : Exception
    {
        public ZALNORELControlConnectionException()
            : base()
        { }
        public ZALNORELControlConnectionException(string message)
            : base(message)
        { }
        public ZALNORELControlConnectionException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
