/*
 * Drives a meter over the shared connection's bridge channel: the setup methods reset the meter
 * and arm an externally triggered measurement, and the fetch methods later read the stored
 * readings back. setBurstTriggerMeas sends two command batches and expects no reply. fetchData
 * reads until "\r\n" and strips it. fetchDataFromBurst splits that reply on commas.
 */
using System;
using System.Collections.Generic;

using System.Windows;

namespace EvvoDor
{
    public class VmetScpiCmds : ScpiCmds
    {
        private const string RET_TERMINATE_STRING = "\r\n";

        
        public VmetScpiCmds(ZALNORELControl zalnorelCtrl) : base(zalnorelCtrl)
        {
        }
        

        public void setSingleTriggerMeas( string measType = "VOLT:DC 10,MAX")
        {
            setBurstTriggerMeas(1, measType);
        }

        public void setBurstTriggerMeas(int trigCount = 10, string measType = "VOLT:DC 10,MAX")
        {
            string cmd = "";
            cmd += "*RST\n";
            cmd += "*CLS\n";
            cmd += "SYSTEM:REMOTE\n";
            // The first batch resets the meter and clears its status before anything is
            // configured.
            zalnorelCtrl.sendAndRecvBridge(cmd, false);

            cmd = "";
            cmd += "CONF:" + measType + "\n";
            cmd += "TRIG:SOUR EXT\n";
            cmd += "TRIG:DELAY 0\n";
            // Example: trigCount 10 sends "TRIG:COUNT 10", so INIT arms ten external triggers.
            cmd += "TRIG:COUNT " + Convert.ToString(trigCount) + "\n";
            cmd += "INIT\n";

            zalnorelCtrl.sendAndRecvBridge(cmd, false);

        }


        public string fetchData()
        {
            string cmd = "";
            cmd += "FETCH?\n";

            string retStr = zalnorelCtrl.sendAndRecvBridge(cmd, true, 0, RET_TERMINATE_STRING);
            return cleanRetScpiMsg(retStr);
            
        }

        public List<double> fetchDataFromBurst()
        {
            List<double> outList = new List<double>();
            string retStr = fetchData();
            // An empty reply splits into one empty item, which Parse rejects, so an empty list is
            // returned.
            string[] results = retStr.Split(',');
            try
            {
                foreach (string measStr in results)
                {
                    outList.Add(
                        Double.Parse(measStr,
                            System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture)
                        );

                }

            }
            catch (FormatException)
            {
                // One unparsable item discards the whole burst, including values already parsed.
                return new List<double>();
            }
            return outList;
        }

        
    }
}
