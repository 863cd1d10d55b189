/*
 * Opens MainWindow1 when the application starts, and gives the whole program one shared NLog
 * logger, fetched under the name "*", through the static Log property.
 */
using NLog;
using System.Windows;

namespace ElectronicAssyApps.NodeAddressModifier
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static Logger _logger = NLog.LogManager.GetLogger("*");
        public static Logger Log { get { return _logger; } }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var window = new View.MainWindow1();
            window.Show();
        }
    }
}
