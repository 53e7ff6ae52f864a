using System.Windows;

namespace EvvoDor {
    /// <summary>
    /// Interakční logika pro App.xaml
    /// </summary>
    public partial class App : System.Windows.Application {
    }
}
