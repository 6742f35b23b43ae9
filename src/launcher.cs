/*
 * Holds launcher pieces that work together: a custom-painted button, localized text loaded from
 * embedded and on-disk XML, an About page built from a project catalog, and helpers that write
 * language settings. X12Content reads the catalog and the language files once. Each Language
 * resolves keys through a fallback chain that ends at English. AboutPage.Populate rebuilds its
 * cards from these whenever it is given a language. GameLanguage and LauncherPreferences write the
 * game's language command and the launcher's own choice under the install's appdata folder, going
 * through temporary files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Chooses whether MetalButton draws its Text or a line-drawn minimize or close symbol in its
/// place.
/// </summary>
internal enum WindowGlyph { None, Minimize, Close }

/// <summary>
/// Button that paints itself. Hover, mouse-press, key-press, selection and default state are
/// tracked in fields, and every change invalidates the button so OnPaint redraws from the current
/// state.
/// </summary>
internal sealed class MetalButton : Button {
    bool hovered;
    bool mousePressed;
    bool keyPressed;
    bool selected;
    bool isDefault;
    internal bool Accent { get; set; }
    internal WindowGlyph Glyph { get; set; }
    /// <summary>
    /// Values of zero or less count as 1, and the result never drops below 0.5 (see PaintSurface).
    /// </summary>
    internal float SurfaceScale { get; set; }
    internal bool WrapText { get; set; }
    /// <summary>
    /// Selected gives the same highlighted look as hover. The button is repainted only when the
    /// value actually changes.
    /// </summary>
    internal bool Selected { get { return selected; } set { if (selected != value) { selected = value; Invalidate(); } } }

    internal MetalButton() {
        // UserPaint hands all drawing to OnPaint. ResizeRedraw repaints the whole surface on
        // resize, since the text and glyph positions depend on the size.
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        UseVisualStyleBackColor = false;
        FlatStyle = FlatStyle.Flat;
        FlatAppearance.BorderSize = 0;
        BackColor = LauncherTheme.Bar;
        // Turning mnemonics off makes an ampersand in Text show as itself instead of underlining
        // the next letter.
        UseMnemonic = false;
    }

    /// <summary>
    /// Draws the metal background through LauncherTheme.Metal, then the text or glyph, then a focus
    /// or default cue. The visual state comes in as arguments, so any Graphics and bounds can be
    /// used. Save and Restore keep the antialiasing change from leaking into the caller's Graphics.
    /// </summary>
    internal void PaintSurface(Graphics g, Rectangle bounds, bool hover, bool down, bool focus) {
        // Example: SurfaceScale 0 gives 1, 0.3 is raised to 0.5, and 2 stays 2.
        float scale = Math.Max(0.5f, SurfaceScale > 0f ? SurfaceScale : 1f);
        GraphicsState state = g.Save();
        g.SmoothingMode = SmoothingMode.AntiAlias;
        bool active = Enabled && (hover || selected);
        LauncherTheme.Metal(g, bounds, scale, active, down && Enabled, Accent);
        // The text is inset horizontally by 8 pixels times the scale and vertically by 2. At scale
        // 1.5 that is 12 pixels on each side.
        Rectangle textBounds = Rectangle.Inflate(bounds, -(int)(8 * scale), -2);
        // A pressed button moves its text down by at least one pixel. At scale 1.5 the cast gives
        // 1, and at scale 2 it gives 2.
        if (down && Enabled) textBounds.Offset(0, Math.Max(1, (int)scale));
        // A disabled button uses the muted colour. A hovered, selected or accent button uses gold.
        // All others use paper.
        Color text = !Enabled ? LauncherTheme.Muted : active || Accent ? LauncherTheme.Gold : LauncherTheme.Paper;
        // WrapText switches between word-wrapped and single-line text. In both cases overflow is
        // cut off with an ellipsis.
        TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | (WrapText ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine);
        if (Glyph == WindowGlyph.None) {
            TextRenderer.DrawText(g, Text, Font, textBounds, text, flags);
        } else {
            float cx = bounds.Left + bounds.Width / 2.0f;
            float cy = bounds.Top + bounds.Height / 2.0f + (down && Enabled ? scale : 0f);
            // Only the close glyph switches to its own colour when active. The minimize glyph
            // keeps the text colour.
            Color accentGlyph = Glyph == WindowGlyph.Close && active ? Color.FromArgb(239, 161, 111) : text;
            using (Pen pen = new Pen(accentGlyph, Math.Max(1.3f, 1.4f * scale))) {
                if (Glyph == WindowGlyph.Minimize) g.DrawLine(pen, cx - 5 * scale, cy + 3 * scale, cx + 5 * scale, cy + 3 * scale);
                else { g.DrawLine(pen, cx - 4 * scale, cy - 4 * scale, cx + 4 * scale, cy + 4 * scale); g.DrawLine(pen, cx + 4 * scale, cy - 4 * scale, cx - 4 * scale, cy + 4 * scale); }
            }
        }
        // Keyboard focus draws a dotted rectangle inset by 5 units. Otherwise, an accent button
        // that is the form's default gets a solid underline, shortened by 12 units at each end.
        if (Enabled && (focus || (isDefault && Accent))) {
            Rectangle cue = Rectangle.Inflate(bounds, -(int)(5 * scale), -(int)(5 * scale));
            using (Pen pen = new Pen(Color.FromArgb(165, LauncherTheme.Gold), Math.Max(1f, scale))) {
                pen.DashStyle = focus ? DashStyle.Dot : DashStyle.Solid;
                if (focus) g.DrawRectangle(pen, cue); else g.DrawLine(pen, cue.Left + 12 * scale, cue.Bottom, cue.Right - 12 * scale, cue.Bottom);
            }
        }
        g.Restore(state);
    }
    /// <summary>
    /// The pressed look needs the pointer still over the button or Space/Enter still held. The
    /// focus rectangle appears only when the form shows focus cues.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e) { PaintSurface(e.Graphics, ClientRectangle, hovered, (mousePressed && hovered) || keyPressed, Focused && ShowFocusCues); }
    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hovered = true; Invalidate(); }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hovered = false; Invalidate(); }
    /// <summary>
    /// Only the left button counts as a press, but any button triggers a repaint.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); if (e.Button == MouseButtons.Left) mousePressed = true; Invalidate(); }
    protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); mousePressed = false; Invalidate(); }
    /// <summary>
    /// If capture is lost without a mouse-up, the pressed flag is cleared so the button does not
    /// stay drawn as pressed.
    /// </summary>
    protected override void OnMouseCaptureChanged(EventArgs e) { base.OnMouseCaptureChanged(e); if (!Capture) mousePressed = false; Invalidate(); }
    protected override void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Enter) keyPressed = true; Invalidate(); }
    protected override void OnKeyUp(KeyEventArgs e) { base.OnKeyUp(e); keyPressed = false; Invalidate(); }
    protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
    protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); keyPressed = false; Invalidate(); }
    /// <summary>
    /// Disabling clears every interaction flag, so a button that is enabled again starts in its
    /// plain state.
    /// </summary>
    protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); if (!Enabled) hovered = mousePressed = keyPressed = false; Invalidate(); }
    /// <summary>
    /// The form calls NotifyDefault when this button becomes or stops being its default button. The
    /// flag drives the underline cue in PaintSurface.
    /// </summary>
    public override void NotifyDefault(bool value) { base.NotifyDefault(value); isDefault = value; Invalidate(); }
}

/// <summary>
/// One language's string table plus metadata. Missing or blank entries are looked up in the
/// fallback language.
/// </summary>
internal sealed class Language {
    private readonly Dictionary<string, string> text = new Dictionary<string, string>();
    private readonly Language fallback;
    internal readonly string Code;
    internal readonly string Label;
    internal readonly string Name;
    internal readonly string GuideFile;
    internal readonly string GameCode;
    public override string ToString() { return Name; }
    /// <summary>
    /// When the fallback has the same code (a disk file layered over the embedded copy), missing
    /// attributes are inherited from it. Otherwise the fixed defaults apply: the code itself, the
    /// code in upper case, and README_EN.txt.
    /// </summary>
    internal Language(string code, XElement xml, Language fallback) {
        Code = code; this.fallback = fallback;
        bool sameFallback = fallback != null && fallback.Code == code;
        string game = (string)xml.Attribute("gameLanguage") ?? (sameFallback ? fallback.GameCode : "");
        // The game code must be exactly three lowercase letters. Anything else becomes empty, and
        // GameLanguage.Apply treats an empty code as nothing to do.
        GameCode = Regex.IsMatch(game, "\\A[a-z]{3}\\z") ? game : "";
        Name = (string)xml.Attribute("name") ?? (sameFallback ? fallback.Name : code);
        Label = (string)xml.Attribute("label") ?? (sameFallback ? fallback.Label : code.ToUpperInvariant());
        string guide = (string)xml.Attribute("guide") ?? (sameFallback ? fallback.GuideFile : "README_EN.txt");
        // The guide name must be README_ followed by letters, digits, underscores or hyphens, then
        // .txt. A name with path separators or extra dots falls back to README_EN.txt.
        GuideFile = Regex.IsMatch(guide, "\\AREADME_[a-zA-Z0-9_-]+\\.txt\\z") ? guide : "README_EN.txt";
        // Keys take the forms ui.<element>, about.heading, about.intro, status.<element> and
        // project.<id>.<field>. When an element repeats, the later one overwrites the earlier.
        foreach (XElement e in xml.Elements("ui").Elements()) text["ui." + e.Name.LocalName] = e.Value.Trim();
        foreach (XElement about in xml.Elements("about")) {
            foreach (string field in new[] { "heading", "intro" }) if (about.Element(field) != null) text["about." + field] = about.Element(field).Value.Trim();
            foreach (XElement status in about.Elements("statuses").Elements()) text["status." + status.Name.LocalName] = status.Value.Trim();
            foreach (XElement project in about.Elements("project"))
                foreach (XElement field in project.Elements())
                    text["project." + (string)project.Attribute("id") + "." + field.Name.LocalName] = field.Value.Trim();
        }
    }
    /// <summary>
    /// An empty value counts as missing, so a translation can leave an entry blank and inherit it.
    /// The fallback chain is walked to its end, and the result is "" rather than null when no
    /// language has the key.
    /// </summary>
    internal string Get(string key) {
        string value;
        if (text.TryGetValue(key, out value) && value.Length > 0) return value;
        if (fallback != null) return fallback.Get(key);
        return "";
    }
}

/// <summary>
/// A catalog entry. Absent attributes become empty strings, so callers can test Length without null
/// checks.
/// </summary>
internal sealed class Project {
    internal readonly string Id, Name, Status, Link;
    internal Project(XElement xml) {
        Id = (string)xml.Attribute("id") ?? ""; Name = (string)xml.Attribute("name") ?? "";
        Status = (string)xml.Attribute("status") ?? ""; Link = (string)xml.Attribute("link") ?? "";
    }
}

/// <summary>
/// Loads the project catalog, link table and languages from the BelvaRio folder under the root,
/// using embedded resources wherever a file is absent or unusable.
/// </summary>
internal sealed class X12Content {
    internal readonly List<Language> Languages = new List<Language>();
    internal readonly List<Project> Projects = new List<Project>();
    private readonly Dictionary<string, string> links = new Dictionary<string, string>();
    internal X12Content(string root) {
        string x12 = Path.Combine(root, "BelvaRio");
        // projects.xml is used only if it parses and its root element is x12. Otherwise the
        // embedded catalog is used.
        XElement catalog = ReadFile(Path.Combine(x12, "projects.xml"), "x12") ?? Embedded("projects");
        foreach (XElement link in catalog.Elements("links").Elements("link")) {
            string id = (string)link.Attribute("id"); Uri u; string raw = (string)link.Attribute("url");
            // Only absolute https URLs with a host are kept. A repeated id overwrites the earlier
            // URL.
            if (!string.IsNullOrEmpty(id) && Uri.TryCreate(raw, UriKind.Absolute, out u) && u.Scheme == Uri.UriSchemeHttps && u.Host.Length > 0) links[id] = u.AbsoluteUri;
        }
        foreach (XElement p in catalog.Elements("projects").Elements("project")) {
            Project item = new Project(p);
            // A project needs both an id and a name, and for a repeated id only the first entry is
            // kept.
            if (item.Id.Length > 0 && item.Name.Length > 0 && !Projects.Any(q => q.Id == item.Id)) Projects.Add(item);
        }
        string directory = Path.Combine(x12, "languages");
        // en is the mandatory base, then Russian, Ukrainian, and external XML files are appended.
        foreach (string code in new[] { "en", "ru", "uk" }) {
            // The embedded copy takes the first list entry as its fallback: null for en, and the
            // en entry for ru and uk. A disk file with the same code then layers over that
            // embedded copy. For example, a disk ru file yields ru(disk) → ru(embedded) → en.
            Language fallback = new Language(code, Embedded(code), Languages.FirstOrDefault());
            XElement xml = ReadLanguage(Path.Combine(directory, code + ".xml"), code);
            Languages.Add(xml == null ? fallback : new Language(code, xml, fallback));
        }
        // External languages are scanned only when the folder exists. A listing error leaves just
        // the three built-in languages.
        if (!Directory.Exists(directory)) return;
        string[] files;
        try { files = Directory.GetFiles(directory, "*.xml"); }
        catch (UnauthorizedAccessException) { return; }
        catch (IOException) { return; }
        // Case-insensitive ordinal sorting makes the load order, and so the menu order, the same
        // on any file system.
        Array.Sort(files, StringComparer.OrdinalIgnoreCase);
        foreach (string file in files) {
            string code = Path.GetFileNameWithoutExtension(file).ToLowerInvariant();
            // The file name must look like a language tag. Codes already loaded, including en, ru
            // and uk, are skipped. Because names are lowercased, Fr.xml and fr.xml collide, and
            // the one sorted first wins.
            if (!Regex.IsMatch(code, "\\A[a-z]{2,3}(-[a-z0-9]{2,8})*\\z") || Languages.Any(l => l.Code == code)) continue;
            XElement xml = ReadLanguage(file, code);
            // Each external language falls back directly to the first entry, the English one.
            if (xml != null) Languages.Add(new Language(code, xml, Languages[0]));
        }
    }
    /// <summary>
    /// Returns null for an unknown id. AboutPage relies on this to leave a card without a button.
    /// </summary>
    internal string Link(string id) { string value; return links.TryGetValue(id, out value) ? value : null; }
    private static XElement Embedded(string key) {
        using (Stream stream = typeof(X12Content).Assembly.GetManifestResourceStream("X12." + key)) return ReadXml(stream);
    }
    private static XElement ReadLanguage(string path, string code) {
        XElement xml = ReadFile(path, "language");
        // The root's code attribute must match the expected code, ignoring case, or the file is
        // treated as absent.
        return xml == null || !string.Equals((string)xml.Attribute("code"), code, StringComparison.OrdinalIgnoreCase) ? null : xml;
    }
    /// <summary>
    /// Returns null for a missing file, a different root element name, or any I/O, access or XML
    /// error. The caller then uses its embedded copy.
    /// </summary>
    private static XElement ReadFile(string path, string tag) {
        if (!File.Exists(path)) return null;
        try {
            using (FileStream stream = File.OpenRead(path)) {
                XElement xml = ReadXml(stream);
                return xml.Name == tag ? xml : null;
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        catch (XmlException) { }
        return null;
    }
    private static XElement ReadXml(Stream stream) {
        // DTDs are refused, no external resources are resolved, and documents are capped at about
        // two million characters. Breaking the cap throws XmlException, which ReadFile turns into
        // null.
        XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 2 * 1024 * 1024 };
        using (XmlReader reader = XmlReader.Create(stream, settings)) return XElement.Load(reader);
    }
}

/// <summary>
/// Scrollable About panel that Populate rebuilds for each language. The four fonts belong to the
/// page and are released in Dispose.
/// </summary>
internal sealed class AboutPage : Panel {
    const TextFormatFlags Wrap = TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix;
    static readonly Color Paper = LauncherTheme.Paper, Muted = Color.FromArgb(212, 207, 192), Gold = LauncherTheme.Gold;
    readonly float scale;
    readonly Font heading, body, title, small;
    readonly X12Content content;
    readonly Action<string> open;
    internal AboutPage(float scale, X12Content content, Action<string> open) {
        this.scale = scale; this.content = content; this.open = open;
        Name = "AboutPage"; BackColor = LauncherTheme.Bar; AutoScroll = true; DoubleBuffered = true;
        heading = Typeface(30, FontStyle.Bold); body = Typeface(15, FontStyle.Regular); title = Typeface(20, FontStyle.Bold); small = Typeface(13, FontStyle.Bold);
    }
    /// <summary>
    /// Scales a design size and rounds it. For example, 28 at scale 1.25 gives 35.
    /// </summary>
    int Px(int n) { return (int)Math.Round(n * scale); }
    Font Typeface(int size, FontStyle style) { return new Font("Segoe UI", size * scale, style, GraphicsUnit.Pixel); }
    static Label AddLabel(Control parent, string text, Font font, Color color, int x, int y, int width) {
        Label label = new Label { Text = text, Font = font, ForeColor = color, UseMnemonic = false, BackColor = Color.Transparent };
        // Height comes from measuring the text word-wrapped at the given width, plus 2 pixels.
        int height = TextRenderer.MeasureText(text, font, new Size(width, int.MaxValue), Wrap).Height + 2;
        label.SetBounds(x, y, width, height); parent.Controls.Add(label); return label;
    }
    internal void Populate(Language language) {
        SuspendLayout();
        // The scroll position is reset before adding controls. In a scrolled AutoScroll panel,
        // Location is relative to the visible area, so the y values below would otherwise be
        // shifted.
        AutoScrollPosition = Point.Empty;
        while (Controls.Count > 0) Controls[0].Dispose();
        // Room for the vertical scrollbar is always reserved. Example: Width 800, scale 1 and a
        // 17-pixel scrollbar give 800 − 56 − 17 = 727.
        int margin = Px(28), innerWidth = Width - margin * 2 - SystemInformation.VerticalScrollBarWidth;
        Label headingLabel = AddLabel(this, language.Get("about.heading"), heading, Paper, margin, Px(12), innerWidth);
        AccessibleName = headingLabel.Text;
        Label intro = AddLabel(this, language.Get("about.intro"), body, Muted, margin, headingLabel.Bottom + Px(2), innerWidth);
        int y = intro.Bottom + Px(14);
        foreach (Project project in content.Projects) {
            Panel card = CreateCard(language, project, innerWidth);
            card.Location = new Point(margin, y); Controls.Add(card); y = card.Bottom + Px(9);
        }
        // The minimum scroll height covers the last card plus a small margin. Width 0 means no
        // horizontal scrolling.
        AutoScrollMinSize = new Size(0, y + Px(3));
        ResumeLayout(true);
    }
    /// <summary>
    /// Builds one card: name, status and summary on the left, and an optional link button on the
    /// right. The card's height follows its content.
    /// </summary>
    private Panel CreateCard(Language language, Project project, int width) {
        Panel panel = new Panel { Name = "Project_" + project.Id, Width = width, BackColor = Color.FromArgb(37, 38, 31), AccessibleName = project.Name };
        int pad = Px(16), buttonWidth = 0;
        string action = language.Get("project." + project.Id + ".action");
        string url = content.Link(project.Link);
        bool hasButton = url != null && action.Length > 0;
        // The button is at least 145 scaled pixels wide, or the text width plus 22, whichever is
        // larger, but never more than a third of the card. A 727-pixel card caps it at 242.
        if (hasButton) buttonWidth = Math.Min(width / 3, Math.Max(Px(145), TextRenderer.MeasureText(action, small).Width + Px(22)));
        int textWidth = width - pad * 2 - (hasButton ? buttonWidth + pad : 0);
        string name = language.Get("project." + project.Id + ".name"); if (name.Length == 0) name = project.Name;
        // The name label is only as wide as its text, so the status can sit right after it.
        int nameWidth = Math.Min(textWidth, TextRenderer.MeasureText(name, title).Width + Px(4));
        Label nameLabel = AddLabel(panel, name, title, Paper, pad, Px(8), nameWidth);
        int bottom = nameLabel.Bottom;
        string status = language.Get("status." + project.Status);
        if (status.Length > 0) {
            // The status goes on the name's line if it fits between the name and the end of the
            // text column. Example: pad 16, textWidth 500 and a name ending at 200 put statusLeft
            // at 212, leaving 304 pixels. If it does not fit, it goes below the name at full text
            // width.
            int statusLeft = nameLabel.Right + Px(12); Size statusSize = TextRenderer.MeasureText(status, small); bool sameLine = statusSize.Width <= pad + textWidth - statusLeft;
            Label statusLabel = AddLabel(panel, status, small, Gold, sameLine ? statusLeft : pad, sameLine ? Px(13) : bottom, sameLine ? pad + textWidth - statusLeft : textWidth); bottom = Math.Max(bottom, statusLabel.Bottom);
        }
        Label summary = AddLabel(panel, language.Get("project." + project.Id + ".summary"), body, Muted, pad, bottom + Px(3), textWidth);
        // Cards are never shorter than 75 scaled pixels.
        panel.Height = Math.Max(Px(75), summary.Bottom + Px(10));
        if (hasButton) {
            MetalButton button = new MetalButton { SurfaceScale = scale, WrapText = true, Name = "Open_" + project.Id, Text = action, Font = small, ForeColor = Gold, BackColor = panel.BackColor, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand, UseMnemonic = false };
            button.FlatAppearance.BorderColor = Color.FromArgb(118, 102, 73); button.FlatAppearance.MouseOverBackColor = Color.FromArgb(65, 61, 48);
            // The button is at least 34 scaled pixels high and grows with its wrapped text. The
            // card grows to fit it with 12 pixels to spare, and the button is centred vertically.
            int height = Math.Max(Px(34), TextRenderer.MeasureText(action, small, new Size(buttonWidth - Px(12), int.MaxValue), Wrap).Height + Px(10)); panel.Height = Math.Max(panel.Height, height + Px(12)); button.SetBounds(width - pad - buttonWidth, (panel.Height - height) / 2, buttonWidth, height);
            // Each handler captures its own card's url, so a click opens that card's link.
            button.Click += delegate { open(url); }; panel.Controls.Add(button);
        }
        return panel;
    }
    /// <summary>
    /// The base is disposed first, then the fonts created in the constructor.
    /// </summary>
    protected override void Dispose(bool disposing) { base.Dispose(disposing); if (disposing) { heading.Dispose(); body.Dispose(); title.Dispose(); small.Dispose(); } }
}

internal static class GameLanguage {
    /// <summary>
    /// Each byte maps to exactly one char and back, so the rest of the file is written out byte for
    /// byte unchanged.
    /// </summary>
    static readonly Encoding ByteEncoding = Encoding.GetEncoding(28591);
    /// <summary>
    /// Matches every line that starts with optional whitespace and g_language, capturing that part
    /// as the prefix. The value ends at whitespace, line end or ';', so whatever follows it is
    /// kept.
    /// </summary>
    static readonly Regex Command = new Regex("(?m)^(?<prefix>[ \\t]*g_language[ \\t]+)[^ \\t\\r\\n;]+", RegexOptions.CultureInvariant);
    /// <summary>
    /// The mutex name comes from a SHA-256 of the full root path, upper-cased and without a
    /// trailing backslash. Paths differing only in case or a trailing slash therefore share one
    /// lock. The mutex starts unowned, and the caller disposes it.
    /// </summary>
    internal static Mutex CreateLaunchLock(string root) {
        using (System.Security.Cryptography.SHA256 hash = System.Security.Cryptography.SHA256.Create()) {
            byte[] bytes = hash.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(root).TrimEnd('\\').ToUpperInvariant()));
            return new Mutex(false, "Local\\BelvaRio.Launch." + BitConverter.ToString(bytes).Replace("-", ""));
        }
    }
    /// <summary>
    /// Looks for xrEngine processes whose main module is this engine path. A process that exits
    /// mid-check is skipped. A process whose module cannot be read counts as running.
    /// </summary>
    internal static bool IsRunning(string engine) {
        foreach (Process process in Process.GetProcessesByName("xrEngine")) using (process) {
            try { if (!process.HasExited && string.Equals(process.MainModule.FileName, engine, StringComparison.OrdinalIgnoreCase)) return true; }
            catch (InvalidOperationException) { }
            catch (Win32Exception) { return true; }
        }
        return false;
    }
    /// <summary>
    /// Does nothing for an empty code. It rejects anything but three lowercase letters, rewrites
    /// user_ogsr.ltx through a temporary file, and deletes that file if a step fails.
    /// </summary>
    internal static void Apply(string root, string code) {
        if (string.IsNullOrEmpty(code)) return;
        if (!Regex.IsMatch(code, "\\A[a-z]{3}\\z")) throw new ArgumentException("Invalid game language.");
        string appdata = Path.Combine(root, "appdata");
        Directory.CreateDirectory(appdata);
        string path = Path.Combine(appdata, "user_ogsr.ltx");
        byte[] oldBytes = File.Exists(path) ? File.ReadAllBytes(path) : null;
        byte[] updated = Update(oldBytes, code);
        // If the file already holds the wanted language, nothing is written and no backup is made.
        if (oldBytes != null && oldBytes.SequenceEqual(updated)) return;
        string temp = Path.Combine(appdata, ".belvario-language-" + Guid.NewGuid().ToString("N") + ".tmp");
        try {
            File.WriteAllBytes(temp, updated);
            // Without an existing file the temporary file is moved into place. The move throws if
            // a file appeared there in the meantime.
            if (oldBytes == null) File.Move(temp, path);
            else {
                // Avoid overwriting changes made by the running engine after this immutable input snapshot.
                if (!oldBytes.SequenceEqual(File.ReadAllBytes(path))) throw new IOException("The game settings were modified during launch. Please try again.");
                // The replace keeps the previous settings as user_ogsr.ltx.belvario.bak.
                File.Replace(temp, path, path + ".belvario.bak");
            }
        } finally { if (File.Exists(temp)) File.Delete(temp); }
    }
    /// <summary>
    /// A missing file starts from a cfg_load line. Text with a NUL char is refused. Every
    /// g_language line gets the new code; if there is none, one is appended. Example: "a\nb" with
    /// code fra becomes "a\nb\ng_language fra\n".
    /// </summary>
    internal static byte[] Update(byte[] bytes, string code) {
        string text = bytes == null ? "cfg_load gamedata\\config\\rspec_default.ltx\r\n" : ByteEncoding.GetString(bytes);
        if (text.IndexOf('\0') >= 0) throw new IOException("The game settings file contains invalid characters.");
        // Under the byte-per-char encoding, a UTF-8 BOM reads as these three chars. It is removed
        // so the ^ anchor sees the first line, then put back when the bytes are built.
        string bom = text.StartsWith("\u00EF\u00BB\u00BF", StringComparison.Ordinal) ? text.Substring(0, 3) : "";
        text = text.Substring(bom.Length);
        if (Command.IsMatch(text)) text = Command.Replace(text, match => match.Groups["prefix"].Value + code);
        else {
            // CRLF is used if the text has any CRLF or no LF at all, including empty text.
            // Otherwise a bare LF is used.
            string eol = text.Contains("\r\n") || !text.Contains("\n") ? "\r\n" : "\n";
            if (text.Length > 0 && !text.EndsWith("\n", StringComparison.Ordinal)) text += eol;
            text += "g_language " + code + eol;
        }
        return ByteEncoding.GetBytes(bom + text);
    }
}

/// <summary>
/// Reads and writes the launcher's own language choice, and reads the language currently set for
/// the game.
/// </summary>
internal static class LauncherPreferences {
    /// <summary>
    /// Only a line that is exactly language=&lt;tag&gt;, with an optional trailing CR, counts. The
    /// first such line wins.
    /// </summary>
    static readonly Regex LanguageLine = new Regex("(?m)^language=([a-z]{2,3}(?:-[a-z0-9]{2,8})*)\\r?$", RegexOptions.CultureInvariant);
    internal static string Read(string root) { string text = ReadText(Path.Combine(root, "appdata", "belvario-launcher.ini")); Match match = LanguageLine.Match(text); return match.Success ? match.Groups[1].Value : ""; }
    /// <summary>
    /// Only a three-lowercase-letter value followed by a space, tab, ';', CR or the line end
    /// counts, and only the first match is read. Update, by contrast, rewrites every g_language
    /// line.
    /// </summary>
    internal static string ReadGame(string root) { string text = ReadText(Path.Combine(root, "appdata", "user_ogsr.ltx")); Match match = Regex.Match(text, "(?m)^[ \\t]*g_language[ \\t]+([a-z]{3})(?:[ \\t;\\r]|$)", RegexOptions.CultureInvariant); return match.Success ? match.Groups[1].Value : ""; }
    /// <summary>
    /// A missing or unreadable file reads as "", so callers treat it as no saved choice.
    /// </summary>
    static string ReadText(string path) { try { return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : ""; } catch (IOException) { return ""; } catch (UnauthorizedAccessException) { return ""; } }
    /// <summary>
    /// The code must match the same tag pattern used for language file names. The file is written
    /// as UTF-8 without BOM to a temporary file, then replaced or moved into place, with no backup
    /// kept.
    /// </summary>
    internal static void Save(string root, string code) {
        if (!Regex.IsMatch(code, "\\A[a-z]{2,3}(-[a-z0-9]{2,8})*\\z")) throw new ArgumentException("Invalid launcher language.");
        string directory = Path.Combine(root, "appdata"), path = Path.Combine(directory, "belvario-launcher.ini");
        Directory.CreateDirectory(directory);
        string temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try {
            File.WriteAllText(temporary, "language=" + code + "\r\n", new UTF8Encoding(false));
            if (File.Exists(path)) File.Replace(temporary, path, null); else File.Move(temporary, path);
        } finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }
}
