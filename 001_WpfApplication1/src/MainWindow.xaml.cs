/*
 * Main window that connects to the device over SCPI and switches between the pre-connection and
 * connected views. A click on the connect button starts a worker thread, which builds a ScpiCtrl
 * from the text boxes on the UI thread and opens it on the worker thread. It then reads the
 * gateway, netmask and bridge settings back into the settings and bridge controls on the UI
 * thread. The getters hand the controller and child controls to ScpiCtrl and tcpBridge, whose
 * background threads fill the status labels through the two label setters.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Threading;


namespace WpfApplication1
{
    public partial class MainWindow : Window
    {
        private ScpiCtrl scpi;
        /// <summary>
        /// Tracks the button state, not the socket: it turns true as soon as an attempt starts, and
        /// connectThreadFunc sets it back if that attempt fails.
        /// </summary>
        private bool connected = false;
        private Thread connectThread;

        #region functions
        public MainWindow()
        {
            InitializeComponent();
        }

        public ScpiCtrl getScpi()
        {
            return scpi;
        }

        public tcpBridge getTcpBridge()
        {
            return tcpBridgeUC;
        }

        public Signals getSignals()
        {
            return signalsUC;
        }

        #endregion //functions

        #region button_handlers

            /// <summary>
            /// The worker reaches the UI only through Dispatcher.Invoke, and those calls cannot run
            /// until this handler returns, so the toggle at the end always happens before a failing
            /// worker toggles it back.
            /// </summary>
            private void connectBut_Click(object sender, RoutedEventArgs e)
            {
                if (!connected)
                {
                    connectThread = new Thread(connectThreadFunc);
                    connectThread.Start();
                    connectBut.Content = "Odpojit";
                }
                else
                {
                    // Stops a connection attempt that may still be running before the sockets and
                    // their threads are closed.
                    connectThread.Abort();
                    if (scpi != null)
                        scpi.closeAll();
                    beforeConnGrid.Visibility = Visibility.Visible;
                    afterConnGrid.Visibility = Visibility.Collapsed;
                    ipAddTextBox.Enabled = true;
                    mainTabControl.IsEnabled = false;
                    connectBut.Content = "Připojit";
                }
                connected = !connected;
            }


            /// <summary>
            /// Runs off the UI thread so the blocking TCP connect does not freeze the window. The
            /// WinForms text boxes are read on the UI thread; a port box that holds no number
            /// fails the connection.
            /// </summary>
            private void connectThreadFunc()
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        scpi = new ScpiCtrl(Convert.ToInt32(portScpiTextBox.Text), 
                                            cleanIpAdd(ipAddTextBox.Text), 
                                            Convert.ToInt32(portScpiSrqTextBox.Text));
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        scpi = null;
                    }
                });
			    if(scpi != null && scpi.open())
			    {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // These queries run inside the UI-thread Invoke, so the window is blocked
                        // while each waits for its reply.
                        string rawGW = scpi.scpiGetGW();
                        string rawMask = scpi.scpiGetNetmask();
                        settingsUC.setEthernetSettings(ipAddTextBox.Text,
                            createIpAddFromScpiRet(rawGW),
                            createIpAddFromScpiRet(rawMask));

                        string[] settingsFromSpi = scpi.scpiGetSpiSettings();
                        // Element 0 is the enabled flag from parseBridgeSettings. When SPI is not
                        // enabled, the UART settings are loaded instead, with baud rate, stop bits
                        // and parity at indices 1 to 3; setUartOptions throws ArgumentException
                        // for values outside its lists.
                        if (settingsFromSpi[0] == "1")
                        {
                            tcpBridgeUC.setSpiOptions(settingsFromSpi[1]);
                        }
                        else
                        {
                            settingsFromSpi = scpi.scpiGetUartSettings();
                            tcpBridgeUC.setUartOptions(
                                settingsFromSpi[1],
                                settingsFromSpi[2],
                                settingsFromSpi[3]
                                );
                        }

                        beforeConnGrid.Visibility = Visibility.Collapsed;
                        afterConnGrid.Visibility = Visibility.Visible;
                        ipAddTextBox.Enabled = false;
                        mainTabControl.IsEnabled = true;
                        signalsUC.clearAll();                
                    });
			    }
			    else
			    {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Undoes the toggle made by connectBut_Click, so the next click tries to
                        // connect again.
                        connected = !connected;
                        MessageBox.Show("Nepodařilo se připojit k zařízení");
                        connectBut.Content = "Připojit";
                    });
			    }
            }

            private void Window_Closed(object sender, EventArgs e)
            {
                if(scpi != null)
                {
                    scpi.closeAll();
                }
            }
        #endregion //button_handlers

        #region static methods

        public static string cleanIpAdd(string IpAdd)
        {
            return IpAdd.Replace(" ", string.Empty);
        }

        public static string createIpAddFromScpiRet(string IpAdd)
        {
            char[] ipDelimiters = { '.' };
            IpAdd = IpAdd.Replace("\r\n", "");
            string[] nums = IpAdd.Split(ipDelimiters); 
            string res = "";
            
            int ipNums = 0;

            foreach (string num in nums)
            {
                int len = num.Length;
                if (len == 1)
                {
                    res += "  " + num;
                }
                else if (len == 2)
                {
                    res += " " + num;
                }
                else
                {
                    res += num;
                }
                        
                if (ipNums < 3)
                    res += ".";
                ipNums++;
            }      

            return res;
        }

        public void sysTimeLabelSetText(string text)
        {
            sysTimeLabel.Content = text;
        }

        public void syncStateLabelSetText(string text)
        {
            syncStateLabel.Content = text;
        }
        #endregion
    }
}
