/*
 * Tests ModTranslation against a temporary root: each fact switches the UI culture and
 * reinitializes the class before reading strings through its lookup methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using QuavaVik.Localization;

namespace QuavaVik.Tests {
  public class TranslationTests : IDisposable {
    private static readonly FieldInfo s_initialized = typeof(ModTranslation).GetField("s_initialized", BindingFlags.NonPublic | BindingFlags.Static);
    private readonly string m_dir = Directory.CreateTempSubdirectory().FullName;
    private readonly CultureInfo m_culture = CultureInfo.CurrentUICulture;

    /// <summary>The other tests read the mod's English text, whatever the machine's language.</summary>
    [ModuleInitializer]
    internal static void UseEnglish() => CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");

    /// <summary>
    /// Resetting the private flag and clearing the dictionary by reflection makes Initialize read
    /// the files again for the new culture.
    /// </summary>
    private static void Load(string culture, string rootPath) {
      CultureInfo.CurrentUICulture = new CultureInfo(culture);
      s_initialized.SetValue(null, false);
      ((Dictionary<string, string>)typeof(ModTranslation).GetField("s_translations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
      ModTranslation.Initialize(rootPath);
    }

    /// <summary>
    /// Reloads English from the temporary directory and then restores the culture captured at
    /// construction.
    /// </summary>
    public void Dispose() {
      Load("en-US", m_dir);
      CultureInfo.CurrentUICulture = m_culture;
      Directory.Delete(m_dir, true);
    }

    [Fact]
    public void UsesTheLanguageFileThenEnglishFileThenEnglishText() {
      // Reads translation files that sit next to the test assembly.
      Load("zh-CN", Path.GetDirectoryName(typeof(ModDefinition).Assembly.Location));
      Assert.Equal("海水发电机", ModTranslation.Get("Seawater Power Generator"));
      Assert.Equal("运行中", "Running".Loc().Value);

      Directory.CreateDirectory(Path.Combine(m_dir, "translations"));
      File.WriteAllText(Path.Combine(m_dir, "translations", "en.json"), "{ \"Running\": \"Working \\\"now\\\"\" }");
      // This directory has no zh file, so the English file is used, with its escaped quotes
      // unescaped.
      Load("zh-CN", m_dir);
      Assert.Equal("Working \"now\"", ModTranslation.Tr("Running"));

      File.Delete(Path.Combine(m_dir, "translations", "en.json"));
      Load("zh-CN", m_dir);
      // With no file at all, the key itself comes back.
      Assert.Equal("Running", ModTranslation.Get("Running"));
    }

    [Fact]
    public void GetFmtFallsBackToTheEnglishTemplate() {
      Directory.CreateDirectory(Path.Combine(m_dir, "translations"));
      File.WriteAllText(Path.Combine(m_dir, "translations", "de.json"), "{ \"Output {0}\": \"Leistung {0}\", \"Left {0}\": \"Rest {1}\" }");
      Load("de-DE", m_dir);
      Assert.Equal("Leistung 5", ModTranslation.GetFmt("Output {0}", 5));
      // The German "Left {0}" entry uses {1}, which one argument cannot fill, so the English
      // template is formatted instead.
      Assert.Equal("Left 5", ModTranslation.LocFmt("Left {0}", 5).Value);
    }
  }
}
