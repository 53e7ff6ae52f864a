/*
 * User control for the device's serial bridge: it picks UART settings, configures the bridge over
 * SCPI, opens the bridge data socket and shows sent and received text. The combo lists filled in
 * the constructor are matched by index in two places. setUartOptions turns device strings into
 * selections, and connBridgeButton_Click turns selections back into command strings, so all three
 * must keep the same order. Received text arrives from the ScpiCtrl bridge reader through the
 * dispatcher into addReceivedText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Net.Sockets;


namespace WpfApplication1
{
    public partial class tcpBridge : UserControl
    {
        /// <summary>
        /// True only while the bridge data socket is open; a failed connect leaves it false.
        /// </summary>
        private bool connected = false;
         
        public tcpBridge()
        {
            InitializeComponent();

            List<string> intf = new List<string>();
            intf.Add("UART");
            interfaceCombo.ItemsSource = intf;
            interfaceCombo.SelectedIndex = 0;

            List<string> stopBits = new List<string>();
            stopBits.Add("0.5");
            stopBits.Add("1");
            stopBits.Add("1.5");
            stopBits.Add("2");
            stopBitCombo.ItemsSource = stopBits;
            stopBitCombo.SelectedIndex = 0;

            List<string> parity = new List<string>();
            parity.Add("Žádná");
            parity.Add("Lichá");
            parity.Add("Sudá");
            parityCombo.ItemsSource = parity;
            // Index 1 maps to "ODD" in connBridgeButton_Click, so odd parity is the default.
            parityCombo.SelectedIndex = 1;

            disableBridgeOptions();
        }

        #region button_handlers

        private void interfaceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            disableBridgeOptions();
        }

        /// <summary>
        /// UART at index 0 is the only interface listed, and stop bits and parity are enabled for
        /// it only.
        /// </summary>
        private void disableBridgeOptions()
        {
            if((string)interfaceCombo.SelectedItem != "UART")
            {
                stopBitCombo.IsEnabled = false;
                parityCombo.IsEnabled = false;
            }
            else
            {
                stopBitCombo.IsEnabled = true;
                parityCombo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Called on the UI thread by the bridge reader through Dispatcher.Invoke; each chunk is
        /// appended as received, with no separators.
        /// </summary>
        public void addReceivedText(string text)
        {
            receivedTextBox.Text += text;
        }

        /* set options received from scpi connected  */

        public void setSpiOptions(string baudrate)
        {
            // Selects the first and only interface entry, UART, and the SPI baud rate goes into
            // the same speed box.
            interfaceCombo.SelectedIndex = 0;
            speedTextBox.Text = baudrate;
        }
        public void setUartOptions(string baudrate, string stopBits, string parity)
        {
            interfaceCombo.SelectedIndex = 0;
            speedTextBox.Text = baudrate;
            // Device strings must match the list entries exactly: "1.5" selects index 2, for
            // example, and any other value throws ArgumentException.
            switch (stopBits)
            {
                case "0.5":
                    stopBitCombo.SelectedIndex = 0;
                    break;
                case "1":
                    stopBitCombo.SelectedIndex = 1;
                    break;
                case "1.5":
                    stopBitCombo.SelectedIndex = 2;
                    break;
                case "2":
                    stopBitCombo.SelectedIndex = 3;
                    break;
                default:
                    throw new System.ArgumentException();
            }

            // "NONE", "ODD" and "EVEN" map to indices 0 to 2, the order of the parity list.
            switch (parity)
            {
                case "NONE":
                    parityCombo.SelectedIndex = 0;
                    break;
                case "ODD":
                    parityCombo.SelectedIndex = 1;
                    break;
                case "EVEN":
                    parityCombo.SelectedIndex = 2;
                    break;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Toggles the state only when the data socket opens. The port box is read first, then the
        /// bridge is configured on the device before the data socket opens.
        /// </summary>
        private void connBridgeButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)Application.Current.MainWindow).getScpi();
            if (connected)
            {
                scpi.closeConnBridge();
                connBridgeButton.Content = "Připojit";
                sendButton.IsEnabled = false;
            }
            else
            {
                string stopBits;
                switch (stopBitCombo.SelectedIndex)
                {
                    case 0:
                        stopBits = "0.5";
                        break;
                    case 1:
                        stopBits = "1";
                        break;
                    case 2:
                        stopBits = "1.5";
                        break;
                    case 3:
                        stopBits = "2";
                        break;
                    default:
                        throw new System.ArgumentException();
                }
                string parity;
                switch (parityCombo.SelectedIndex)
                {
                    case 0:
                        parity = "NONE";
                        break;
                    case 1:
                        parity = "ODD";
                        break;
                    case 2:
                        parity = "EVEN";
                        break;
                    default:
                        throw new System.ArgumentException();
                }
                int port;
                // A port that is not a number stops here, before any command reaches the device.
                if (!int.TryParse(portTcpBrTextBox.Text, out port))
                {
                    MessageBox.Show("Nepodařilo se připojit k zařízení");
                    return;
                }
                // Example: speed "115 200" with stop-bit index 1 and parity index 1 sends
                // "BRIDge:USART:CONF 1,115200,1,ODD"; spaces are removed from the speed only.
                scpi.scpiEnableUartBridge(
                    speedTextBox.Text.Replace(" ", ""), 
                    stopBits,
                    parity
                    );

                // The device has already received the bridge configuration when this socket fails,
                // and the control stays in the disconnected state.
                if (!scpi.connectToBridge(port))
                {
                    MessageBox.Show("Nepodařilo se připojit k zařízení");
                    return;
                }
                connBridgeButton.Content = "Odpojit";
                sendButton.IsEnabled = true;
            }
            connected = !connected;
        }

        /// <summary>
        /// Sends the text as typed with no terminator, echoes it into the sent box and clears the
        /// input box.
        /// </summary>
        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)Application.Current.MainWindow).getScpi();
            scpi.sendBridgeData(sendTextBox.Text);
            sendedTextBox.Text += sendTextBox.Text;
            sendTextBox.Text = "";
        }
        #endregion
    }
}
