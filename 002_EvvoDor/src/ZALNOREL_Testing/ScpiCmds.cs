using System;
using System.Collections.Generic;

namespace ZALNOREL_Testing
{
    /// <summary>
    /// Base class for classes with scpi cmds. Its methods are used to create request strings to send
    /// to ZALNOREL control over TCP connection.
    /// </summary>
    public abstract class ScpiCmds
    {
        /// <summary>
        /// Object that handles connection to remote ZALNOREL.
        /// </summary>
        protected ZALNORELControl zalnorelCtrl;

        public ScpiCmds(ZALNORELControl zalnorelCtrl)
        {
            this.zalnorelCtrl = zalnorelCtrl;
        }

        /// <summary>
        /// Clean 2 bytes at the end of the string.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected string cleanRetScpiMsg(string msg)
        {
            // Strips only a trailing "\r\n", so a bare "\r\n" reply becomes empty.
            if (msg.Length >= 2 && msg[msg.Length - 2] == '\r' && msg[msg.Length - 1] == '\n')
            {
                msg = msg.Remove(msg.Length - 2);
            }
            return msg;
        }
    }
}
