/*
 * Exception type for a received message judged invalid, with only the three usual constructors
 * that pass through to Exception.
 */
using System;

namespace ZALNOREL_Testing.Exceptions
{
    /// <summary>
    /// With no access modifier the class is internal to this assembly.
    /// </summary>
    class ZALNORELTestReceivedMessageInvalid : Exception
    {
        public ZALNORELTestReceivedMessageInvalid() { }
        public ZALNORELTestReceivedMessageInvalid(string message)
            : base(message) { }
        public ZALNORELTestReceivedMessageInvalid(string message, Exception inner)
            : base(message, inner) { }
    }
}
