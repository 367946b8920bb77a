/*
 * Sets the UI language for the calling thread, both the managed culture and the native thread UI
 * language, and as the default for threads that set none.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Globalization;

namespace Excelogger
{
    public static class LanguageSetter
    {
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern ushort SetThreadUILanguage(ushort _languageId);

        public static void SetLanguage(String uiLanguage)
        {
            // An unknown culture name throws here, before anything has been changed.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(uiLanguage);
            SetThreadUILanguage((ushort)Thread.CurrentThread.CurrentUICulture.LCID);
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo(uiLanguage);
        }

    }
}
