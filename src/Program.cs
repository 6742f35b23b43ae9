/*
 * Main runs a single LegacyWindow: a borderless form laid out on a fixed 800×450 logical grid that
 * Px converts to device pixels with one scale chosen at startup. The constructor loads the
 * artwork, content and saved preferences, creates every button and applies the initial language.
 * SetLanguage relabels the controls and persists later choices. WndProc makes bare client surface
 * drag the window, and OnPaint draws artwork and themed chrome behind the controls. LaunchGame
 * checks the install, takes a cross-process lock, writes the language for the game, starts it and
 * then closes the launcher.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

static class Program {
    internal const string ProductName = "BelvaRio Launcher";
    internal const string WindowTitle = ProductName + " — NLC 7: Legacy";

    [STAThread]
    static void Main() {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        using (LegacyWindow window = new LegacyWindow()) Application.Run(window);
    }
}

internal sealed class LegacyWindow : Form {
    private static readonly Color Bar = LauncherTheme.Bar;
    private static readonly Color Paper = LauncherTheme.Paper;
    private static readonly Color Gold = LauncherTheme.Gold;
    /// <summary>
    /// Install directory; every game, guide and settings path is resolved against it.
    /// </summary>
    private readonly string root = AppDomain.CurrentDomain.BaseDirectory;
    private readonly float scale;
    private readonly Rectangle startupArea;
    private readonly Bitmap artwork;
    private readonly Button play;
    private readonly Button guide;
    private readonly Button forum;
    private readonly Button about;
    private readonly Button minimizeWindow;
    private readonly Button closeWindow;
    private readonly ToolTip windowTips;
    private readonly X12Content content;
    private readonly AboutPage aboutPage;
    private readonly Button[] languageButtons;
    private readonly ComboBox languageBox;
    private Language language;
    private bool showingAbout;

    internal LegacyWindow() {
        Text = Program.WindowTitle;
        BackColor = Bar;
        // Every child is absolutely positioned, and scaling must not resize baked-in text.
        AutoScaleMode = AutoScaleMode.None;
        DoubleBuffered = true;
        FormBorderStyle = FormBorderStyle.None;
        ShowInTaskbar = true;
        ControlBox = true;
        MinimizeBox = true;
        MaximizeBox = false;
        StartPosition = FormStartPosition.Manual;
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

        // The monitor under the cursor at construction; its working area both sizes the window
        // here and centres it in OnLoad.
        startupArea = Screen.FromPoint(Cursor.Position).WorkingArea;
        using (Graphics metrics = CreateGraphics()) {
            // The DPI factor is capped so the layout plus a margin fits the working area: at 144
            // DPI on a 1280×680 area the factors are 1.5, 1.565 and 1.369, so scale is 1.369 and
            // the client becomes 1095×616.
            scale = Math.Min(metrics.DpiX / 96f, Math.Min((startupArea.Width - 28) / 800f, (startupArea.Height - 64) / 450f));
        }
        ClientSize = new Size(Px(800), Px(450));
        using (var stream = typeof(LegacyWindow).Assembly.GetManifestResourceStream("LegacyArtwork"))
        using (Image image = Image.FromStream(stream)) artwork = new Bitmap(image);

        play = MakeButton("Play", 42, 279, 196, 51, 17, true);
        ((MetalButton)play).Accent = true;
        play.Click += delegate { LaunchGame(); };
        // With Play as the accept button, Enter launches the game from the home view.
        AcceptButton = play;
        content = new X12Content(root);
        aboutPage = new AboutPage(scale, content, url => Open(url, true));
        aboutPage.SetBounds(Px(1), Px(32), ClientSize.Width - Px(2), Px(353));
        aboutPage.Visible = false;
        Controls.Add(aboutPage);
        guide = MakeButton("Guide", 12, 398, 122, 38, 14, false);
        guide.Click += delegate { OpenGuide(); };
        Button discord = MakeButton("Discord", 140, 398, 85, 38, 14, false);
        discord.Text = "Discord";
        // Link buttons are enabled only when the content supplies a link for them.
        discord.Enabled = content.Link("discord") != null;
        discord.Click += delegate { Open(content.Link("discord"), true); };
        forum = MakeButton("Forum", 230, 398, 113, 38, 14, false);
        forum.Enabled = content.Link("forum") != null;
        forum.Click += delegate { Open(content.Link("forum"), true); };
        about = MakeButton("About", 350, 398, 125, 38, 14, false);
        about.Click += delegate { ShowAbout(!showingAbout); };
        int total = content.Languages.Count;
        // Up to five languages get buttons; with more, the array is empty so the loops over it do
        // nothing, and a drop-down list is used instead.
        languageButtons = new Button[total <= 5 ? total : 0];
        for (int i = 0; i < languageButtons.Length; i++) {
            Language choice = content.Languages[i];
            // Buttons are right-aligned so the last ends at 767, each 48 wide on a 51 step: with
            // three languages x is 617, 668 and 719.
            Button item = MakeButton(choice.Code, 770 - (total - i) * 51, 402, 48, 30, 13, true);
            item.Text = choice.Label;
            item.AccessibleName = choice.Name;
            item.Click += delegate { SetLanguage(choice); };
            languageButtons[i] = item;
        }
        if (total > 5) {
            languageBox = new ComboBox {
                Name = "Languages",
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = forum.Font,
                BackColor = Bar,
                ForeColor = Paper
            };
            languageBox.SetBounds(Px(557), Px(404), Px(213), Px(30));
            languageBox.Items.AddRange(content.Languages.ToArray());
            languageBox.SelectedIndexChanged += delegate { SetLanguage((Language)languageBox.SelectedItem); };
            Controls.Add(languageBox);
        }
        minimizeWindow = MakeButton("WindowMinimize", 726, 4, 30, 24, 13, false);
        ((MetalButton)minimizeWindow).Glyph = WindowGlyph.Minimize;
        minimizeWindow.TabStop = false;
        minimizeWindow.Click += delegate {
            // Focus moves off the minimize button to the main action of the current view before
            // minimizing.
            ActiveControl = showingAbout ? about : play;
            WindowState = FormWindowState.Minimized;
        };
        closeWindow = MakeButton("WindowClose", 762, 4, 30, 24, 13, false);
        ((MetalButton)closeWindow).Glyph = WindowGlyph.Close;
        closeWindow.TabStop = false;
        closeWindow.Click += delegate { Close(); };
        windowTips = new ToolTip { ShowAlways = true };

        string savedCode = LauncherPreferences.Read(root);
        // The saved code wins, then the language whose game code matches the game's current
        // setting, then the first entry, so Languages must not be empty.
        Language initial = content.Languages.Find(delegate(Language l) { return l.Code == savedCode; })
            ?? content.Languages.Find(delegate(Language l) { return l.GameCode == LauncherPreferences.ReadGame(root); })
            ?? content.Languages[0];
        // Not persisted, so startup never rewrites preferences; language is still null here, so
        // the call always applies.
        SetLanguage(initial, false);
    }

    protected override void OnLoad(EventArgs e) {
        base.OnLoad(e);
        // Centres in the startup working area, clamped so the top-left corner never goes above or
        // left of it.
        Location = new Point(
            startupArea.Left + Math.Max(0, (startupArea.Width - Width) / 2),
            startupArea.Top + Math.Max(0, (startupArea.Height - Height) / 2));
    }

    /// <summary>
    /// Rounds to the nearest device pixel: 385 at scale 1.369 gives 527.
    /// </summary>
    private int Px(float value) { return (int)Math.Round(value * scale); }

    // Keep the minimize box and system menu, but no caption, sizing frame or maximize box.
    protected override CreateParams CreateParams {
        get {
            CreateParams create = base.CreateParams;
            create.Style |= 0x000A0000;  // WS_MINIMIZEBOX | WS_SYSMENU
            create.Style &= ~0x00C50000; // no WS_CAPTION/WS_THICKFRAME/WS_MAXIMIZEBOX
            return create;
        }
    }

    /// <summary>
    /// The low word is x and the high word y; casting each to short keeps negative coordinates on
    /// monitors left of or above the primary one, e.g. 0xFFF6 becomes -10.
    /// </summary>
    internal static Point DecodeScreenPoint(IntPtr packed) {
        long value = packed.ToInt64();
        return new Point((short)(value & 0xffff), (short)((value >> 16) & 0xffff));
    }

    // Home shows Play and otherwise belongs to the caption; About uses ordinary client hit-testing.
    internal bool IsDragArea(Point point) {
        Rectangle client = ClientRectangle;
        // From y 385 down is the footer with its buttons, never a drag area.
        if (!client.Contains(point) || point.Y >= Px(385)) return false;
        if (minimizeWindow != null && minimizeWindow.Bounds.Contains(point)) return false;
        if (closeWindow != null && closeWindow.Bounds.Contains(point)) return false;
        // The caption strip drags in both views; below it only the home view does, and not over
        // Play.
        if (point.Y < Px(32)) return true;
        return !showingAbout && play != null && !play.Bounds.Contains(point);
    }

    protected override void WndProc(ref Message message) {
        // WM_NCLBUTTONDBLCLK must also be eaten: Windows otherwise turns it into the
        // system Maximize/Restore command and briefly maps the window full screen.
        if ((message.Msg == 0xa3 && message.WParam.ToInt64() == 2) ||
            (message.Msg == 0x0112 && (message.WParam.ToInt64() & 0xfff0) == 0xf030)) {
            // Both the caption double-click (hit code 2) and the maximize system command are
            // swallowed; wParam is masked with 0xfff0 because Windows uses its low four bits.
            message.Result = IntPtr.Zero;
            return;
        }
        base.WndProc(ref message);
        // After default processing, an HTCLIENT result (1) over a drag area becomes HTCAPTION (2),
        // so Windows moves the window when the user drags there; a minimized window is left alone.
        if (message.Msg == 0x0084 && message.Result.ToInt64() == 1 && WindowState != FormWindowState.Minimized &&
            IsDragArea(PointToClient(DecodeScreenPoint(message.LParam)))) {
            message.Result = new IntPtr(2);
        }
    }

    /// <summary>
    /// Position, size and font size are logical units scaled here; the result is always a
    /// MetalButton, which callers rely on when casting.
    /// </summary>
    private Button MakeButton(string name, int x, int y, int width, int height, int fontSize, bool bold) {
        MetalButton b = new MetalButton();
        b.Name = name;
        b.SurfaceScale = scale;
        b.SetBounds(Px(x), Px(y), Px(width), Px(height));
        b.FlatStyle = FlatStyle.Flat;
        b.FlatAppearance.BorderSize = 0;
        b.FlatAppearance.MouseOverBackColor = Color.FromArgb(59, 58, 48);
        b.UseVisualStyleBackColor = false;
        b.BackColor = Bar;
        b.ForeColor = Paper;
        b.Cursor = Cursors.Hand;
        b.Font = new Font("Segoe UI", fontSize * scale, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
        Controls.Add(b);
        return b;
    }

    private void ShowAbout(bool show) {
        showingAbout = show;
        play.Visible = !show;
        // Enter must not launch the game while About covers the home view, so the accept button is
        // removed along with Play.
        AcceptButton = show ? null : play;
        aboutPage.Visible = show;
        if (show) aboutPage.BringToFront();
        UpdatePage();
        about.Focus();
    }

    private void UpdatePage() {
        about.Text = showingAbout ? "←  " + language.Get("ui.back") : language.Get("ui.about");
        // The page is refilled only while shown; ShowAbout fills it on opening, so language
        // changes on the home view skip it.
        if (showingAbout) aboutPage.Populate(language);
    }

    protected override bool ProcessCmdKey(ref Message message, Keys key) {
        // Escape leaves About and is marked handled; other keys take normal processing.
        if (showingAbout && key == Keys.Escape) { ShowAbout(false); return true; }
        return base.ProcessCmdKey(ref message, key);
    }

    private void SetLanguage(Language choice, bool persist = true) {
        if (choice == null || choice == language) return;
        if (persist) {
            // Saving comes first: on failure the error is shown in the new language and nothing
            // else changes, so the interface never shows a language that was not stored.
            try { LauncherPreferences.Save(root, choice.Code); }
            catch (IOException e) { ShowProblem(choice.Get("ui.settingsError") + Environment.NewLine + e.Message); return; }
            catch (UnauthorizedAccessException e) { ShowProblem(choice.Get("ui.settingsError") + Environment.NewLine + e.Message); return; }
        }
        language = choice;
        minimizeWindow.AccessibleName = language.Get("ui.minimize");
        closeWindow.AccessibleName = language.Get("ui.close");
        windowTips.SetToolTip(minimizeWindow, minimizeWindow.AccessibleName);
        windowTips.SetToolTip(closeWindow, closeWindow.AccessibleName);
        play.AccessibleName = language.Get("ui.play");
        play.Text = "▶   " + play.AccessibleName;
        guide.Text = language.Get("ui.guide");
        forum.Text = language.Get("ui.forum");
        if (languageBox != null) { languageBox.AccessibleName = language.Get("ui.language"); languageBox.SelectedItem = language; }
        // Index i matches because the buttons were created in Languages order.
        for (int i = 0; i < languageButtons.Length; i++) {
            bool selected = content.Languages[i] == choice;
            ((MetalButton)languageButtons[i]).Selected = selected;
            languageButtons[i].ForeColor = selected ? Gold : Paper;
        }
        UpdatePage();
    }

    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);
        if (artwork == null) return;
        Graphics g = e.Graphics;
        Rectangle hero = new Rectangle(0, 0, ClientSize.Width, Px(385));
        // Centre-cover crop: no distortion and no matte at any window size or DPI.
        float zoom = Math.Max(hero.Width / (float)artwork.Width, hero.Height / (float)artwork.Height);
        float sourceHeight = hero.Height / zoom;
        float sourceWidth = hero.Width / zoom;
        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        g.DrawImage(artwork, hero,
            new RectangleF((artwork.Width - sourceWidth) / 2, (artwork.Height - sourceHeight) / 2, sourceWidth, sourceHeight),
            GraphicsUnit.Pixel);
        // Keep faces uncovered but let the exact text block sit on dark polished metal.
        using (LinearGradientBrush shade = new LinearGradientBrush(hero, Color.FromArgb(225, 16, 19, 16), Color.FromArgb(0, 16, 19, 16), LinearGradientMode.Horizontal))
            g.FillRectangle(shade, hero);
        // Chrome is painted after the artwork and shade so it sits on top; the border is drawn
        // last over everything.
        LauncherTheme.Nameplate(g, new Rectangle(Px(42), Px(153), Px(276), Px(76)), scale);
        LauncherTheme.Footer(g, new Rectangle(0, hero.Bottom, ClientSize.Width, ClientSize.Height - hero.Bottom), scale);
        LauncherTheme.Caption(g, new Rectangle(0, 0, ClientSize.Width, Px(32)), scale);
        using (Pen border = new Pen(Color.FromArgb(133, 111, 70), Math.Max(1, scale))) g.DrawRectangle(border, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
    }

    private void LaunchGame() {
        string game = Path.Combine(root, "bin_x64", "xrEngine.exe");
        if (!File.Exists(game) || !File.Exists(Path.Combine(root, "fsgame.ltx"))) {
            // The message template receives the launcher's own file name in {0}.
            ShowProblem(language.Get("ui.missingGame").Replace("{0}", Path.GetFileName(Application.ExecutablePath)));
            return;
        }

        // Serialise relaunches and same-directory installs before touching user_ogsr.ltx.
        using (Mutex singleInstance = GameLanguage.CreateLaunchLock(root)) {
            bool owned;
            // Zero timeout, so it never blocks; an abandoned mutex still passes ownership, so it
            // counts as acquired.
            try { owned = singleInstance.WaitOne(0); }
            catch (AbandonedMutexException) { owned = true; }
            // This return precedes the try, so ReleaseMutex runs only when the mutex is owned.
            if (!owned) { ShowProblem(language.Get("ui.gameRunning")); return; }
            try {
                if (GameLanguage.IsRunning(game)) { ShowProblem(language.Get("ui.gameRunning")); return; }
                // The language is written only while the lock is held and before the game starts;
                // the launcher closes only when the process actually started.
                GameLanguage.Apply(root, language.GameCode);
                if (Open(game, false)) Close();
            } catch (IOException e) {
                // Write and permission errors are reported with the settings message, and the
                // finally releases the lock either way.
                ShowProblem(language.Get("ui.settingsError") + Environment.NewLine + e.Message);
            } catch (UnauthorizedAccessException e) {
                ShowProblem(language.Get("ui.settingsError") + Environment.NewLine + e.Message);
            } finally {
                singleInstance.ReleaseMutex();
            }
        }
    }

    private void OpenGuide() {
        string selected = Path.Combine(root, language.GuideFile);
        // Falls back to the first language's guide; the error still names the selected language's
        // file.
        if (!File.Exists(selected)) selected = Path.Combine(root, content.Languages[0].GuideFile);
        if (File.Exists(selected)) { Open(selected, true); return; }
        ShowProblem(language.Get("ui.missingGuide") + ": " + language.GuideFile);
    }

    private bool Open(string target, bool useShell) {
        try {
            ProcessStartInfo start = new ProcessStartInfo(target);
            // Shell execution opens links and documents with their default handler; the game
            // executable is started directly.
            start.UseShellExecute = useShell;
            start.WorkingDirectory = root;
            // Only the Process handle is disposed; the started program keeps running.
            using (Process.Start(start)) { }
            return true;
        } catch (System.ComponentModel.Win32Exception e) {
            ShowProblem(e.Message);
            return false;
        }
    }

    private void ShowProblem(string message) {
        MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    protected override void Dispose(bool disposing) {
        // The tooltip and artwork bitmap are not child controls, so they are disposed here.
        if (disposing && windowTips != null) windowTips.Dispose();
        if (disposing && artwork != null) artwork.Dispose();
        base.Dispose(disposing);
    }
}
