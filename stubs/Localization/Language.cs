// Stand-in for the localization plugin's Language: strings by key from a plain strings file per
// language (Languages/<CODE>.txt next to the program, lines "key=value", "#" comments); the current
// language comes from the GAME_LANGUAGE setting, English by default.
using System;
using System.Collections.Generic;
using System.IO;

public enum LanguageCode {
    EN,
    RU
}

public static class Language {
    // Each language's strings, read from its file once.
    static readonly Dictionary<LanguageCode, Dictionary<string, string>> _loaded = new Dictionary<LanguageCode, Dictionary<string, string>>();

    public static LanguageCode CurrentLanguage() {
        LanguageCode code;
        string setting = Environment.GetEnvironmentVariable("GAME_LANGUAGE");
        return Enum.TryParse(setting, true, out code) && Enum.IsDefined(code) ? code : LanguageCode.EN;
    }

    // A missing key answers the key itself.
    public static string Get(string key) {
        LanguageCode code = CurrentLanguage();
        Dictionary<string, string> strings;
        if (!_loaded.TryGetValue(code, out strings)) {
            strings = Load(code);
            _loaded[code] = strings;
        }
        string value;
        return strings.TryGetValue(key, out value) ? value : key;
    }

    static Dictionary<string, string> Load(LanguageCode code) {
        var strings = new Dictionary<string, string>();
        string path = Path.Combine(AppContext.BaseDirectory, "Languages", code + ".txt");
        if (!File.Exists(path)) {
            Console.WriteLine("[Language] no strings file " + path);
            return strings;
        }
        foreach (string line in File.ReadAllLines(path)) {
            string text = line.Trim();
            int eq = text.IndexOf('=');
            if (text.Length == 0 || text.StartsWith("#") || eq <= 0) continue;
            strings[text.Substring(0, eq).Trim()] = text.Substring(eq + 1).Trim();
        }
        return strings;
    }
}
