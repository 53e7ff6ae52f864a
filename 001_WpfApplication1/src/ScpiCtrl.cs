/*
 * Drives one device over TCP: a SCPI command socket and, on request, a separate bridge data
 * socket. open() connects the command socket and starts two loops on it. One polls the time and
 * sync state into the main window labels, and the other drains caught input events into the
 * Signals control. Every command passes through sendAndRecvScpi, which pairs send and reply under
 * a static lock shared by all instances, while bridge reads and writes share a second static lock.
 * connectToBridge starts a reader that appends bridge text to the tcpBridge control, and socket
 * errors as well as the close methods abort these threads and close the sockets.
 */
using System;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace WpfApplication1
{
    public class ScpiCtrl
    {
        /// <summary>
        /// Applies to both streams: a read that gets nothing for 600 ms throws IOException, which
        /// recvFromScpi and the bridge reader treat as the end of that read.
        /// </summary>
        private const int READ_TIMEOUT = 600;
        /// <summary>
        /// Used only as the wait limit for the bridge lock. It is longer than READ_TIMEOUT, so a
        /// sender waiting while the reader is blocked in Read normally gets the lock once that read
        /// times out.
        /// </summary>
        private const int CONNECTION_TIMEOUT = 1000;

        /// <summary>
        /// Semaphore(1, 1) acts as a lock that any thread may release. Releasing it while it is
        /// free throws SemaphoreFullException, which every release site catches, so extra releases
        /// from the close paths have no effect.
        /// </summary>
        private static Semaphore scpiSemaphore = new Semaphore(1, 1);
        private static Semaphore bridgeSemaphore = new Semaphore(1, 1);

        #region variables
            private    int scpiPort;
            private    int srqPort;
            private    string ipAdd;
            private    bool in1Active = false;
            private    bool in2Active = false;

            private    NetworkStream scpiStream;
            private    TcpClient scpiClient;
            private    Thread scpiThread;

            private    NetworkStream bridgeStream;
            private    TcpClient bridgeClient;
            private    Thread bridgeThread;

            private    NetworkStream srqStream;
            private    TcpClient srqClient;
            private    Thread srqThread;
        #endregion

        #region functions
        public    ScpiCtrl(int port, string ipAdd, int srqPort)
        {
            scpiPort = port;
            this.ipAdd = ipAdd;
            this.srqPort = srqPort;
        }

        /// <summary>
        /// Connects synchronously with TcpClient(host, port). On failure it closes whatever was
        /// created and returns false without starting threads. On success the poll and event
        /// threads start at once and begin sending commands.
        /// </summary>
        public bool open()
        {
            try
            {
                scpiClient = new TcpClient(ipAdd, scpiPort);
                scpiStream = scpiClient.GetStream();
                scpiStream.ReadTimeout = READ_TIMEOUT;
                Thread.Sleep(10);
            }
            catch (SocketException)
            {
                if (scpiStream != null)
                    scpiStream.Close();
                if (scpiClient != null)
                    scpiClient.Close();
                Trace.WriteLine("Spojení ztraceno");
                return false;
            }
            scpiThread = new Thread(scpiThreadFunction);
            scpiThread.Start();
            connectToSRQ(srqPort);
            return true;
        }

        /// <summary>
        /// Runs until close() aborts it. Each pass sends two queries and waits on Dispatcher.Invoke
        /// for each label update, so its pace is the two round trips plus 10 ms.
        /// </summary>
        private void scpiThreadFunction()
        {
            while (true)
            {
                string val = scpiGetSystemTime();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ((MainWindow)Application.Current.MainWindow).sysTimeLabelSetText(val);
                });

                val = scpiGetSyncState();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ((MainWindow)Application.Current.MainWindow).syncStateLabelSetText(val);
                });
                Thread.Sleep(10);
            }
        }

        #region scpi_communication

        /// <summary>
        /// Every command goes through here so that send and reply stay paired under the shared
        /// lock. Without it, the SRQ thread and the poll thread could read each other's replies.
        /// waitAfterRead keeps the lock held after the exchange, so the next command waits, for
        /// example 200 ms after a LAN change. The lock is released even when the exchange throws
        /// or the thread is aborted.
        /// </summary>
        private    string sendAndRecvScpi(string cmd, bool receive, int waitAfterRead = 0)
        {
            Thread.Sleep(10);
            scpiSemaphore.WaitOne();
            string recv;
            try
            {
                sendScpiCmd(cmd);
                if (receive)
                {
                    recv = recvFromScpi();
                    Trace.WriteLine("Prij:'"+recv+"'");
                }
                else
                    recv = "";
                if (waitAfterRead != 0)
                    Thread.Sleep(waitAfterRead);
            }
            finally
            {
                // close() also releases this lock, so it may already be free when this finally
                // runs; the catch makes that second release harmless.
                try
                {
                    scpiSemaphore.Release();
                }
                catch (SemaphoreFullException)
                { }
            }
            return recv;
        }
        
        /// <summary>
        /// Appends two characters and overwrites those last two bytes with LF then CR, so every
        /// command ends in 0x0A 0x0D in that order. ASCII gives one byte per character, which keeps
        /// the last two indices on the added characters.
        /// </summary>
        private    byte[] prepareScpiCmd(string msg)
        {
            //2 znaky na konci - mezery jsou znak kvuli odstraneni chyby nacteni prvniho znaku oboustranneho prenosu
            msg += "  ";
            byte[] sendBytes = Encoding.ASCII.GetBytes(msg);
            sendBytes[sendBytes.Length - 2] = 0x0a; //LF
            sendBytes[sendBytes.Length - 1] = 0x0d; // CR
            return sendBytes;
        }
        
        private    void sendScpiCmd(string cmd)
        {
            // Example: "*rst" goes out as "*rst;" followed by LF CR.
            cmd += ";";
            try
            {
                byte[] sendBytes = prepareScpiCmd(cmd);
                scpiStream.Write(sendBytes, 0, sendBytes.Length);
                Trace.WriteLine("Odeslano:" + cmd);
            }
            catch (SocketException)
            {
                // Closing here also aborts the poll and event threads; the exception is not passed
                // on to the caller.
                close();
                Trace.WriteLine("Spojení ztraceno");
            }
            catch (IOException)
            {
                close();
                Trace.WriteLine("Spojení ztraceno");
            }
        }
        
        /// <summary>
        /// Reads in 10-byte chunks until the text ends with CR LF. A read timeout (600 ms) raises
        /// IOException, and the loop stops with whatever arrived, possibly "". A zero-byte read
        /// means the device closed the connection, which is then closed here too.
        /// </summary>
        private    string recvFromScpi()
        {
            string recv = "";
            try
            {
                do
                {
                    byte[] responseData = new byte[10];
                    string respString;
                    try
                    {
                        // A reply is gathered across reads, e.g. a 23-byte reply takes reads of
                        // 10, 10 and 3 bytes. If a chunk holds CR LF followed by more bytes, the
                        // text no longer ends with CR LF and reading continues, so those bytes
                        // join this reply.
                        int bytes = scpiStream.Read(responseData, 0, responseData.Length);
                        if (bytes == 0)
                            throw new SocketException((int)SocketError.ConnectionReset);
                        respString = Encoding.ASCII.GetString(responseData, 0, bytes);
                        recv += respString;
                    }
                    catch (IOException e)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Message);
                        break;
                    }
                } while (!recv.EndsWith("\r\n"));
                Trace.WriteLine("Prijato:" + recv);
                // Only traces a reply that is blank apart from its terminator; the reply is
                // returned unchanged.
                if (recv == " \r\n" || recv == "\r\n")
                {
                    Trace.WriteLine("Prijato--:" + recv);
                }
            }
            catch (SocketException)
            {
                close();
                Trace.WriteLine("Spojení ztraceno");
            }
            return recv;
        }

        /// <summary>
        /// Stops SRQ polling and the poll thread first, then frees the command lock so no thread
        /// stays blocked on it, and closes the socket.
        /// </summary>
        public    void close()
        {
            closeConnSRQ();
            if (scpiThread != null)
                scpiThread.Abort();
            try
            {
                // Frees the command lock even if a thread aborted above was holding it.
                ScpiCtrl.scpiSemaphore.Release();
            }
            catch (SemaphoreFullException)
            { }
            if (scpiStream != null)
                scpiStream.Close();
            if (scpiClient != null)
                scpiClient.Close();
        }

        #endregion //scpi_communication

        #region bridge_communication
        
        /// <summary>
        /// Holds the bridge lock while blocked in Read, so sendBridgeData can write only between
        /// reads. A read timeout raises IOException and the loop goes round again. A zero-byte read
        /// gives an empty string and is skipped, and bytes above 127 decode as '?' under ASCII.
        /// </summary>
        private    void bridgeThreadFunction()
        {
            Byte[] bytes = new Byte[100];
            while (true)
            {
                try
                { 
                    // Waits at most CONNECTION_TIMEOUT for the lock and then reads in either case.
                    bridgeSemaphore.WaitOne(CONNECTION_TIMEOUT);
                    int bytesRecv = bridgeStream.Read(bytes, 0, bytes.Length);
                    string responseData = Encoding.ASCII.GetString(bytes, 0, bytesRecv);

                    if (responseData.Length > 0)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            tcpBridge bridge = ((MainWindow)Application.Current.MainWindow).getTcpBridge();
                            bridge.addReceivedText(responseData);
                        });
                    }
                }
                catch (IOException)
                {
                }

                try
                {
                    bridgeSemaphore.Release();
                }
                catch (System.Threading.SemaphoreFullException)
                { }
                Thread.Sleep(10);
            }
        }
        
        /// <summary>
        /// Sends the text as ASCII with no terminator added. On a write error closeConnBridge
        /// releases the lock itself, so the release below may find it already free.
        /// </summary>
        public    void sendBridgeData(string message)
        {
            try {
                bridgeSemaphore.WaitOne(CONNECTION_TIMEOUT);
                Byte[] sendMessage = Encoding.ASCII.GetBytes(message);
                bridgeStream.Write(sendMessage, 0, sendMessage.Length);
            }
            catch (SocketException)
            {
                closeConnBridge();
                Trace.WriteLine("Spojení ztraceno");
            }
            catch (IOException)
            {
                closeConnBridge();
                Trace.WriteLine("Spojení ztraceno");
            }
            try
            {
                bridgeSemaphore.Release();
            }
            catch (SemaphoreFullException)
            { }

        }
        
        /// <summary>
        /// Follows the same pattern as open(): a synchronous connect, cleanup and false on failure,
        /// and the reader thread starts only after success.
        /// </summary>
        public    bool connectToBridge(int port)
        {
            try
            {
                bridgeClient = new TcpClient(ipAdd, port);
                bridgeStream = bridgeClient.GetStream();
                bridgeStream.ReadTimeout = READ_TIMEOUT;
                Thread.Sleep(10);
            }
            catch (SocketException)
            {
                if (bridgeStream != null)
                    bridgeStream.Close();
                if (bridgeClient != null)
                    bridgeClient.Close();
                Trace.WriteLine("Spojení ztraceno");
                return false;
            }
            bridgeThread = new Thread(bridgeThreadFunction);
            bridgeThread.Start();

            return true;
        }
        
        /// <summary>
        /// Releases first because an aborted reader never reaches its own release:
        /// ThreadAbortException is not caught by the reader's IOException handler.
        /// </summary>
        public    void closeConnBridge()
        {
            try
            {
                bridgeSemaphore.Release();
            }
            catch (SemaphoreFullException)
            { }
            if (bridgeThread != null)
                bridgeThread.Abort();
            if (bridgeStream != null)
                bridgeStream.Close();
            if (bridgeClient != null)
                bridgeClient.Close();
        }

        #endregion //bridge_communication

        #region srq_communication

        /// <summary>
        /// Starts the event polling thread, which works over the command socket and its lock; no
        /// socket is opened for it here.
        /// </summary>
        public    bool connectToSRQ(int port)
        {
            srqThread = new Thread(srqThreadFunction);
            srqThread.Start();
            return true;
        }
        
        public    void closeConnSRQ()
        {
            if(srqThread != null)
                srqThread.Abort();
        }
 
        /// <summary>
        /// The inner loop keeps querying until the reply is empty (read timeout or closed
        /// connection) or exactly "NONE\r\n". It hands each other reply, terminator included, to
        /// Signals, and only then pauses 10 ms.
        /// </summary>
        private    void srqThreadFunction()
        {
            while (true)
            {
                string catched = "";
                while(true)
                {
                    catched = scpiGetCatchEventTime();
                    if(catched.Length == 0 || catched == "NONE\r\n")
                        break;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Signals signals = ((MainWindow)Application.Current.MainWindow).getSignals();
                        signals.addCatchedEvents(catched);
                    });
                }
                Thread.Sleep(10);
            }
        }
        #endregion //srq_communication
        
        /// <summary>
        /// The command side is closed first, which stops the poll and event threads before the
        /// bridge reader is aborted.
        /// </summary>
        public    void closeAll()
        {
            close();
            closeConnBridge();
        }
        /********************Functions for scpi communication********************/
        /*          Enable bridge */
        public    void scpiEnableUartBridge(string baudrate, string stopBits, string parity)
        {
            // No reply is read. Example: ("115200", "1", "ODD") sends "BRIDge:USART:CONF
            // 1,115200,1,ODD".
            sendAndRecvScpi("BRIDge:USART:CONF 1," + baudrate + ","
                            + stopBits + "," + parity, false);
	    }
	
        /*          Catch-events */
        public    string scpiGetCatchEventTime()
        {
            string cmd = "SIGnal:IN:DATA?";
            return sendAndRecvScpi(cmd, true);
        }
        
        public    void scpiCatchEventDisable(int inX)
        {
            string cmd="";
            switch (inX)
            {
                case 1: cmd = "SIGnal:IN1:DISable"; break;
                case 2: cmd = "SIGnal:IN2:DISable"; break;
                default: throw new System.ArgumentException();
            }
            sendAndRecvScpi(cmd, false);
        }
        
        /// <summary>
        /// Example: inX 2 with single false gives "SIGnal:IN2:EVENt &lt;edge&gt;,0". Three IEEE
        /// 488.2 common commands are sent before it; the *ESR? reply is read, which also clears the
        /// event status register, and then discarded.
        /// </summary>
        public    void scpiCatchEventInit(int inX, string edge, bool single)
        {
            string cmd = "";
            switch (inX)
            {
                case 1: cmd = "SIGnal:IN1:EVENt "; break;
                case 2: cmd = "SIGnal:IN2:EVENt "; break;
                default: throw new System.ArgumentException();
            }
            cmd += edge;
            cmd += "," + (single ? "1" : "0");
            sendAndRecvScpi("*SRE 32", false);
            sendAndRecvScpi("*ESE 2", false);
            sendAndRecvScpi("*ESR?", true);
            sendAndRecvScpi(cmd, false);
        }
        
        /// <summary>
        /// Only outputs 1 to 3 are accepted; any other value throws before anything is sent.
        /// </summary>
        public    void scpiDeactivateOut(int outX)
        {
            string cmd="";
            switch (outX)
            {
                case 1: cmd = "SIGnal:OUT1:DISable"; break;
                case 2: cmd = "SIGnal:OUT2:DISable"; break;
                case 3: cmd = "SIGnal:OUT3:DISable"; break;
                default: throw new System.ArgumentException();
            }
            sendAndRecvScpi(cmd, false);
        }
        
        /// <summary>
        /// Only "PPS" and "EVENT" are accepted. For EVENT, time is "seconds,fraction" with a comma
        /// decimal. For example "5,25" gives "5," and 0.25*1e9 = 250000000. The fraction is parsed
        /// with the invariant culture, so any user culture gives the same time. A time with no
        /// comma throws IndexOutOfRangeException.
        /// </summary>
        public    void scpiGenEventOut(int outX, string signal, string type, string slope, string time, bool periodically = false, string period="0")
        {
            if(!(outX == 1 || outX == 2 || outX == 3))
                throw new System.ArgumentException();
            string cmd = "SIGnal:OUT" + outX + ":";
            switch (signal)
            {
                case "PPS":
                    // The PPS command is fixed; time, type, slope and the period arguments are
                    // used by EVENT only.
                    cmd += "EVENt 0,0,edge,positive,1,1000000000";
                    break;

                case "EVENT":
                    cmd += "EVENt ";
                    string[] sec = time.Split(',');
                    cmd += (sec[0] + ",");
                    // An empty fraction, as in "5,", gives "5,0".
                    if (sec[1] == "")
                        cmd += "0";
                    else
                    {
                        double t = System.Convert.ToDouble("0." + sec[1], System.Globalization.CultureInfo.InvariantCulture);
                        t *= 1000000000;
                        // The product is appended using the default double formatting for the
                        // current culture.
                        cmd += t;
                    }
                    cmd +=  "," + type + ",";
                    cmd +=  slope + ",";
                    cmd += (periodically ? "1" : "0");
                    cmd += "," + period;
                    break;

                default: throw new System.ArgumentException();
            }
            // Full example: outX 2, time "5,25", type T, slope S, periodically true and period
            // "10" send "SIGnal:OUT2:EVENt 5,250000000,T,S,1,10".
            sendAndRecvScpi(cmd, false);
        }
        
        private    string[] parseBridgeSettings(string msg)
        {
            // "Stop bits:" contains a space, so it must be removed before the single-space
            // pattern; in the other order "Stopbits:" would be left in the text. A reply such as
            // "Enabled: 1, Baudrate: 115200\r\n" becomes ["1", "115200"].
            string[] patterns = { "Enabled:", "Baudrate:", "Stop bits:", "Parity:", " ", "\r\n" };
            foreach (string pattern in patterns)
            {
                msg = msg.Replace(pattern, "");
            }
            return msg.Split(','); 
        }
        
        /// <summary>
        /// MainWindow reads index 0 of the result as the enabled flag and index 1 as the baud rate.
        /// </summary>
        public    string[] scpiGetSpiSettings()
        {
           string recv = sendAndRecvScpi("BRIDge:SPI:CONF?", true);
           return parseBridgeSettings(recv);
        }
        
        public    string[] scpiGetUartSettings()
        {
           string recv = sendAndRecvScpi("BRIDge:USART:CONF?", true);
           return parseBridgeSettings(recv);
        }
	
        public    string scpiGetSystemTime()
        {
           return sendAndRecvScpi("TIME:VALue?", true);
        }
        
        public    string scpiGetSyncState()
        {
            return sendAndRecvScpi("TIME:SYNChronized?", true);
        }

        public    string scpiGetGW()
        {
            return sendAndRecvScpi("LAN:GATEway?", true);
        }
        
        public    string scpiGetNetmask()
        {
            return sendAndRecvScpi("LAN:NETMask?",true);
        }

        /// <summary>
        /// Each of the three setters holds the command lock for 200 ms after sending, so these
        /// changes reach the device at least 200 ms apart.
        /// </summary>
        public    void setEthernetSettings(string ipAdd, string gateWay, string netMask)
        {
            setGateWay(gateWay);
            setIpAdd(ipAdd);
            setNetMask(netMask);
        }
        
        public    void setGateWay(string gateWay)
        {
            string cmd = "LAN:GATEway";
            cmd += " " + createEthAddForScpi(gateWay);
            sendAndRecvScpi(cmd, false, 200);
        }
        
        public    void setIpAdd(string ipAdd)
        {
            string cmd = "LAN:IPaddress";
            cmd += " " + createEthAddForScpi(ipAdd);
            sendAndRecvScpi(cmd, false, 200);
        }
        
        public    void setNetMask(string netMask)
        {
            string cmd = "LAN:NETMask";
            cmd += " " + createEthAddForScpi(netMask);
            sendAndRecvScpi(cmd, false, 200);
        }
        
        public    void defaultSettings()
        {
            sendAndRecvScpi("*rst", false);
        }
        
        /// <summary>
        /// Reverses MainWindow.createIpAddFromScpiRet by dropping spaces and turning dots into
        /// commas, e.g. "192.168.  1.  1" gives "192,168,1,1".
        /// </summary>
        private    string createEthAddForScpi(string add)
        {
            string addNoSpace = add.Replace(" ", "");
            string[] nums = addNoSpace.Split('.');
            string newAdd = nums[0];
            for(int i = 1; i < nums.Length; i++)
            {
                newAdd += "," + nums[i];
            }
            return newAdd;
        }
        #endregion //functions
    }
}
