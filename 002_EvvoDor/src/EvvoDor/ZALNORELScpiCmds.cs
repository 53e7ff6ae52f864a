using System;
using System.Windows;

namespace EvvoDor
{
    public class ZALNORELScpiCmds : ScpiCmds
    {


        public ZALNORELScpiCmds(ZALNORELControl zalnorelCtrl) : base(zalnorelCtrl)
        {
        }





        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz pro aktivaci UART brigde.
        /// </summary>
        /// <param name="baudrate">Prenosova rychlost.</param>
        /// <param name="stopBits">Stop bity.</param>
        /// <param name="parity">Pariota.</param>
        public void scpiEnableUartBridge(string baudrate, string stopBits, string parity)
        {

            zalnorelCtrl.sendAndRecvScpi("BRIDge:USART:CONF 1," + baudrate + "," + stopBits + "," + parity, false);




        }

        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz pro aktivaci SPI bridge.
        /// </summary>
        /// <param name="baudrate">Prenosova rychlost.</param>
        public void scpiEnableSpiBridge(string baudrate)
        {

            zalnorelCtrl.sendAndRecvScpi("BRIDge:SPI:CONF 1," + baudrate, false);




        }

        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz pro deaktivaci bridge.
        /// </summary>
        public void scpiDisableUartBridge()
        {
            zalnorelCtrl.sendAndRecvScpi("BRIDge:USART:CONF 0", false);
        }



        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz pro ziskani casu nastupu externi udalosti.
        /// Ceka na udalost podle predem nastavene inicializace nastupu udalosti - SIGnal:IN.
        /// </summary>
        /// <returns>Vraci cas nastupu externi udalosti.</returns>
        public string scpiGetCatchEventTime()
        {
            string cmd = "SIGnal:IN:DATA?";
            return zalnorelCtrl.sendAndRecvScpi(cmd, true);
        }

        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz k deaktivaci cykliku zachytu externi udalosti IN.
        /// </summary>
        /// <param name="inX">Cislo IN konektoru.</param>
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
            zalnorelCtrl.sendAndRecvScpi(cmd, false);
        }

        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz k inicializaci mereni nastupu
        /// externi udalosti.
        /// </summary>
        /// <param name="inX">Cislo IN konektoru.</param>
        /// <param name="edge">Nastup nabezne hrany.</param>
        /// <param name="single">Pokud true probehne zachyt udalosti pouze jednou.</param>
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
            // Example: inX 1, edge "rising", single true gives "SIGnal:IN1:EVENt rising,1".
            cmd += "," + (single ? '1' : '0');

