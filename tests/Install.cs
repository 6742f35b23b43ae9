/*
 * Gives window tests an install in the running assembly's folder, and other tests a private
 * temporary folder. Install deletes a fixed list of names from its folder when created and again
 * when disposed, so each test starts and ends without leftovers. Tests lay out files through
 * Write, open LegacyWindow with Start and drive it through Find and Click, which pump the message
 * queue after each step. WaitFor polls for a file that a started process writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The window's root is the folder of the running assembly, so window tests lay out the install
// there and clear it again.
internal sealed class Install : IDisposable {
    internal static readonly string Root = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Every name a test may create here. xrEngine.exe is not listed, so it stays in place.
    /// </summary>
    static readonly string[] Made = { "appdata", "BelvaRio", "bin_x64", "fsgame.ltx", "README_EN.txt", "README_RU.txt", "xrEngine.report.txt", "guide-opened" };

    /// <summary>
    /// Clearing on creation also removes whatever an earlier failed test left behind.
    /// </summary>
    internal Install() { Dispose(); }

    public void Dispose() {
        foreach (string name in Made) {
            string path = Path.Combine(Root, name);
            if (Directory.Exists(path)) Directory.Delete(path, true);
            else if (File.Exists(path)) File.Delete(path);
        }
    }

    internal static void Write(string relative, string text) { WriteIn(Root, relative, text); }

    internal static string WriteIn(string root, string relative, string text) {
        string path = Path.Combine(root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    internal static LegacyWindow Start() {
        LegacyWindow window = new LegacyWindow();
        window.Show();
        Application.DoEvents();
        return window;
    }

    /// <summary>
    /// Searches nested controls too. Single throws unless exactly one control has the name.
    /// </summary>
    internal static T Find<T>(Control window, string name) where T : Control { return (T)window.Controls.Find(name, true).Single(); }

    internal static void Click(Control window, string name) { Find<Button>(window, name).PerformClick(); Application.DoEvents(); }

    internal static string WaitFor(string relative) {
        string path = Path.Combine(Root, relative);
        // Polls for at most 200 × 50 ms, about ten seconds. If the file is still missing after
        // that, ReadAllText throws.
        for (int i = 0; i < 200 && !File.Exists(path); i++) Thread.Sleep(50);
        // The extra pause gives the writer time to finish after the file first appears.
        Thread.Sleep(100);
        return File.ReadAllText(path);
    }

    internal static void MakeExecutable(string relative) {
        // Waiting for chmod ensures the file is marked executable before anything tries to run it.
        using (Process chmod = Process.Start("chmod", "+x \"" + Path.Combine(Root, relative) + "\"")) chmod.WaitForExit();
    }
}

// A fresh folder for the tests that hand a root to the launcher's classes themselves.
public abstract class TempRoot : IDisposable {
    /// <summary>
    /// Uses a new GUID per instance, and xUnit makes one instance per test, so each test gets its
    /// own folder.
    /// </summary>
    internal readonly string Root = Path.Combine(Path.GetTempPath(), "belvario-" + Guid.NewGuid().ToString("N"));

    protected TempRoot() { Directory.CreateDirectory(Root); }

    public void Dispose() { Directory.Delete(Root, true); }

    internal string Write(string relative, string text) { return Install.WriteIn(Root, relative, text); }
}
