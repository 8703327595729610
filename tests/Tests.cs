/*
 * Drives SetupForm end to end inside a fresh temp folder, judging each outcome by the result file
 * "r" and the files it creates. Steps run in order and share that folder: uninstall removes what
 * install wrote, and later cases reuse the feed. Main returns the failure count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

static class Tests {
    static int pass, fail;

    static void Check(string name, bool ok) {
        if (ok) pass++; else { fail++; Console.WriteLine("FAIL " + name); }
    }

    static SetupForm Run(params string[] kv) {
        var a = new Dictionary<string, string> { { "result", "r" }, { "feed", "f" }, { "dir", "app" } };
        // Pairs override the defaults; an odd count throws at kv[i + 1].
        for (int i = 0; i < kv.Length; i += 2) a[kv[i]] = kv[i + 1];
        var f = new SetupForm(a);
        f.Show();
        Application.DoEvents();
        ((Button)f.Controls[2]).PerformClick();
        return f;
    }

    static string R() { return File.ReadAllText("r"); }

    static int Main() {
        string t = Path.GetTempPath() + Guid.NewGuid();
        Directory.CreateDirectory(t + "/s");
        Directory.SetCurrentDirectory(t);
        File.WriteAllText("a", "1");
        File.WriteAllText("s/b", "1");
        string h = "6b86b273ff34fce19d6b804eff5a3f5747ada4eaa22f1d49c01e52ddb7875b4b  ";
        File.WriteAllText("f", h + "a\n" + h + "s/b\n");
        Run("pictures", "p", "uninstaller", "u");
        Check("install", File.Exists("app/s/b") && File.Exists("u") && R() == "ok" && Directory.GetFiles("p").Length == 2);
        Run("layout", "lay");
        Check("layout", File.Exists("lay/s/b") && File.Exists("lay/f") && R() == "ok");
        Run("uninstall", "", "uninstaller", "u");
        Check("uninstall", !Directory.Exists("app") && !File.Exists("u"));
        // Makes "a" no longer match its feed digest.
        File.WriteAllText("a", "0");
        Run();
        Check("damaged file", R() == "a is damaged." && !File.Exists("app/a"));
        // The second Run leaves "No folder." in r, which the next check reads, so this order
        // matters.
        Check("scale", Run("scale", "2").Width > Run("dir", "").Width);
        Check("empty folder box", R() == "No folder.");
        Directory.Delete(t, true);
        Console.WriteLine(pass + " passed, " + fail + " failed");
        return fail;
    }
}
