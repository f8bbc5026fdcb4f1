/*
 * Holds static, assignable settings: the promotion server's address, the store platform (Google
 * Play unless set), and the current bundle's identifier and version.
 */
namespace Mimenia.SDK.Config
{
    public enum StorePlatform { GooglePlay, AppStore }

    public static class BannerRouterConfig
    {
        /// <summary>The promotion server's address, ending in '/'.</summary>
        public static string serverURL = "http://127.0.0.1:8080/";
    }

    public static class BundleManager
    {
        public static StorePlatform platform = StorePlatform.GooglePlay;
    }

    public static class CurrentBundle
    {
        public static string identifier = "com.example.game";
        public static string version = "1.0";
    }
}
