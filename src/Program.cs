using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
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
            // Where user32 lacks this export the call throws, and the catch falls back.
            if (!SetProcessDpiAwarenessContext(new IntPtr(-4))) SetProcessDPIAware(); // PER-MONITOR V2
        } catch {
            try { SetProcessDPIAware(); } catch {}
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        var args = new Dictionary<string, string>();
        for (int i = 0; i < argv.Length; i++) {
            if (argv[i].StartsWith("--")) {
                string k = argv[i].Substring(2);
                // Only these options take the next word; as the last argument they get "".
                bool hasval = (k == "feed" || k == "dir" || k == "result" || k == "pictures" || k == "uninstaller" || k == "scale" || k == "layout") && i + 1 < argv.Length;
                args[k] = hasval ? argv[++i] : "";
            }
        }
        if (args.ContainsKey("uninstall") && !args.ContainsKey("from-copy")) {
            string self = Application.ExecutablePath;
            // The single trailing backslash makes the prefix test stop at a folder boundary, so
            // "C:\App" does not match an exe in "C:\App2".
            string dir0 = args.ContainsKey("dir") ? Path.GetFullPath(args["dir"]).TrimEnd('\\') + "\\" : "";
            if (dir0 != "" && self.StartsWith(dir0, StringComparison.OrdinalIgnoreCase)) {
                // windows won't let a running exe delete itself - copy ourselves to temp and run that
                string tmp = Path.Combine(Path.GetTempPath(), "Zaldavik Studio Uninstall.exe");
                // If copying or starting fails, the uninstall runs in this process.
                try {
                    File.Copy(self, tmp, true);
                    var wa = new StringBuilder("--from-copy");
                    // Quotes are removed so each argument stays one quoted token; --from-copy
                    // stops the copy from relaunching again.
                    foreach (string a in argv) wa.Append(" \"").Append(a.Replace("\"", "")).Append('"');
                    Process.Start(new ProcessStartInfo(tmp, wa.ToString()) { UseShellExecute = false });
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