            // Status registers are set up and the event status register is read (which clears it)
            // before the event is armed, so stale status does not look like a new event.
            zalnorelCtrl.sendAndRecvScpi("*SRE 32", false);
            zalnorelCtrl.sendAndRecvScpi("*ESE 2", false);
            zalnorelCtrl.sendAndRecvScpi("*ESR?", true);
            zalnorelCtrl.sendAndRecvScpi(cmd, false);

            
        }

        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz k deaktivaci/ukonceni generovani na konektoru OUTx.
        /// </summary>
        /// <param name="outX">Cislo OUTx konektoru.</param>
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
            zalnorelCtrl.sendAndRecvScpi(cmd, false);
        }



        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz k programovani generovani na konektoru OUT1.
        /// </summary>
        /// <param name="signal">Jaky typ signalu se bude generovat.</param>
        /// <param name="type">Generovani pouze jedne udalosti, nebo do nekonecna.</param>
        /// <param name="slope">Nastup udalosti - uzka nebo nastup pulzu - sirka.</param>
        /// <param name="time">Cas udalosti.</param>
        public void scpiGenEventOut1(string signal, string type, string slope, string time)
        {
            string cmd = "SIGnal:OUT1:";
            switch (signal)
            {
                case "PPS":
                    cmd += "PPS:ENABLe";
                    break;
                case "IRIG-B":
                    cmd += "IRIGB:ENABLe";
                    break;
                case "EVENT":
                    cmd += "EVENt ";
                    // time must contain a comma; the part after it is a fractional second turned
                    // into nanoseconds. An input without a comma throws IndexOutOfRangeException.
                    var datetime = time.Split(',');
                    cmd += datetime[0] + ",";
                    if (datetime[1] == "")
                        cmd += "0";
                    else
                    {
                        // "0." is prepended and parsed with the invariant culture, whatever the
                        // user's culture. Example: fraction "5" gives 0.5 s, which becomes
                        // 500000000.
                        double ns = System.Convert.ToDouble("0." + datetime[1], System.Globalization.CultureInfo.InvariantCulture);
                        ns *= 1000000000;
                        cmd += ns;
                    }
                    cmd += "," + type + "," + slope;
                    break;
                default:
                    throw new ArgumentException();
            }
            zalnorelCtrl.sendAndRecvScpi(cmd, false);

            
        }

        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz k programovani generovani na konektoru OUT2.
        /// </summary>
        /// <param name="signal">Jaky typ signalu se bude generovat.</param>
        /// <param name="type">Generovani pouze jedne udalosti, nebo do nekonecna.</param>
        /// <param name="slope">Nastup udalosti - uzka nebo nastup pulzu - sirka.</param>
        /// <param name="time">Cas udalosti.</param>
        public void scpiGenEventOut2(string signal, string type, string slope, string time, bool periodically, string period)
        {
            string cmd = "SIGnal:OUT2:";
            switch (signal)
            {
                case "PPS":
                    // PPS on OUT2 is produced as a periodic edge event with a period of 1000000000
                    // ns, that is one second.
                    cmd += "EVENt 0,0,edge,positive,1,1000000000";
                    break;
                case "EVENT":
                    cmd += "EVENt ";
                    var datetime = time.Split(',');
                    cmd += datetime[0] + ",";
                    if (datetime.Length < 2 || datetime[1] == "")
                        cmd += "0";
                    else
                    {
                        double ns = System.Convert.ToDouble("0." + datetime[1], System.Globalization.CultureInfo.InvariantCulture);
                        ns *= 1000000000;
                        cmd += ns;
                    }
                    cmd += "," + type + "," + slope;
                    // Example tail: periodically true, period "1000" appends ",1,1000".
                    cmd += "," + (periodically ? '1':'0') + "," + period;
                    break;
                default:
                    throw new ArgumentException();
            }
            zalnorelCtrl.sendAndRecvScpi(cmd, false);

        }


        /// <summary>
        /// Metoda zajistuje zpracovani dat o nastaveni brigde pro komunikaci.
        /// </summary>
        /// <param name="msg">Data obsahujici nastaveni bridge.</param>
        /// <returns>Vraci pole stringu s nastavenim SPI/UART bruidge</returns>
        private string[] parseBridgeSettings(string msg)
        {
            // Labels, spaces and the line end are removed so that only the comma-separated values
            // remain, in the order the device sends them.
            string[] replaceStrs = { "Enabled:", "Baudrate:", "Stop bits:", "Parity:", " ", "\r\n"};
            foreach(string str in replaceStrs)
                msg = msg.Replace(str, "");

            //zpracovani nastaveni bridge
            string[] settings = msg.Split(',');
            return settings;
        }


        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz k vraceni nastaveni SPI.
        /// </summary>
        /// <returns>Vraci pole stringu s nastavenim SPI bruidge</returns>
        public string[] scpiGetSpiSettings()
        {
            string response = zalnorelCtrl.sendAndRecvScpi("BRIDge:SPI:CONF?", true);
            return parseBridgeSettings(response);
        }

        /// <summary>
        /// Metoda zpsotredkuje SCPI prikaz k vraceni nastaveni UART.
        /// </summary>
        /// <returns>Vraci pole stringu s nastavenim UART bruidge</returns>
        public string[] scpiGetUartSettings()
        {
            string response = zalnorelCtrl.sendAndRecvScpi("BRIDge:USART:CONF?", true);
            return parseBridgeSettings(response);
        }

        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz pro vraceni casu na ZALNOREL.
        /// </summary>
        /// <returns>Vraci cas.</returns>
        public string scpiGetSystemTime()
        {
            return cleanRetScpiMsg(zalnorelCtrl.sendAndRecvScpi("TIME:VALue?", true));
        }

        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz te vrati synchronizaci ZALNOREL obr. karty.
        /// </summary>
        /// <returns>Vraci stav syncronizace na ZALNOREL.</returns>
        public string scpiGetSyncState()
        {
            return cleanRetScpiMsg(zalnorelCtrl.sendAndRecvScpi("TIME:SYNChronized?", true));
        }


        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz k vraceni defaultni brany.
        /// </summary>
        /// <returns></returns>
        public string scpiGetGW()
        {
            return cleanRetScpiMsg(zalnorelCtrl.sendAndRecvScpi("LAN:GATEway?", true));
            
        }

        /// <summary>
        /// Metoda zprostredkuje SCPI prikaz k vraceni site mask.
        /// </summary>
        /// <returns></returns>
        public string scpiGetNetmask()
        {
            return cleanRetScpiMsg(zalnorelCtrl.sendAndRecvScpi("LAN:NETMask?", true));

        }


        /// <summary>
        /// Metoda zprostredkuje nastaveni Ethernetu, IP adresy, brany a site masky.
        /// </summary>
        /// <param name="ipAdd">IP adresa.</param>
        /// <param name="gateWay">Default brana.</param>
        /// <param name="netMask">Sit mask.</param>
        public void setEthernetSettings(string ipAdd, string gateWay, string netMask)
        {
            // Each setter holds the connection 200 ms after sending, so the device has time to
            // apply one setting before the next arrives.
            setGateWay(gateWay);
            setIpAdd(ipAdd);
            setNetMask(netMask);
        }

        /// <summary>
        /// Metoda zajisuje zprostredkovani SCPI prikazu k nastaveni gateway na ZALNOREL.
        /// </summary>
        /// <param name="gateWay">Default brana.</param>
        public void setGateWay(string gateWay)
        {
            string cmd = "LAN:GATEway";
            cmd += " " + createEthAddForScpi(gateWay);
            zalnorelCtrl.sendAndRecvScpi(cmd, false, 200);
        }


        /// <summary>
        /// Metoda zprostredkuje nastaveni IP adresy na ZALNOREL.
        /// </summary>
        /// <param name="ipAdd">IP adresa.</param>
        public void setIpAdd(string ipAdd)
        {
            string cmd = "LAN:IPaddress";
            cmd += " " + createEthAddForScpi(ipAdd);
            zalnorelCtrl.sendAndRecvScpi(cmd, false, 200);
        }

        /// <summary>
        /// Metoda zprostredkuje nastaveni sit masky na ZALNOREL.
        /// </summary>
        /// <param name="netMask">Sit mask.</param>
        public void setNetMask(string netMask)
        {
            string cmd = "LAN:NETMask";
            cmd += " " + createEthAddForScpi(netMask);
            zalnorelCtrl.sendAndRecvScpi(cmd, false, 200);
        }

        /// <summary>
        /// Metoda zajistuje nastavení defaultnich hodnot na karte. Smazou se 
        /// nastavene IP adresy apod.
        /// </summary>
        public void defaultSettings()
        {
            // Resets the device to defaults, which also erases the stored network settings.
            zalnorelCtrl.sendAndRecvScpi("*rst", false);
        }

        /// <summary>
        /// Metoda zajisti vytvoreni ethernet adresy ve spravnem tvaru ('x,x,x,x')
        /// pro odeslani SCPI prikazu.
        /// </summary>
        /// <param name="add"></param>
        /// <returns></returns>
        private string createEthAddForScpi(string add)
        {
            // Odstraneni mezer
            string realAdd = add.Replace(" ", "");
            // Zpracovani jednotlivych adres
            string[] addSepar = realAdd.Split('.');
            string realAddStr = addSepar[0];

            for (int i = 1; i < addSepar.Length; i++)
            {
                realAddStr += "," + addSepar[i];
            }
            return realAddStr;
        }
    }



}
