using System;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;

namespace EvvoDor
{


    /// <summary>
    /// Class which contains methods for controlling ZALNOREL device measurement.
    /// </summary>
    public class ZALNORELControl
    {
        /// <summary>
        /// Read timeout in miliseconds.
        /// </summary>
        private const int READ_TIMEOUT = 600;


        /// <summary>
        /// Connecting timeout in miliseconds.
        /// </summary>
        private const int CONNECTION_TIMEOUT = 1000;



        /// <summary>
        /// Port for ScpiCmds.
        /// </summary>
        private int scpiPort;

        /// <summary>
        /// Port for VmetScpiCmds.
        /// </summary>
        private int bridgePort;


        /// <summary>
        /// ZALNOREL device IP address
        /// </summary>
        private string ipAdd;


        /// <summary>
        /// TCP network stream for communication with ScpiCmds.
        /// </summary>
        NetworkStream scpiStream;

        /// <summary>
        /// TCP client for communication with ScpiCmds
        /// </summary>
        TcpClient scpiClient;

        /// <summary>
        /// TCP network stream for communication with VmetScpiCmds.
        /// </summary>
        NetworkStream bridgeStream;

        /// <summary>
        /// TCP client for communication with VmetScpiCmds.
        /// </summary>
        TcpClient bridgeClient;


        /// <summary>
        /// Semaphore for sending commands to ZALNOREL SCPI command server.
        /// </summary>
        private Semaphore scpiSemaphore;

        /// <summary>
        /// Semaphore for sending commands to V-metr bridge.
        /// </summary>
        private Semaphore bridgeSemaphore;


        /// <summary>
        /// Konstruktor tridy pripojeni
        /// </summary>
        /// <param name="scpiPort">Cislo portu ScpiCmds</param>
        /// <param name="ipAdd">IP adresa ZALNOREL modulu</param>
        /// <param name="bridgePort">Cislo portu pro TCP bridge</param>
        public ZALNORELControl(int scpiPort, string ipAdd, int bridgePort)
        {
            this.scpiPort = scpiPort;
            this.ipAdd = ipAdd;
            this.bridgePort = bridgePort;
        }

        /// <summary>
        ///  Metoda nastavuje pripojeni k medule ZALNOREL.
        /// </summary>
        /// <returns>Vraci true pokud se podari spojit, nebo false v pripade ze nenavaze spojeni.</returns>
        public bool open()
        {

            // Each connection has its own semaphore, made anew on every open.
            scpiSemaphore = new Semaphore(1, 1);

            // Try to connect
            try
            {
                // The constructor connects synchronously; CONNECTION_TIMEOUT is never applied, so
                // an unreachable host waits for the operating system's connect timeout.
                scpiClient = new TcpClient(ipAdd, scpiPort);
                scpiStream = scpiClient.GetStream();
                scpiStream.ReadTimeout = READ_TIMEOUT;
                Thread.Sleep(10);
            }
            catch (SocketException )
            {
                // On failure the stream is still null here unless a previous open left one behind,
                // so this may close an older connection.
                if (scpiStream != null)
                    scpiStream.Close();

                if (scpiClient != null)
                    scpiClient.Close();
                Trace.WriteLine("Spojení nenavázáno");

                return false;
            }
            return true;
        }


        /// <summary>
        /// Method prepares SCPI command for sending to ScpiCmds. Message is
        /// terminated with line feed and carriage return (chr(10), chr(13))
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private byte[] prepareScpiCmd(string msg)
        {
            // Two placeholder characters make room for the terminator bytes written below.
            // Example: "TIME:VALue?;" becomes 14 bytes ending with 10, 13 (line feed first, then
            // carriage return).
            msg += "  "; //přidáme space pro vytvoření místa pro ukončení řádku
            byte[] msgByte = Encoding.ASCII.GetBytes(msg);
            msgByte[msgByte.Length - 2] = 10;
            msgByte[msgByte.Length - 1] = 13;
            return msgByte;
        }


