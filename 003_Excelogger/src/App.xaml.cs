using System;
using System.Windows;

namespace Excelogger
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The culture of each Translation.LanguageName, in its order.
        /// </summary>
        public static readonly string[] Cultures = { "en", "fr", "es", "it", "de", "ja", "zh-CN" };

        /// <summary>
        /// Runs before the main window is made. The first argument may name the distributor:
        /// Prinorix, Omega or Pelbemex.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            OEM_Name name;
            if ((e.Args.Length > 0) && Enum.TryParse("OEM_" + e.Args[0], out name))
            {
                OEM.Instance.Set(name);
            }
            LanguageSetter.SetLanguage(Cultures[(int)Translation.Instance.CurrentLanguage]);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Excelogger.Properties.Settings.Default.Save();
        }
    }
}
