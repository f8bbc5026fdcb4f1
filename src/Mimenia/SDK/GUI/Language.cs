using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Texts by key from the English strings table (english.json); a missing key gives the key.
    /// </summary>
    public static class Language
    {
        public static string CurrentLanguage = "English";

        static readonly Dictionary<string, string> texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(
            new StreamReader(typeof(Language).Assembly.GetManifestResourceStream("english.json")).ReadToEnd());

        public static string Get(string key, params object[] args)
        {
            return texts.TryGetValue(key, out var text) ? string.Format(text, args) : key;
        }
    }
}
