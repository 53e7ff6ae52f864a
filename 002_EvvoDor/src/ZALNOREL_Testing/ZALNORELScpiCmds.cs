using System;
using System.Linq;

namespace ZALNOREL_Testing
{
    /// <summary>
    /// Class with functions for creating scpi cmds for ZALNOREL which then communicates
    /// with UUT.
    /// </summary>
    public class ZALNORELScpiCmds : ScpiCmds
    {

        public ZALNORELScpiCmds(ZALNORELControl zalnorelCtrl) : base(zalnorelCtrl)
        {

        }
        
        /// <summary>
        /// Prepare scpi cmd for enabling uart bridge.
        /// </summary>
        /// <param name="baudrate">Baudrate of uart.</param>
        /// <param name="stopBits">Number of stop bits.</param>
        /// <param name="parity">Parity config.</param>
        public void scpiEnableUartBridge(string baudrate, string stopBits, string parity)
        {
            // Parameters are joined as given, with no check, so the caller must pass values in the
            // format the device accepts.
            string cmd = "BRIDge:USART:CONF 1," + baudrate + "," + stopBits + "," + parity;
            zalnorelCtrl.sendAndRecvScpi(cmd, false, 0);
        }

        /// <summary>
        /// Prepare scpi cmd for enabling spi bridge.
        /// </summary>
        /// <param name="baudrate">Baudrate of spi bus.</param>
        public void scpiEnableSpiBridge(string baudrate)
        {
            string cmd = "BRIDge:SPI:CONF 1," + baudrate;

            zalnorelCtrl.sendAndRecvScpi(cmd, false, 0);
        }

        /// <summary>
        /// Prepare scpi cmd for disabling uart bridge.
        /// </summary>
        public void scpiDisableUartBridge()
        {
            string cmd = "BRIDge:USART:CONF 0";

            zalnorelCtrl.sendAndRecvScpi(cmd, false, 0);
        }

        /// <summary>
        /// Prepare scpi cmd for receive INx event and then send request to ZALNOREL
        /// which replies with received event.
        /// </summary>
        /// <returns>Recv answer from ZALNOREL.</returns>
        public string scpiGetCatchEventTime()
        {
            string cmd = "SIGnal:IN:DATA?";

            return zalnorelCtrl.sendAndRecvScpi(cmd, true, 0);
        }

        /// <summary>
        /// Prepare cmd for disabling enable external event input.
        /// </summary>
        /// <param name="inX">Number of in (1 or 2).</param>
        public void scpiCatchEventDisable(int inX)
        {
            string cmd = "";

            switch (inX)
            {
                case 1:
                    cmd = "SIGnal:IN1:DISable";
                    break;
                case 2:
                    cmd = "SIGnal:IN2:DISable";
                    break;
                default:
                    throw new ArgumentException();
            }

            zalnorelCtrl.sendAndRecvScpi(cmd, false, 0);
        }

        /// <summary>
        /// Prepare scpi cmd for enabling external event input on specified IN input.
        /// </summary>
        /// <param name="inX">Number of IN input (1 or 2).</param>
        /// <param name="edge">String specifying on which edge should trigger occur.</param>
        /// <param name="single">If true, only one event will be catched, else periodically.</param>
        public void scpiCatchEventInit(int inX, string edge, bool single)
        {
            string cmd = "";

            switch (inX)
            {
                case 1:
                    cmd = "SIGnal:IN1:EVENt ";
                    break;
                case 2:
                    cmd = "SIGnal:IN2:EVENt ";
                    break;
                default:
                    throw new ArgumentException();
            }

            cmd += edge;
            cmd += "," + (single ? "1" : "0");


            // The status registers are set and the event status register is read (clearing it per
            // the usual *ESR? behaviour) before the input event is armed; the reply is not used.
            zalnorelCtrl.sendAndRecvScpi("*SRE 32", false, 0);
            zalnorelCtrl.sendAndRecvScpi("*ESE 2", false, 0);
            zalnorelCtrl.sendAndRecvScpi("*ESR?", true, 0);

            zalnorelCtrl.sendAndRecvScpi(cmd, false, 0);
        }

        /// <summary>
        /// Prepare scpi cmd for deactivating output.
        /// </summary>
        /// <param name="outX">Number of OUT (1 or 2)</param>
        public void scpiDeactivateOut(int outX)
        {
            string cmd = "";

            switch (outX)
            {
                case 1:
                    cmd = "SIGnal:OUT1:DISable";
                    break;
                case 2:
                    cmd = "SIGnal:OUT2:DISable";
                    break;
                default:
                    throw new ArgumentException();
            }

            zalnorelCtrl.sendAndRecvScpi(cmd, false, 0);
        }