        /// <summary>
        /// Metoda odesila data do platformy, data jsou předem převedena na ASCII kódování.
        /// </summary>
        /// <param name="cmd">Zprava kterou chceme odeslat, bude ukoncena znakem ';'.</param>
        private void sendScpiCmd(string cmd)
        {

            // Every SCPI command is sent with ';' appended before the line terminator.
            cmd += ";";

            try
            {
                
                byte[] sendByte = prepareScpiCmd(cmd);
                scpiStream.Write(sendByte, 0, sendByte.Length);
                Trace.WriteLine("Odeslano:" + cmd);
            }
            catch (SocketException)
            {
                close();
                Trace.WriteLine("Spojení ztraceno1");
                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }
            catch (IOException)
            {
                close();
                Trace.WriteLine("Spojení ztraceno2");
                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }
        }

        /// <summary>
        /// Metoda prijma data z platformy. Data jsou predtim prevedena na ASCII kodovani.
        /// </summary>
        /// <returns>Vraci zpravu v podobe stringu.</returns>
        private string recvFromScpi()
        {
            string response = "";
            try
            {
                do
                {
                    string recData;
                    // Reads ten bytes at a time until the accumulated text ends with "\r\n"; a
                    // read timeout (READ_TIMEOUT, 600 ms) surfaces as IOException and ends the
                    // loop with whatever arrived so far.
                    var responseData = new byte[10];
                    try
                    {
                        // A read returning 0 bytes means the peer closed the connection.
                        int bytes = scpiStream.Read(responseData, 0, responseData.Length);
                        if (bytes == 0)
                            throw new SocketException((int)SocketError.ConnectionReset);

                        recData = Encoding.ASCII.GetString(responseData, 0, bytes);
                        response += recData;
                    }
                    catch (IOException ex)
                    {
                        Trace.WriteLine(ex.Message);
                        break;
                    }

                } while (!response.EndsWith("\r\n"));

                Trace.WriteLine("Prijato:" + response);
                // Empty replies are only logged; callers still receive them as they are.
                if (response == " \r\n" || response == "\r\n")
                {
                    Trace.WriteLine("Prijato--:" + response);
                }
            }
            catch (SocketException)
            {
                close();
                Trace.WriteLine("Spojení ztraceno3");
                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }

            return response;
        }

        /// <summary>
        /// Metoda ukonci spojeni.
        /// </summary>
        public void close()
        {
            try
            {
                // Disposing the semaphore means sendAndRecvScpi cannot be used again until open()
                // creates a new one.
                scpiSemaphore.Dispose();
            }
            catch (SemaphoreFullException)
            {

            }
            if (scpiStream != null)
                scpiStream.Close();

            if (scpiClient != null)
                scpiClient.Close();

        }
        


        /// <summary>
        /// Function sends command to ScpiCmds and recives answer if 
        /// requested. One caller thread at a time
        /// </summary>
        /// <param name="cmd">SCPI command to send to ScpiCmds</param>
        /// <param name="receive">If true recived string is returned</param>
        /// <param name="waitAfterRead">Time in miliseconds to wait after recieved data before releasing semaphore</param>
        /// <returns></returns>
        public string sendAndRecvScpi(string cmd, bool receive, int waitAfterRead = 0)
        {
            // Short pause before taking the semaphore, keeping back-to-back commands at least 10
            // ms apart.
            Thread.Sleep(10);
            scpiSemaphore.WaitOne();
            sendScpiCmd(cmd);
            string response;

            // If sending throws, the semaphore is never released here; the connection is already
            // closed by then.
            if (receive)
            {
                response = recvFromScpi();
                Trace.WriteLine("Prij:'"+response+"'");
            }
            else
               response="";
            try
            {
                // The wait happens while the semaphore is still held, so no other command reaches
                // the device during it (setters use 200 ms).
                if (waitAfterRead != 0)
                    Thread.Sleep(waitAfterRead);

                scpiSemaphore.Release();
            }
            catch (SemaphoreFullException)
            {

            }
            return response;
        }


