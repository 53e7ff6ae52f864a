using System;
using System.Linq;
using System.Text;

namespace ZALNOREL_Testing
{
    /// <summary>
    /// Class with functions for testing of TCP - UUT's serial bus connection.
    /// </summary>
    public class TestCmds : ScpiCmds
    {
        private const string RET_TERMINATE_STRING = "\r\n";
        public const int TEST_MESSAGE_LENGTH = 500;

        #region test msg creation functions
        public TestCmds(ZALNORELControl zalnorelCtrl) : base(zalnorelCtrl)
        {

        }

        /// <summary>
        /// Last symbol which was generated for test msg.
        /// </summary>
        private byte lastGenSymbol = 0;

        /// <summary>
        /// Count of sent symbols for test message.
        /// </summary>
        private int sendSymbolCnt = 0;

        /// <summary>
        /// Last symbol which was used on symbol check.
        /// </summary>
        private byte lastRecvSymbol = 0;

        /// <summary>
        /// Count of received symbols.
        /// </summary>
        private int recvSymbolCnt = 0;

        /// <summary>
        /// Count of invalid symbols.
        /// </summary>
        private int recvInvalidSymbolCnt = 0;


        /// <summary>
        /// Generate new test message, send it over TCP, then receive answer
        /// and check it.
        /// </summary>
        /// <returns>True if test was successful, or false if
        /// error shows up.</returns>
        public bool sendAndReceiveTestMsg()
        {
            lastGenSymbol = 0;
            sendSymbolCnt = 0;
            lastRecvSymbol = 0;
            recvSymbolCnt = 0;

            // Counters are reset so every test starts at symbol 33 ('!'); the receiver regenerates
            // the same sequence to compare against.
            string message = Encoding.ASCII.GetString(genNextMessage(TEST_MESSAGE_LENGTH, ref lastGenSymbol, ref sendSymbolCnt));

            message += RET_TERMINATE_STRING;

            // Reading continues until the reply ends with "\r\n", a read times out, or a read
            // returns nothing.
            string recvMsg = zalnorelCtrl.sendAndRecvBridge(message, true, 0, RET_TERMINATE_STRING);

            // Only the first TEST_MESSAGE_LENGTH bytes are checked; the echoed terminator after
            // them is ignored. recvInvalidSymbolCnt is not reset, so it accumulates over calls.
            return checkReceivedMsg(Encoding.ASCII.GetBytes(recvMsg), TestCmds.TEST_MESSAGE_LENGTH, ref lastRecvSymbol, ref recvSymbolCnt, ref recvInvalidSymbolCnt);
        }

        /// <summary>
        /// Use next and genNextSymbol functions and generate new message with defined length.
        /// </summary>
        /// <param name="length">Length of message to generate.</param>
        /// <returns>Array with generated message.</returns>
        private byte[] genNextMessage(int length, ref byte genSymbol, ref int sendSymbols)
        {
            byte[] msg = new byte[length];

            for (int i = 0; i < length; i++)
            {
                genSymbol = genNextSymbol(genSymbol);
                msg[i] = genSymbol;
                sendSymbols++;
            }

            return msg;
        }

        /// <summary>
        /// Function for generating test message, which is normal text message (not hex).
        /// Contains only ASCII characters from 33 to 126.
        /// </summary>
        /// <param name="symbol">Start symbol to generate longer msg from.</param>
        /// <returns>Returns generated symbol.</returns>
        private byte genNextSymbol(byte symbol)
        {
            // Symbols cycle through 33..126: 0 or 126 restarts at 32, and the increment gives 33.
            // For 500 symbols the cycle of 94 repeats, so byte 95 is 33 again.
            if (symbol == 0 || symbol == 126) //126(~),127(del)
            {
                symbol = 32; //32(space),
            }

            symbol++;

            return symbol;
        }

        /// <summary>
        /// Check every symbol in received message. Every symbol should be next
        /// in range from 33 to 126.
        /// </summary>
        /// <param name="msg">Recv msg to check.</param>
        /// <param name="length">Length of recv msg.</param>
        /// <param name="cmpSymbol">Last compared symbol.</param>
        /// <param name="recvSymbols">Count of correct received symbols.</param>
        /// <param name="badRecvSymbols">Count of invalid symbols.</param>
        /// <returns>True if all symbols are valid.</returns>
        private bool checkReceivedMsg(byte[] msg, int length, ref byte cmpSymbol, ref int recvSymbols, ref int badRecvSymbols)
        {
            bool retVal = true;

            // A short reply fails at once without counting any bad symbols.
            if (msg.Length < length)
            {
                return false;
            }

            for (int i = 0; i < length; i++)
            {
                recvSymbols++;

                cmpSymbol = genNextSymbol(cmpSymbol);

                // A mismatch does not stop the check, so every wrong byte in the message is
                // counted.
                if (cmpSymbol != msg[i])
                {
                    badRecvSymbols++;
                    retVal = false;
                }
            }

            return retVal;
        }

        #endregion
    }
}
