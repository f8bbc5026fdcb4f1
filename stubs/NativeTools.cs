// Stand-in for the phone's native side (the NativeTools plug-in): store links, a pretend phone's
// installed packages and the links it opens.
using System;
using System.Collections.Generic;

namespace Mimenia.SDK.Plugins
{
    public static class NativeTools
    {
        /// <summary>The pretend phone's installed packages: only the start's install command or a test fills it.</summary>
        public static readonly HashSet<string> installed = new HashSet<string>();
        public static string lastOpened;
        public static string IMEI = "000000000000000";
        public static string InstallerId = "com.android.vending";

        public static string BundleFromLink(string link)
        {
            var start = link.IndexOf("id=", StringComparison.Ordinal);
            return start < 0 ? string.Empty : link.Substring(start + 3).Split('&')[0];
        }

        public static bool CheckPackageAppIsPresent(string bundle, bool flag) => installed.Contains(bundle);

        public static void CheckPackageAppIsPresentFinalize() { }

        public static void OpenURL(string link) => Open(link, "opens " + link);

        /// <summary>Launches the game when installed, else opens its store page.</summary>
        public static void OpenAppLink(string link) =>
            Open(link, CheckPackageAppIsPresent(BundleFromLink(link), false) ? "launches " + BundleFromLink(link) : "opens the store page " + link);

        static void Open(string link, string what)
        {
            lastOpened = link;
            Console.WriteLine("phone: " + what);
        }
    }
}