        /// <summary>
        /// Prepare scpi cmd for out1: generate PPS, IRIG-B or EVENT on out1.
        /// </summary>
        /// <param name="signal">PPS, IRIG-B, EVENT.</param>
        /// <param name="type">Type of input for PPS. Level or edge</param>
        /// <param name="slope">Active level or edge depending on type.</param>
        /// <param name="time">Time when event occurs.
        /// </param>
        public void scpiGenEventOut1(string signal, string type, string slope, string time)
        {
            string cmd = "SIGnal:OUT1:";

            switch (signal)
            {
                case "PPS":
                    {
                        cmd += "PPS:ENABLe";
                        break;
                    }
                case "IRIG-B":
                    {
                        cmd += "IRIGB:ENABLe";
                        break;
                    }
                case "EVENT":
                    {
                        cmd += "EVENt ";
                        // time must hold a comma, as in "12,5"; without one, times[1] throws
                        // IndexOutOfRangeException. The part after the comma is a fraction of a
                        // second.
                        string[] times = time.Split(',');
                        cmd += times[0] + ",";

                        if (times[1] == "")
                        {
                            cmd += "0";
                        }
                        else
                        {
                            // The fraction is rebuilt with a point and parsed with the invariant
                            // culture, so "0.5" times 1e9 gives 500000000 ns in any culture.
                            double ns = Convert.ToDouble("0." + times[1], System.Globalization.CultureInfo.InvariantCulture);
                            ns *= 1000 * 1000 * 1000;
                            // The double is appended with the current culture's formatting, so
                            // large or fractional values may not print as a plain integer.
                            cmd += ns;
                        }

                        cmd += "," + type + "," + slope;

                        break;
                    }
                default:
                    {
                        throw new ArgumentException();
                    }
            }


            zalnorelCtrl.sendAndRecvScpi(cmd, false, 0);
        }

        /// <summary>
        /// Prepare scpi cmd for out2: generate PPS, EVENT on out2.
        /// </summary>
        /// <param name="signal">PPS, EVENT.</param>
        /// <param name="type">Type of input for PPS. Level or edge</param>
        /// <param name="slope">Active level or edge depending on type.</param>
        /// <param name="time">Time when event occurs.
        /// </param>
        public void scpiGenEventOut2(string signal, string type, string slope, string time, bool periodically, string period)
        {
            string cmd = "SIGnal:OUT2:";

            switch (signal)
            {
                case "PPS":
                    // PPS on OUT2 is emulated as a periodic event with a period of 1000000000 ns,
                    // one second.
                    cmd += "EVENt 0,0,edge,positive,1,1000000000";
                    break;
                case "EVENT":
                    cmd += "EVENt ";
                    string[] times = time.Split(',');
                    cmd += times[0] + ",";
                    if (times.Length < 2 || times[1] == "")
                    {
                        cmd += "0";
                    }
                    else
                    {
                        double ns = System.Convert.ToDouble("0." + times[1], System.Globalization.CultureInfo.InvariantCulture);
                        ns *= 1000 * 1000 * 1000;
                        cmd += ns;
                    }

                    cmd += "," + type + "," + slope;
                    cmd += "," + (periodically ? "1" : "0");
                    // period is appended as given and, like the example, is expected in
                    // nanoseconds.
                    cmd += "," + period; //"SIGnal:OUT2:EVENt 0,5000000,edge,positive, 0, 500000000"

                    break;
                default:
                    throw new ArgumentException();
            }


            zalnorelCtrl.sendAndRecvScpi(cmd, false, 0);
        }

        /// <summary>
        /// Parse the array of string with bridge settings into the array with just
        /// settings values and return this array.
        /// </summary>
        /// <param name="msg">Array of string with bridge settings and parameters.</param>
        /// <returns>Array with bridge settings and parameters.</returns>
        private string[] parseBridgeSettings(string msg)
        {
            // Labels and all spaces are removed before splitting, so "Enabled: 1, Baudrate: 9600"
            // gives ["1","9600"].
            string[] strToRm = { "Enabled:", "Baudrate:", "Stop bits:", "Parity:", " ", "\r\n" };

            foreach (string str in strToRm)
            {
                msg = msg.Replace(str, "");
            }

            return msg.Split(',');
        }

