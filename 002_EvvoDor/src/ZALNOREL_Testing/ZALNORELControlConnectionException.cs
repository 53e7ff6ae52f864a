using System;

namespace ZALNOREL_Testing
{
    /// <summary>
    /// Exception informs about a connection to ZALNOREL lost and GUI should close the connection.
    /// </summary>
    public class ZALNORELControlConnectionException : Exception
    {
        /// <summary>
        /// Thrown after the connection has already been closed, so the GUI only has to update its
        /// own state.
        /// </summary>
        public ZALNORELControlConnectionException() { }
        /// <summary>
        /// The message passed by ZALNORELControl is Czech text, which is also written to the trace.
        /// </summary>
        public ZALNORELControlConnectionException(string message)
            : base(message) { }
        public ZALNORELControlConnectionException(string message, Exception inner)
            : base(message, inner) { }
    }
}
