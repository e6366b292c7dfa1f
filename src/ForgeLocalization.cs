using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// One language the menu offers: its code and its name written in that language.
public sealed class ForgeLanguage { public string code; public string nativeName; }

// The game's text tables, one per language, loaded from Resources/Forge/Localization/<code>.txt as
// "key=text" lines ("\n" in a text is a line break). A key without text comes back as the fallback,
// else as the key itself.
public static class ForgeLocalization
{
    const string LanguageKey = "ForgeTax.Language";
    public const float DialogueCharactersPerSecond = 40f;
    public static readonly IReadOnlyList<ForgeLanguage> Languages = new[] { new ForgeLanguage { code = "ko", nativeName = "한국어" }, new ForgeLanguage { code = "en", nativeName = "English" } };
    static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
    static string code;

    public static event Action Changed;
    public static int Version { get; private set; }
    public static string LanguageCode => code ??= Known(PlayerPrefs.GetString(LanguageKey, "")) ? PlayerPrefs.GetString(LanguageKey, "") : Application.systemLanguage == SystemLanguage.Korean ? "ko" : "en";
    public static bool IsEnglish => LanguageCode == "en";
    public static Font CurrentFont => Resources.Load<Font>("Forge/Fonts/" + LanguageCode);
    public static Font UniversalFont => Resources.Load<Font>("Forge/Fonts/universal");

    public static string T(string key, string fallback = null)
    {
        if (key != null && Table(LanguageCode).TryGetValue(key, out string text)) return text;
        return fallback ?? key ?? "";
    }

    public static string F(string key, params object[] args) => string.Format(CultureInfo.InvariantCulture, T(key), args);

    public static void SetLanguage(string language, bool persist)
    {
        if (!Known(language)) return;
        code = language;
        if (persist) { PlayerPrefs.SetString(LanguageKey, language); PlayerPrefs.Save(); }
        Version++;
        Changed?.Invoke();
    }

    // The key whose Korean text is exactly this scene label, or null.
    public static string KeyForKorean(string korean)
    {
        foreach (var entry in Table("ko")) if (entry.Value == korean) return entry.Key;
        return null;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset() { code = null; tables.Clear(); Changed = null; }

    static bool Known(string language)
    {
        foreach (var entry in Languages) if (entry.code == language) return true;
        return false;
    }

    static Dictionary<string, string> Table(string language)
    {
        if (tables.TryGetValue(language, out var table)) return table;
        table = new Dictionary<string, string>();
        var asset = Resources.Load<TextAsset>("Forge/Localization/" + language);
        if (asset != null)
            foreach (string line in asset.text.Split('\n'))
            {
                int split = line.IndexOf('=');
                if (split > 0 && line[0] != '#') table[line.Substring(0, split).Trim()] = line.Substring(split + 1).TrimEnd('\r').Replace("\\n", "\n");
            }
        tables[language] = table;
        return table;
    }
}
