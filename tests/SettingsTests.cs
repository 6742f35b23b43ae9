/*
 * Checks how GameLanguage rewrites the g_language line of appdata/user_ogsr.ltx and how
 * LauncherPreferences behaves when it cannot write. The settings file is compared byte for byte,
 * so any change outside the language value would show up.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public sealed class SettingsTests : TempRoot {
    /// <summary>
    /// Used to write and read the file so the test can compare its exact bytes as strings.
    /// </summary>
    static readonly Encoding Bytes = Encoding.GetEncoding(28591);

    [Fact]
    public void PlayEditsOnlyTheLanguageLineKeepsABackupAndSkipsAMatch() {
        // The leading bytes, indentation, trailing comment and last line are all expected back
        // unchanged. Only rus becomes eng.
        string old = "\u00EF\u00BB\u00BF  g_language rus ; menu\nbind kW \u00FF\n";
        string settings = Write("appdata/user_ogsr.ltx", "");
        File.WriteAllBytes(settings, Bytes.GetBytes(old));
        GameLanguage.Apply(Root, "eng");
        Assert.Equal("\u00EF\u00BB\u00BF  g_language eng ; menu\nbind kW \u00FF\n", Bytes.GetString(File.ReadAllBytes(settings)));
        Assert.Equal(old, Bytes.GetString(File.ReadAllBytes(settings + ".belvario.bak")));
        // With the backup gone and eng already set, a second Apply changes nothing and writes no
        // new backup.
        File.Delete(settings + ".belvario.bak");
        GameLanguage.Apply(Root, "eng");
        Assert.False(File.Exists(settings + ".belvario.bak"));
        // No temporary file is left beside the settings file.
        Assert.Equal(new[] { settings }, Directory.GetFiles(Path.Combine(Root, "appdata")));
    }

    [Fact]
    public void AMissingLanguageLineIsAppendedInTheFilesLineEnding() {
        // A last line with no ending gets one before the new line is added. When the file has no
        // line ending anywhere, \r\n is used.
        Assert.Equal("a\nb\ng_language ukr\n", Bytes.GetString(GameLanguage.Update(Bytes.GetBytes("a\nb"), "ukr")));
        Assert.Equal("a\r\ng_language ukr\r\n", Bytes.GetString(GameLanguage.Update(Bytes.GetBytes("a"), "ukr")));
    }

    [Fact]
    public void PlayRefusesAZeroByteOrAnInvalidCodeWithoutWriting() {
        string settings = Write("appdata/user_ogsr.ltx", "g_language rus\0\r\n");
        // A zero byte makes Apply throw before writing, so neither the file nor a backup changes.
        Assert.Throws<IOException>(() => GameLanguage.Apply(Root, "eng"));
        Assert.Equal(new[] { settings }, Directory.GetFiles(Path.Combine(Root, "appdata")));
        Assert.Equal("g_language rus\0\r\n", File.ReadAllText(settings));
        // An uppercase code is refused with ArgumentException, also before any write.
        Assert.Throws<ArgumentException>(() => GameLanguage.Apply(Root, "EN"));
        Assert.Equal(new[] { settings }, Directory.GetFiles(Path.Combine(Root, "appdata")));
    }

    [Fact]
    public void AnUnwritableLanguageChoiceFailsWithAnErrorTheWindowReports() {
        // A file named appdata blocks the folder that Save needs, so Save throws IOException and
        // Read then yields an empty string.
        Write("appdata", "");
        Assert.Throws<IOException>(() => LauncherPreferences.Save(Root, "ru"));
        Assert.Equal("", LauncherPreferences.Read(Root));
    }
}
