using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace ZALNOREL_Testing
{
    /// <summary>
    /// Control class for communication with remote ZALNOREL over TCP.
    /// </summary>
    public class ZALNORELControl
    {
        /// <summary>
        /// Specifies how long time to wait for next received byte from stream.
        /// </summary>
        private const int READ_TIMEOUT = 600;
        private const int CONNECTION_TIMEOUT = 1000;

        /// <summary>
        /// Port used for scpi cmds.
        /// </summary>
        private int scpiPort;

        /// <summary>
        /// Port used for uart bridge.
        /// </summary>
        private int bridgePort;

        private string ipAdd;

        /// <summary>
        /// Network stream for sending scpi cmds.
        /// </summary>
        private NetworkStream scpiStream;
        /// <summary>
        /// TCP client used for scpi cmds.
        /// </summary>
        private TcpClient scpiClient;

        /// <summary>
        /// Network stream for TCP->UART bridge.
        /// </summary>
        private NetworkStream bridgeStream;

        /// <summary>
        /// TCP client used for TCP-UART bridge.
        /// </summary>
        private TcpClient bridgeClient;

        /// <summary>
        /// Used for synchronizing access to scpi stream from more threads.
        /// </summary>
        private Semaphore scpiSemaphore;
        /// <summary>
        /// Used for synchronizing access to bridge stream from more threads.
        /// </summary>
        private Semaphore bridgeSemaphore;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="scpiPort">Port for scpi cmds.</param>
        /// <param name="ipAdd">Ip address.</param>
        /// <param name="bridgePort">Port for bridge.</param>
        public ZALNORELControl(int scpiPort, string ipAdd, int bridgePort)
        {
            this.scpiPort = scpiPort;
            this.ipAdd = ipAdd;
            this.bridgePort = bridgePort;
        }

        /// <summary>
        /// Opens a scpi connection to remote ZALNOREL.
        /// </summary>
        /// <returns>True if connection connected, else false.</returns>
        public bool open()
        {
            // Each control has its own semaphore, made anew on every open.
            scpiSemaphore = new Semaphore(1, 1);

            try
            {
                scpiClient = new TcpClient(ipAdd, scpiPort);
                scpiStream = scpiClient.GetStream();
                scpiStream.ReadTimeout = READ_TIMEOUT;
                // The 10 ms pause is kept after the stream is set up, before the first command can
                // be written.
                Thread.Sleep(10);
            }
            catch (SocketException)
            {
                // The catch only handles SocketException; other failures leave the method by
                // exception instead of returning false.
                if (scpiStream != null)
                {
                    scpiStream.Close();
                }
                if (scpiClient != null)
                {
                    scpiClient.Close();
                }

                Trace.WriteLine("Spojení nenavázáno");

                return false;
            }

            return true;

        }

        /// <summary>
        /// Insert line feed and carriage return chars at the end of the string and convert it to byte array.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>Byte array to send where line feed and carriage return chars are at the end.</returns>
        private byte[] prepareScpiCmd(string msg)
        {
            // Two placeholder spaces make room for the terminator, so "X;" becomes the bytes of
            // "X;" followed by '\n' and '\r' (four bytes). The order sent is LF then CR, unlike
            // the CRLF expected on replies.
            msg += "  ";
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(msg);

            buffer[buffer.Length - 2] = System.Convert.ToByte('\n');
            buffer[buffer.Length - 1] = System.Convert.ToByte('\r');

            return buffer;
        }

        /// <summary>
        /// Send scpi command to ZALNOREL.
        /// </summary>
        /// <param name="cmd">Command to send.</param>
        private void sendScpiCmd(string cmd)
        {
            // Every command gets a trailing ';' before the line terminator is added.
            cmd += ";";

            try
            {
                byte[] buffer = prepareScpiCmd(cmd);
                scpiStream.Write(buffer, 0, buffer.Length);
                
                Trace.WriteLine("Odeslano:" + cmd);
            }
            catch (SocketException)
            {
                close();

                Trace.WriteLine("Spojení ztraceno1");

                //throw exception that will inform a gui to close a connection
                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }
            catch (System.IO.IOException)
            {
                close();

                Trace.WriteLine("Spojení ztraceno2");

                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }
        }

        /// <summary>
        /// Receive one received message from remote ZALNOREL. Wait until specified timeout is reach and if
        /// one byte is received then timeout will be restarted to specified value.
        /// </summary>
        /// <returns>String with received value.</returns>
        private string recvFromScpi()
        {
            string retVal = "";

            try
            {
                do
                {
                    String tmp;
                    // Reads in 10 byte chunks; a reply longer than that is gathered across several
                    // reads until it ends with "\r\n".
                    byte[] buffer = new byte[10];
                    try
                    {
                        int count = scpiStream.Read(buffer, 0, buffer.Length);
                        // A read of 0 bytes means the peer closed the connection.
                        if (count == 0)
                        {
                            throw new SocketException((int)SocketError.ConnectionReset);
                        }
                        tmp = Encoding.ASCII.GetString(buffer, 0, count);

                        retVal += tmp;
                    }
                    catch (IOException ex)
                    {
                        Trace.WriteLine(ex.Message);
                        // A read timeout (READ_TIMEOUT, 600 ms with no new byte) ends the loop and
                        // returns whatever was gathered, possibly empty, instead of throwing.
                        break;
                    }

                } while (!retVal.EndsWith("\r\n"));

                Trace.WriteLine("Prijato:"+ retVal);

                // An empty answer (only the terminator, with or without a leading space) is logged
                // separately; it is still returned to the caller.
                if (retVal == " \r\n" || retVal == "\r\n")
                {
                    Trace.WriteLine("Prijato--:" + retVal);
                }
            }
            catch (SocketException)
            {
                close();

                Trace.WriteLine("Spojení ztraceno3");

                //throw exception that will inform a gui to close a connection
                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }

            return retVal;
        }


        /// <summary>
        /// Disconnect a streams and clients and dispose network stream.
        /// </summary>
        public void close()
        {
            try
            {
                // Disposing the semaphore here means a later sendAndRecvScpi fails until open is
                // called again, which creates a new one.
                scpiSemaphore.Dispose();
            }
            catch (SemaphoreFullException) { }

            if (scpiStream != null)
            {
                scpiStream.Close();
            }
            if (scpiClient != null)
            {
                scpiClient.Close();
            }
        }

        /// <summary>
        /// Synchronized function for sending and receiving scpi message to remote ZALNOREL.
        /// </summary>
        /// <param name="cmd">Command to send to ZALNOREL.</param>
        /// <param name="receive">If true, message should be received.</param>
        /// <param name="waitAfterRead">Time in ms that should elapsed before return of the funcion and relase
        /// the recv/send sync.</param>
        /// <returns>Received message from remote ZALNOREL.</returns>
        public string sendAndRecvScpi(string cmd, bool receive, int waitAfterRead = 0)
        {
            // The 10 ms pause comes before taking the lock, so back to back commands are always
            // spaced out.
            Thread.Sleep(10);
            scpiSemaphore.WaitOne();
            // If sending throws, the semaphore is never released; the connection is closed in that
            // path anyway.
            sendScpiCmd(cmd);

            string recvMsg;

            if (receive)
            {
                recvMsg = recvFromScpi();

                Trace.WriteLine("Prij:'" + recvMsg + "'");
            }
            else
            {
                recvMsg = "";
            }

            try
            {
                // The wait happens while the lock is still held, so no other command can reach the
                // device during it; the LAN setters use 200 ms this way.
                if (waitAfterRead != 0)
                {
                    Thread.Sleep(waitAfterRead);
                }

                // SemaphoreFullException is swallowed so a release that finds the count already at
                // its maximum does not break the caller.
                scpiSemaphore.Release();
            }
            catch (SemaphoreFullException) { }

            return recvMsg;
        }

        /// <summary>
        /// Send message to ZALNOREL to convert the message via uart or spi to UUT's uart or spi.
        /// </summary>
        /// <param name="message">Message to send.</param>
        public void sendBridgeData(string message)
        {
            try
            {
                byte[] buffer = Encoding.ASCII.GetBytes(message);
                // Unlike scpi commands, bridge data is sent as is, with no ';' and no line
                // terminator added.
                bridgeStream.Write(buffer, 0, buffer.Length);
            }
            catch (SocketException)
            {
                // A bridge failure closes the bridge connection; the scpi connection stays.
                closeConnBridge();

                Trace.WriteLine("Spojení ztraceno4");

                //throw exception that will inform a gui to close a connection
                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }
            catch (System.IO.IOException)
            {
                closeConnBridge();

                Trace.WriteLine("Spojení ztraceno5");

                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }
        }

        /// <summary>
        /// Receive one received message from remote ZALNOREL. Wait until specified timeout is reach and if
        /// one byte is received then timeout will be restarted to specified value.
        /// </summary>
        /// <returns>String with received value.</returns>
        private string recvFromBridge(string endChars = "")
        {
            string retVal = "";

            try
            {
                do
                {
                    String tmp;
                    byte[] buffer = new byte[500];

                    try
                    {
                        int count = bridgeStream.Read(buffer, 0, buffer.Length);
                        if (count == 0)
                        {
                            throw new SocketException((int)SocketError.ConnectionReset);
                        }
                        tmp = Encoding.ASCII.GetString(buffer, 0, count);

                        retVal += tmp;
                    }
                    catch (IOException ex)
                    {
                        Trace.WriteLine(ex.Message);
                        break;
                    }
                } while (endChars != "" && !retVal.EndsWith(endChars) && retVal != "");
                //keep reading only while end chars are set, not yet matched and something was received

            }
            catch (SocketException)
            {
                closeConnBridge();

                //throw exception that will inform a gui to close a connection
                Trace.WriteLine("Spojení ztraceno5");
                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }

            return retVal;
        }

        /// <summary>
        /// Estabilish connection to TCP uart bridge.
        /// </summary>
        /// <returns>True if connection estabilished.</returns>
        public bool connectToBridge()
        {
            // Same as open: a new semaphore is made on every connect.
            bridgeSemaphore = new Semaphore(1, 1);

            try
            {
                bridgeClient = new TcpClient(ipAdd, bridgePort);
                bridgeStream = bridgeClient.GetStream();
                bridgeStream.ReadTimeout = READ_TIMEOUT;
                Thread.Sleep(10);
            }
            catch (SocketException)
            {
                if (bridgeStream != null)
                {
                    bridgeStream.Close();
                }
                if (bridgeClient != null)
                {
                    bridgeClient.Close();
                }

                Trace.WriteLine("Spojení k TCP mostu nenavázáno");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Close a connection to bridge.
        /// </summary>
        public void closeConnBridge()
        {
            try
            {
                // After this the bridge semaphore is disposed; connectToBridge must be called
                // again before sendAndRecvBridge.
                bridgeSemaphore.Dispose();
            }
            catch (SemaphoreFullException) { }

            if (bridgeStream != null)
            {
                bridgeStream.Close();
            }
            if (bridgeClient != null)
            {
                bridgeClient.Close();
            }
        }

        /// <summary>
        /// Synchronized function for sending and receiving message over bridge.
        /// </summary>
        /// <param name="msg">Message to send.</param>
        /// <param name="receive">If true, message should be received.</param>
        /// <param name="waitAfterRead">Time in ms that should elapsed before return of the funcion and relase
        /// the recv/send sync.</param>
        /// <returns>Received message from remote ZALNOREL.</returns>
        public string sendAndRecvBridge(string msg, bool receive, int waitAfterRead = 0, string endChars = "")
        {
            Thread.Sleep(10);
            bridgeSemaphore.WaitOne();
            sendBridgeData(msg);

            string recvMsg;

            if (receive)
            {
                recvMsg = recvFromBridge(endChars);
                
                Trace.WriteLine("Prij:'" + recvMsg + "'");
            }
            else
            {
                recvMsg = "";
            }

            try
            {
                if (waitAfterRead != 0)
                {
                    Thread.Sleep(waitAfterRead);
                }

                bridgeSemaphore.Release();
            }
            catch (SemaphoreFullException) { }

            return recvMsg;
        }

    }
}
