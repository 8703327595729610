/*
 * A Windows Forms tool that installs, uninstalls or downloads a layout of files into a folder,
 * driven entirely by command-line flags. Main sets DPI awareness, parses "--name [value]" flags
 * into a dictionary and hands them to SetupForm. Uninstalling from inside the target folder first
 * relaunches a temp copy of the exe, so the folder can be deleted. SetupForm.Run either deletes
 * the folder or fetches a checksum list, verifies and writes each listed file, then reports the
 * outcome in the window, in an optional result file and in optional screenshots.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

static class Program {
    [DllImport("user32.dll")]
    private static extern bool SetProcessDpiAwarenessContext(IntPtr v);
    [DllImport("user32.dll")]
    private static extern bool SetProcessDPIAware();
    [STAThread]
    static int Main(string[] argv) {
        try {
            if (!SetProcessDpiAwarenessContext(new IntPtr(-4))) SetProcessDPIAware(); // PER-MONITOR V2
        } catch {
            try { SetProcessDPIAware(); } catch {}
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        var args = new Dictionary<string, string>();
        for (int i = 0; i < argv.Length; i++) {
            if (argv[i].StartsWith("--")) {
                string k = argv[i].Substring(2);
                // Only these flags take the next argument as a value, e.g. "--dir C:\x" gives dir
                // = "C:\x"; any other flag, or one of these given last, maps to "".
                bool hasval = (k == "feed" || k == "dir" || k == "result" || k == "pictures" || k == "uninstaller" || k == "scale" || k == "layout") && i + 1 < argv.Length;
                args[k] = hasval ? argv[++i] : "";
            }
        }
        // The from-copy flag marks the relaunched temp copy, so it uninstalls in place instead of
        // copying itself again.
        if (args.ContainsKey("uninstall") && !args.ContainsKey("from-copy")) {
            string self = Application.ExecutablePath;
            string dir0 = args.ContainsKey("dir") ? Path.GetFullPath(args["dir"]).TrimEnd('\\') + "\\" : "";
            if (dir0 != "" && self.StartsWith(dir0, StringComparison.OrdinalIgnoreCase)) {
                // windows won't let a running exe delete itself - copy ourselves to temp and run that
                string tmp = Path.Combine(Path.GetTempPath(), "Zaldavik Studio Uninstall.exe");
                try {
                    File.Copy(self, tmp, true);
                    var line = new StringBuilder("--from-copy");
                    // Quotes are stripped, and trailing backslashes are doubled so they don't
                    // escape the closing quote, e.g. C:\a\ becomes "C:\a\\" and still parses back
                    // as C:\a\. If copying or starting fails, execution falls through and
                    // uninstalls in place.
                    foreach (string a in argv) line.Append(" \"").Append(a.Replace("\"", "")).Append('\\', a.Length - a.TrimEnd('\\').Length).Append('"');
                    Process.Start(new ProcessStartInfo(tmp, line.ToString()) { UseShellExecute = false });
                    return 0;
                } catch {}
            }
        }
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new SetupForm(args));
        return 0;
    }
}

class SetupForm : Form {
    Dictionary<string, string> a;
    TextBox dir = new TextBox();
    Label msg = new Label();
    Button go = new Button();
    /// <summary>
    /// Counts screenshots taken by this window, naming them 1.png, 2.png and so on.
    /// </summary>
    int shots;

    public SetupForm(Dictionary<string, string> args) {
        a = args;
        bool un = a.ContainsKey("uninstall"), lay = a.ContainsKey("layout");
        Text = un ? "Uninstall" : "Setup";
        go.Text = un ? "Uninstall" : lay ? "Download" : "Install";
        dir.Text = Arg(lay ? "layout" : "dir");
        Height = 150;
        dir.SetBounds(10, 10, 265, 20);
        msg.SetBounds(10, 40, 265, 30);
        go.SetBounds(175, 75, 100, 25);
        Controls.AddRange(new Control[] { dir, msg, go });
        float f;
        // The scale is parsed with the invariant culture, so "1.5" enlarges both the font and the
        // control layout by half on any locale.
        if (float.TryParse(Arg("scale"), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
            Font = new Font(Font.FontFamily, Font.Size * f);
            Scale(new SizeF(f, f));
        }
        Shown += delegate { Picture(); };
        go.Click += delegate { Run(un, lay); };
    }

    string Arg(string k) {
        return a.ContainsKey(k) ? a[k] : "";
    }

    void Run(bool un, bool lay) {
        string r = "ok", d = dir.Text, u = Arg("uninstaller");
        try {
            if (d == "") throw new Exception("No folder.");
            if (un) {
                Directory.Delete(d, true);
                if (u != "") File.Delete(u);
            } else {
                // The trailing "/" makes the current directory act as a folder base, so a relative
                // feed resolves inside it, while an absolute URL replaces the base.
                var feed = new Uri(new Uri(Environment.CurrentDirectory + "/"), Arg("feed"));
                var wc = new WebClient();
                string list = wc.DownloadString(feed);
                // sha256sum lines; the files lie beside the feed.
                foreach (string line in list.Trim().Split('\n')) {
                    // A line holds 64 hex digits, a space and a mode character, so the file name
                    // starts at index 66 and is resolved relative to the feed.
                    string name = line.Substring(66).Trim(), to = Path.Combine(d, name);
                    byte[] data = wc.DownloadData(new Uri(feed, name));
                    // BitConverter yields uppercase hex with dashes; removing the dashes and
                    // uppercasing the expected digits lets them compare directly. A mismatch stops
                    // the loop with an error.
                    if (BitConverter.ToString(SHA256.Create().ComputeHash(data)).Replace("-", "") != line.Substring(0, 64).ToUpper()) throw new Exception(name + " is damaged.");
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.WriteAllBytes(to, data);
                }
                // A layout also saves the list under the feed's own file name; an install instead
                // copies this exe in as the uninstaller.
                if (lay) File.WriteAllText(Path.Combine(d, Path.GetFileName(feed.LocalPath)), list);
                else File.Copy(Application.ExecutablePath, u != "" ? u : Path.Combine(d, "Uninstall.exe"), true);
            }
            msg.Text = "Done.";
        } catch (Exception e) {
            // r goes from "ok" to the error message, so the result file records either outcome.
            msg.Text = r = e.Message;
        }
        if (Arg("result") != "") File.WriteAllText(Arg("result"), r);
        Picture();
    }

    // Under Mono DrawToBitmap paints only the background.
    void Picture() {
        string p = Arg("pictures");
        if (p == "") return;
        // Pending paints are processed first so the screen copy shows the current text.
        Application.DoEvents();
        Directory.CreateDirectory(p);
        var c = RectangleToScreen(ClientRectangle);
        var b = new Bitmap(c.Width, c.Height);
        Graphics.FromImage(b).CopyFromScreen(c.Location, Point.Empty, c.Size);
        b.Save(Path.Combine(p, ++shots + ".png"), ImageFormat.Png);
    }
}
