using System.Windows;
using System.Windows.Controls;


namespace WpfApplication1
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        public Settings()
        {
            InitializeComponent();
        }

        /*
         * Nastaví adresy pole po načtení nastavení z přístroje.
         */
        public void setEthernetSettings(string ipAdd, string gateway, string netmask)
        {
            // Fills the masked boxes with the addresses read from the device, replacing anything
            // the user typed.
            ipAddTextBox.Text = ipAdd;
            gwAddTextBox.Text = gateway;
            netMaskAddTextBox.Text = netmask;
        }

        /*
         * Nastaví ethernet na nové adresy po stisknutí tlačítka.
         */
        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            // Requires the application's main window to be a MainWindow; any other type fails this
            // cast.
            ScpiCtrl scpi = ((MainWindow)System.Windows.Application.Current.MainWindow).getScpi();
            // Sends the boxes' text exactly as displayed, with no validation here.
            scpi.setEthernetSettings(ipAddTextBox.Text, gwAddTextBox.Text, netMaskAddTextBox.Text);
            
        }

        /*
         * Nastaví do přístroje defaultní nastavení ethernetu.
         */
        private void defaultButton_Click(object sender, RoutedEventArgs e)
        {
            ScpiCtrl scpi = ((MainWindow)System.Windows.Application.Current.MainWindow).getScpi();
            scpi.defaultSettings();
        }
    }
}
