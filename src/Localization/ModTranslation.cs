using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mafi;
using Mafi.Localization;

namespace QuavaVik.Localization {
  /// <summary>
  /// Provides runtime translation lookup using translation files directly.
  /// </summary>
  internal static class ModTranslation {
    // Translation dictionary: English -> Current Language
    private static readonly Dictionary<string, string> s_translations = new Dictionary<string, string>();
    /// <summary>
    /// Set before loading, so a failed load is never retried; Get then returns the English text.
    /// </summary>
    private static bool s_initialized = false;

    /// <summary>
    /// Initialize with mod root path and load translations directly from files
    /// </summary>
    public static void Initialize(string modRootPath) {
      if (s_initialized) return;
      s_initialized = true;

      try {
        // Get current language
        string langId = LocalizationManager.CurrentLangInfo.CultureInfoId;

        // Only the two-letter prefix is used; e.g. "de-DE" loads de.json. Shorter ids fall back to
        // "en".
        string lang = langId.Length >= 2 ? langId.Substring(0, 2) : "en";
        string translationsDir = Path.Combine(modRootPath, "translations");
        string translationFile = Path.Combine(translationsDir, lang + ".json");

        // Fallback to English
        if (!File.Exists(translationFile)) {
          translationFile = Path.Combine(translationsDir, "en.json");
        }

        if (File.Exists(translationFile)) {
          // Cleared before loading, so keys never mix between files.
          s_translations.Clear();
          // Load translations
          string translationJson = File.ReadAllText(translationFile);
          AddRange(s_translations, ParseJson(translationJson));

          Log.Info($"[QuavaVik] Loaded translations from: {translationFile}");
        } else {
          Log.Warning($"[QuavaVik] Translation file not found: {translationFile}");
        }
      } catch (Exception ex) {
        Log.Warning($"[QuavaVik] Failed to load translations: {ex.Message}");
      }
    }

    /// <summary>
    /// Translate a key or English text for current language
    /// </summary>
    public static string Get(string englishText) {
      // Missing keys return the input itself, so the English text doubles as the key.
      if (s_translations.TryGetValue(englishText, out var translated)) {
        return translated;
      }
      return englishText; // Fallback to English
    }

    public static string GetFmt(string template, params object[] args) {
      string translatedTemplate = Get(template);
      // If the translated template has bad placeholders for args, the English template is
      // formatted instead; if that also fails, the exception propagates.
      try {
        return string.Format(translatedTemplate, args);
      } catch {
        return string.Format(template, args);
      }
    }

    /// <summary>
    /// Translate and return as LocStrFormatted for UI
    /// </summary>
    public static LocStrFormatted Loc(this string text) {
      string translated = Get(text);
      return new LocStrFormatted(translated);
    }

    /// <summary>
    /// Translate with format args, return as LocStrFormatted for UI
    /// </summary>
    public static LocStrFormatted LocFmt(string template, params object[] args) {
      string translated = GetFmt(template, args);
      return new LocStrFormatted(translated);
    }

    /// <summary>
    /// Translates a key
    /// </summary>
    public static string Tr(string key) {
      return Get(key);
    }

    /// <summary>
    /// Regex only matches flat "string": "string" pairs; nesting and non-string values are ignored,
    /// and duplicate keys keep the last value.
    /// </summary>
    private static Dictionary<string, string> ParseJson(string json) {
      var dict = new Dictionary<string, string>();
      var matches = Regex.Matches(
        json,
        @"""((?:[^""\\]|\\.)*)""\s*:\s*""((?:[^""\\]|\\.)*)"""
      );

      foreach (Match match in matches) {
        string key = Unescape(match.Groups[1].Value);
        string value = Unescape(match.Groups[2].Value);
        dict[key] = value;
      }

      return dict;
    }

    /// <summary>
    /// Only \", \\, \n and \t are decoded, each escape once from left to right, so \\n becomes \n
    /// rather than a newline; any other escape stays as written.
    /// </summary>
    private static string Unescape(string s) {
      return Regex.Replace(s, @"\\.", m => m.Value switch {
        "\\\"" => "\"",
        "\\\\" => "\\",
        "\\n" => "\n",
        "\\t" => "\t",
        _ => m.Value
      });
    }

    private static void AddRange(this Dictionary<string, string> dict, Dictionary<string, string> other) {
      foreach (var kvp in other) {
        dict[kvp.Key] = kvp.Value;
      }
    }
  }
}
