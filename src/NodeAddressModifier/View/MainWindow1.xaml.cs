/*
 * Main window whose behaviour comes from BaseWindow; its own code only opens a clicked hyperlink's
 * target.
 */
using ElectronicAssyApps.AddrDropSetup.View;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace ElectronicAssyApps.NodeAddressModifier.View
{
    /// <summary>
    /// Interaction logic for MainWindow1.xaml
    /// </summary>
    public partial class MainWindow1 : BaseWindow
    {
        public MainWindow1()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URI is handed to the system shell, which opens it with the default handler for
            // its scheme.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled tells WPF not to navigate any further.
            e.Handled = true;
        }
    }
}
