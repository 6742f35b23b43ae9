// Stand-in for the game's engine (bin_x64/xrEngine.exe), not the game: started by Play, it reports
// that it ran, its working folder and the g_language line of appdata/user_ogsr.ltx, then exits.
// The report goes to the console and to xrEngine.report.txt in the working folder.
using System;
using System.IO;
using System.Linq;

static class Program {
    static void Main() {
        string folder = Environment.CurrentDirectory;
        string settings = Path.Combine(folder, "appdata", "user_ogsr.ltx");
        string line = File.Exists(settings) ? File.ReadAllLines(settings).FirstOrDefault(l => l.TrimStart().StartsWith("g_language")) : null;
        string report = "xrEngine stand-in ran" + Environment.NewLine +
            "working folder: " + folder + Environment.NewLine +
            "g_language line: " + (line ?? "(none)") + Environment.NewLine;
        Console.Write(report);
        File.WriteAllText(Path.Combine(folder, "xrEngine.report.txt"), report);
    }
}