        /// <summary>
        /// Function sends messages to V-metr bridge. Message must be in binary format,
        /// it is not wraped in "\n" character.
        /// </summary>
        /// <param name="message">Binary message to be sent</param>
        public void sendBridgeData(string message)
        {
            try
            {
                // The message is sent exactly as given, with no terminator or ';' added; callers
                // supply their own "\n" endings.
                byte[] sendByte = Encoding.ASCII.GetBytes(message);
                bridgeStream.Write(sendByte, 0, sendByte.Length);
            }
            catch (SocketException)
            {
                closeConnBridge();
                Trace.WriteLine("Spojení ztraceno4");
                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }
            catch (IOException)
            {
                closeConnBridge();
                Trace.WriteLine("Spojení ztraceno5");
                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }
        }


        /// <summary>
        /// Function recives text data from V-metr bridge. 
        /// </summary>
        /// <param name="endChars">Line end of the message; if empty, a single read is done</param>
        /// <returns></returns>
        private string recvFromBridge(string endChars="")
        {
            string response = "";
            try
            {
                do
                {
                    string recData;
                    // With empty endChars, one read of up to 500 bytes is returned; otherwise
                    // reads repeat until endChars ends the text. A read of 0 bytes means the
                    // peer closed the connection.
                    var responseData = new byte[500];
                    try
                    {
                        int bytes = bridgeStream.Read(responseData, 0, responseData.Length);
                        if (bytes == 0)
                            throw new SocketException((int)SocketError.ConnectionReset);

                        recData = Encoding.ASCII.GetString(responseData, 0, bytes);
                        response += recData;

                    }
                    catch (IOException ex)
                    {
                        Trace.WriteLine(ex.Message);
                        break;
                    }


                } while (endChars != "" && !response.EndsWith(endChars) && response != "");
  
            }
            catch (SocketException)
            {
                closeConnBridge();
                Trace.WriteLine("Spojení ztraceno5");
                throw new ZALNORELControlConnectionException("Spojení ztraceno");
            }
       
            return response;
        }

        /// <summary>
        /// Function connect to V-metr bridge. The bridge has its own connection and semaphore.
        /// </summary>
        /// <returns>True if connection was successful.</returns>
        public bool connectToBridge()
        {
            // Separate semaphore for the bridge, so bridge and SCPI traffic never block each
            // other.
            bridgeSemaphore = new Semaphore(1, 1);

            // Try to connect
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
                    bridgeStream.Close();

                if (bridgeClient != null)
                    bridgeClient.Close();
                Trace.WriteLine("Spojení k TCP mostu nenavázáno");

                return false;
            }
            return true;
        }


        /// <summary>
        ///  Function closes V-metr bridge conenction. It does not close ZALNORELControl connection
        /// </summary>
        public void closeConnBridge()
        {
            try
            {
                // Disposing the semaphore means sendAndRecvBridge cannot be used again until
                // connectToBridge runs again.
                bridgeSemaphore.Dispose();
            }
            catch (SemaphoreFullException)
            {

            }
            if (bridgeStream != null)
                bridgeStream.Close();

            if (bridgeClient != null)
                bridgeClient.Close();
        }


        /// <summary>
        /// Function sends requested messages to V-metr module and recives answer if requested.
        /// Only one thread at a time.
        /// </summary>
        /// <param name="msg">Mesage in format suitable for V-metr module.</param>
        /// <param name="receive">If true recived answer is returned.</param>
        /// <param name="waitAfterRead">Time in miliseconds to wait after recieved data before releasing semaphore</param>
        /// <param name="endChars">Line end character for reciving text message.</param>
        /// <returns></returns>
        public string sendAndRecvBridge(string msg, bool receive, int waitAfterRead = 0, string endChars = "")
        {
            Thread.Sleep(10);
            // One bridge exchange at a time; the reply is read before the next caller may send.
            bridgeSemaphore.WaitOne();

            sendBridgeData(msg);

            string response;
            if (receive)
            {
                response = recvFromBridge(endChars);
                Trace.WriteLine("Prij:'" + response + "'");
            }
            else
                response="";

            try
            {
                if (waitAfterRead != 0)
                    Thread.Sleep(waitAfterRead);

                bridgeSemaphore.Release();
            }
            catch (SemaphoreFullException)
            {

            }
            return response;
        }

    }
}
