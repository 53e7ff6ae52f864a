using System.Net.Sockets;

namespace EvvoDor
{
    /// <summary>
    /// Base for command sets that share one ZALNORELControl connection; subclasses only build
    /// command strings and pass them to it.
    /// </summary>
    public abstract class ScpiCmds
    {
        protected ZALNORELControl zalnorelCtrl;

        public ScpiCmds(ZALNORELControl zalnorelCtrl)
        {
            this.zalnorelCtrl = zalnorelCtrl;
        }

        /// <summary>
        /// Strips only a trailing "\r\n" pair, so a bare "\r\n" reply becomes empty.
        /// </summary>
        protected string cleanRetScpiMsg(string msg)
        {
            // Pokud string konci "\r\n", odstranime jej
            if ((msg.Length >= 2) && (msg[msg.Length-2] == '\r') && (msg[msg.Length - 1] == '\n'))
            {
                msg = msg.Remove(msg.Length - 2);
            }
            return msg;
        }
    }
}
