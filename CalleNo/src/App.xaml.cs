using Microsoft.Win32;
using Syncfusion.Licensing;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using WinForms = System.Windows.Forms;

namespace CalleNo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Only the first command-line argument is kept, stored under "PassedArgument" for later
        /// lookup; with no arguments the property is never set.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Args is never null for a normal launch, so this guard only matters when OnStartup is
            // called directly.
            if (e.Args != null && e.Args.Length > 0)
                this.Properties["PassedArgument"] = e.Args[0];

            // Belangrijk: laat WPF zelf verder opstarten
            base.OnStartup(e);
        }
        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);
        /// <summary>
        /// Runs before OnStartup, so the file type is re-registered under the current user on every
        /// launch and always points at the running executable.
        /// </summary>
        public App()
        {
            // The license must be registered before any Syncfusion control is created.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            // Haal het pad naar je EXE op
            string exePath = Assembly.GetEntryAssembly().Location;

            // 1) Open-command registreren
            Registry.SetValue(
               @"HKEY_CURRENT_USER\Software\Classes\UtilitiesStitch\shell\open\command",
               null,
               $"\"{exePath}\" \"%1\""
            );

            // Extensiemapping:

            // 1) Onze nieuwe ProgID mappen
            Registry.SetValue(
              @"HKEY_CURRENT_USER\Software\Classes\.AqStitch",
              null,
              "UtilitiesStitch"
            );

            // 2) Eventueel ook kleine-letter-variant
            Registry.SetValue(
              @"HKEY_CURRENT_USER\Software\Classes\.aqstitch",
              null,
               "UtilitiesStitch"
            );

            // 3) Forceer Shell32 om het te refreshen
            SHChangeNotify(0x08000000 /*SHCNE_ASSOCCHANGED*/, 0x2000 /*SHCNF_FLUSHNOWAIT*/, IntPtr.Zero, IntPtr.Zero);
        }
    }

}