        /// <summary>
        /// Get spi configuration from remote ZALNOREL.
        /// </summary>
        /// <returns>Array with spi configuration and parameters.</returns>
        public string[] scpiGetSpiSettings()
        {
            string recv = zalnorelCtrl.sendAndRecvScpi("BRIDge:SPI:CONF?", true, 0);

            return parseBridgeSettings(recv);
        }

        /// <summary>
        /// Get uart configuration from remote ZALNOREL.
        /// </summary>
        /// <returns>Array with uart configuration and parameters.</returns>
        public string[] scpiGetUartSettings()
        {
            string recv = zalnorelCtrl.sendAndRecvScpi("BRIDge:USART:CONF?", true, 0);

            return parseBridgeSettings(recv);
        }

        /// <summary>
        /// Get system time from current time of a ZALNOREL.
        /// </summary>
        /// <returns>String with system time.</returns>
        public string scpiGetSystemTime()
        {
            return cleanRetScpiMsg(zalnorelCtrl.sendAndRecvScpi("TIME:VALue?", true, 0));
        }

        /// <summary>
        /// Get a sync status from ZALNOREL.
        /// </summary>
        /// <returns>String true or false.</returns>
        public string scpiGetSyncState()
        {
            return cleanRetScpiMsg(zalnorelCtrl.sendAndRecvScpi("TIME:SYNChronized?", true, 0));
        }
        
        /// <summary>
        /// Get default gateway from ethernet configuration of ZALNOREL.
        /// </summary>
        /// <returns>String with gw.</returns>
        public string scpiGetGW()
        {
            return cleanRetScpiMsg(zalnorelCtrl.sendAndRecvScpi("LAN:GATEway?", true, 0));
        }

        /// <summary>
        /// Get netmask from ethernet configuration of ZALNOREL.
        /// </summary>
        /// <returns>String with netmask.</returns>
        public string scpiGetNetmask()
        {
            return cleanRetScpiMsg(zalnorelCtrl.sendAndRecvScpi("LAN:NETMask?", true, 0));
        }

        /// <summary>
        /// Prepate scpi cmd for setting the ethernet setting on remote ZALNOREL.
        /// </summary>
        /// <param name="ipAdd">New ip address.</param>
        /// <param name="gateWay">New default gateway.</param>
        /// <param name="netMask">New netmask.</param>
        public void setEthernetSettings(string ipAdd, string gateWay, string netMask)
        {
            // The gateway and IP are set before the netmask. Each setter holds the lock 200 ms
            // after sending, giving the device time to apply the change.
            setGateWay(gateWay);
            setIpAdd(ipAdd);
            setNetMask(netMask);
        }

        /// <summary>
        /// Prepate scpi cmd for setting the default gateway on remote ZALNOREL.
        /// </summary>
        /// <param name="gateWay">New default gateway.</param>
        public void setGateWay(string gateWay)
        {
            string cmd = "LAN:GATEway";
            cmd += " " + createEthAddForScpi(gateWay);
            
            zalnorelCtrl.sendAndRecvScpi(cmd, false, 200);
        }

        /// <summary>
        /// Prepate scpi cmd for setting the ip address on remote ZALNOREL.
        /// </summary>
        /// <param name="ipAdd">New ip address.</param>
        public void setIpAdd(string ipAdd)
        {

            string cmd = "LAN:IPaddress";
            cmd += " " + createEthAddForScpi(ipAdd);

            zalnorelCtrl.sendAndRecvScpi(cmd, false, 200);
        }

        /// <summary>
        /// Prepate scpi cmd for setting the netmask on remote ZALNOREL.
        /// </summary>
        /// <param name="netMask">New netmask.</param>
        public void setNetMask(string netMask)
        {
            string cmd = "LAN:NETMask";
            cmd += " " + createEthAddForScpi(netMask);

            zalnorelCtrl.sendAndRecvScpi(cmd, false, 200);
        }

        /// <summary>
        /// Prepate scpi cmd for setting the default values of ZALNOREL.
        /// </summary>
        public void defaultSettings()
        {
            zalnorelCtrl.sendAndRecvScpi("*rst", false, 0);
        }

        /// <summary>
        /// Replaces dots in eth addresses by comma to be valid for scpi cmds.
        /// </summary>
        /// <param name="add">Address with dots.</param>
        /// <returns>Address with comma.</returns>
        private string createEthAddForScpi(string add)
        {
            string addClean = add.Replace(" ", "");
            string[] arrayAdd = addClean.Split('.');

            String retAdd = arrayAdd[0];

            for (int i = 1; i < arrayAdd.Length; i++)
            {
                retAdd += "," + arrayAdd[i];
            }

            return retAdd;
        }
    }
}
