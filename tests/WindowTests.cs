/*
 * Drives LegacyWindow against the install in the assembly's folder, using built-in content unless
 * a test writes its own files. Each test gets a fresh Install field, which clears that folder
 * before the test and again through Dispose. The tests cover how the start-up language is picked,
 * what Play and Guide launch, when link buttons are enabled, the About page, switching language by
 * buttons or combo box, focus after minimizing, and which points count as drag area.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public sealed class WindowTests : IDisposable {
    /// <summary>
    /// Created per test, so the folder is cleared before every test.
    /// </summary>
    readonly Install install = new Install();
    static readonly string Settings = Path.Combine(Install.Root, "appdata", "user_ogsr.ltx");
    static readonly string Preferences = Path.Combine(Install.Root, "appdata", "belvario-launcher.ini");

    public void Dispose() { install.Dispose(); }

    [Fact]
    public void StartsInTheSavedLanguageElseTheGamesElseTheFirst() {
        // A saved launcher choice wins over the game's own language.
        Install.Write("appdata/user_ogsr.ltx", "g_language ukr\r\n");
        Install.Write("appdata/belvario-launcher.ini", "language=ru\r\n");
        using (LegacyWindow window = Install.Start()) Assert.Equal("▶   Играть", Install.Find<Button>(window, "Play").Text);
        // Without the saved choice, the game's ukr maps to the uk language.
        File.Delete(Preferences);
        using (LegacyWindow window = Install.Start()) Assert.Equal("▶   Грати", Install.Find<Button>(window, "Play").Text);
        // With neither file present, the first language, en, is used.
        File.Delete(Settings);
        using (LegacyWindow window = Install.Start()) {
            string[] labels = new[] { "Play", "Guide", "Discord", "Forum", "About", "en", "ru", "uk" }.Select(name => Install.Find<Button>(window, name).Text).ToArray();
            // The uk button reads UA, so a label is not always the code in upper case.
            Assert.Equal(new[] { "▶   Play", "Guide", "Discord", "Forum", "About", "EN", "RU", "UA" }, labels);
            Assert.Equal("Close", Install.Find<Button>(window, "WindowClose").AccessibleName);
        }
        // Starting only reflects the stored choice.
        Assert.False(File.Exists(Preferences));
    }

    [Fact]
    public void PlayWritesTheGameLanguageStartsTheEngineInRootAndCloses() {
        Directory.CreateDirectory(Path.Combine(Install.Root, "bin_x64"));
        // Play looks for the engine in bin_x64. The copy comes from the root, and bin_x64 is among
        // the names Install removes.
        File.Copy(Path.Combine(Install.Root, "xrEngine.exe"), Path.Combine(Install.Root, "bin_x64", "xrEngine.exe"));
        Install.Write("fsgame.ltx", "");
        LegacyWindow window = Install.Start();
        Install.Click(window, "ru");
        Install.Click(window, "Play");
        // The started engine writes this report, and WaitFor blocks until it appears.
        string report = Install.WaitFor("xrEngine.report.txt");
        // BaseDirectory ends with a separator, while the working folder is reported without one.
        Assert.Contains("working folder: " + Install.Root.TrimEnd(Path.DirectorySeparatorChar) + Environment.NewLine, report);
        Assert.Contains("g_language line: g_language rus", report);
        // Install cleared appdata, so Play created the settings file: a cfg_load line, then the
        // language line, both ending in \r\n.
        Assert.Equal("cfg_load gamedata\\config\\rspec_default.ltx\r\ng_language rus\r\n", File.ReadAllText(Settings));
        // Play disposes the window after starting the engine.
        Assert.True(window.IsDisposed);
    }

    [Fact]
    public void GuideOpensTheSelectedLanguagesFileElseTheFirstLanguages() {
        // Mono runs an executable file that is handed to the shell, so each guide here records
        // that it was opened.
        Install.Write("README_EN.txt", "#!/bin/sh\necho EN > guide-opened\n");
        Install.MakeExecutable("README_EN.txt");
        using (LegacyWindow window = Install.Start()) {
            // ru is selected while only README_EN.txt exists, so Guide falls back to the first
            // language's file.
            Install.Click(window, "ru");
            Install.Click(window, "Guide");
            Assert.Equal("EN", Install.WaitFor("guide-opened").Trim());
            // Removing the marker makes the next WaitFor wait for the second guide's write.
            File.Delete(Path.Combine(Install.Root, "guide-opened"));
            Install.Write("README_RU.txt", "#!/bin/sh\necho RU > guide-opened\n");
            Install.MakeExecutable("README_RU.txt");
            Install.Click(window, "Guide");
            Assert.Equal("RU", Install.WaitFor("guide-opened").Trim());
        }
    }

    [Fact]
    public void DiscordAndForumNeedAnHttpsLink() {
        using (LegacyWindow window = Install.Start()) {
            // The built-in Discord and forum links are https.
            Assert.True(Install.Find<Button>(window, "Discord").Enabled);
            Assert.True(Install.Find<Button>(window, "Forum").Enabled);
        }
        // This list replaces the built-in links, so Discord has no link and the forum link is
        // plain http. Both buttons end up disabled.
        Install.Write("BelvaRio/projects.xml", "<x12><links><link id='forum' url='http://forum.example.org/' /></links></x12>");
        using (LegacyWindow window = Install.Start()) {
            Assert.False(Install.Find<Button>(window, "Discord").Enabled);
            Assert.False(Install.Find<Button>(window, "Forum").Enabled);
        }
    }

    [Fact]
    public void AboutShowsOneCardPerProjectAndBackOrEscapeReturnsToPlay() {
        using (LegacyWindow window = Install.Start()) {
            Panel page = Install.Find<Panel>(window, "AboutPage");
            Button play = Install.Find<Button>(window, "Play"), about = Install.Find<Button>(window, "About");
            // About swaps the home page for AboutPage and becomes the Back button.
            Install.Click(window, "About");
            Assert.True(page.Visible);
            Assert.False(play.Visible);
            Assert.Equal("←  Back", about.Text);
            Assert.Equal("About", page.AccessibleName);
            Panel card = Install.Find<Panel>(page, "Project_nlc7");
            // The built-in content has one project, so exactly one card panel appears.
            Assert.Equal(new[] { card }, page.Controls.OfType<Panel>());
            Assert.Equal("Open the forum", Install.Find<Button>(card, "Open_nlc7").Text);
            Install.Click(window, "About");
            Assert.False(page.Visible);
            Assert.True(play.Visible);
            Install.Click(window, "About");
            // An Escape key-down message goes through PreProcessMessage. It returns true when the
            // window consumes the key, and the page closes just as Back would.
            Message escape = Message.Create(window.Handle, 0x0100, new IntPtr((int)Keys.Escape), IntPtr.Zero);
            Assert.True(window.PreProcessMessage(ref escape));
            Assert.False(page.Visible);
            Assert.Equal("About", about.Text);
        }
    }

    [Fact]
    public void LanguageButtonSwitchesEveryTextAndSavesTheChoice() {
        using (LegacyWindow window = Install.Start()) {
            // One click relabels every button and the window controls' accessible names, marks the
            // button selected and stores the choice.
            Install.Click(window, "uk");
            string[] texts = new[] { "Play", "Guide", "Forum", "About" }.Select(name => Install.Find<Button>(window, name).Text).ToArray();
            Assert.Equal(new[] { "▶   Грати", "Посібник", "Форум", "Про проєкти" }, texts);
            Assert.Equal("Згорнути", Install.Find<Button>(window, "WindowMinimize").AccessibleName);
            Assert.True(((MetalButton)Install.Find<Button>(window, "uk")).Selected);
            Assert.Equal("language=uk\r\n", File.ReadAllText(Preferences));
        }
    }

    [Fact]
    public void MoreThanFiveLanguagesUseTheComboBox() {
        // Three added languages make six, more than the five that get buttons.
        foreach (string code in new[] { "de", "fr", "pl" }) Install.Write("BelvaRio/languages/" + code + ".xml", "<language code='" + code + "'><ui><play>" + code + "</play></ui></language>");
        using (LegacyWindow window = Install.Start()) {
            ComboBox box = Install.Find<ComboBox>(window, "Languages");
            Assert.Empty(window.Controls.Find("en", true));
            // Index 4 is fr, because en, ru and uk come first, then de, fr and pl.
            box.SelectedIndex = 4;
            Assert.Equal("▶   fr", Install.Find<Button>(window, "Play").Text);
            // fr leaves out the guide text, so the English text is shown.
            Assert.Equal("Guide", Install.Find<Button>(window, "Guide").Text);
            Assert.Equal("language=fr\r\n", File.ReadAllText(Preferences));
        }
    }

    [Fact]
    public void MinimizeHandsFocusToThePagesMainButtonAndCloseCloses() {
        LegacyWindow window = Install.Start();
        Install.Click(window, "About");
        Install.Find<Button>(window, "ru").Focus();
        // Xvfb runs no window manager, so the minimized state itself is not seen here.
        Install.Click(window, "WindowMinimize");
        // Minimizing moves focus to About, which is the main button while the About page is open.
        Assert.Same(Install.Find<Button>(window, "About"), window.ActiveControl);
        Install.Click(window, "WindowClose");
        Assert.True(window.IsDisposed);
    }

    [Fact]
    public void DragAreaIsTheCaptionAndTheHomeArtworkOnly() {
        using (LegacyWindow window = Install.Start()) {
            // Points are given in an 800-wide layout and scaled to the actual client width.
            float scale = window.ClientSize.Width / 800f;
            Func<int, int, bool> drags = (x, y) => window.IsDragArea(new Point((int)(x * scale), (int)(y * scale)));
            // The caption strip and the home artwork both drag the window.
            Assert.True(drags(100, 10));
            Assert.True(drags(600, 200));
            // The right end of the caption, the lower areas and points outside the client area do
            // not drag.
            Assert.False(drags(770, 10));
            Assert.False(drags(100, 300));
            Assert.False(drags(600, 390));
            Assert.False(window.IsDragArea(new Point(-1, 10)));
            Install.Click(window, "About");
            // On the About page only the caption still drags.
            Assert.True(drags(100, 10));
            Assert.False(drags(600, 200));
        }
        // The low word fffe gives x −2 and the high word fffd gives y −3, so each half is read as
        // a signed 16-bit value.
        Assert.Equal(new Point(-2, -3), LegacyWindow.DecodeScreenPoint(new IntPtr(0xfffdfffe)));
    }
}
