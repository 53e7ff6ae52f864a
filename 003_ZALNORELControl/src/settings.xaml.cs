/*
 * Shows the device's Ethernet address, gateway and netmask, and sends edited values or a reset
 * request through the ScpiCtrl taken from MainWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace WpfApplication1
{
    /// <summary>
    /// Logique d'interaction pour settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        public Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only fills the text boxes; nothing is sent until editButton_Click runs.
        /// </summary>
        public void setEthernetSettings(string ipAdd, string gateway, string netmask)
        {
            this.ipAddTextBox.Text = ipAdd;
            gwAddTextBox.Text = gateway;
            netMaskAddTextBox.Text = netmask;
        }

        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)Application.Current.MainWindow).getScpi();
            // Sends the three text box values as typed, in the order address, gateway, netmask.
            scpi.setEthernetSettings(ipAddTextBox.Text, gwAddTextBox.Text, netMaskAddTextBox.Text);
        }


        private void defaultButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)Application.Current.MainWindow).getScpi();
            // The text boxes are not refreshed here; they change only when setEthernetSettings is
            // called.
            scpi.defaultSettings();
        }
    }
}
