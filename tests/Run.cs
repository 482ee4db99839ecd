/*
 * Helpers shared by the tests. They locate the repository and its samples from the test binary's
 * folder, build small XML device descriptions, and create fresh temporary folders. They also start
 * programs under mono with stdout and stderr captured, and WelviVan runs the WelviVan.exe beside
 * the test binaries, optionally with an extra folder ahead on PATH.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    // Starts the built programs under mono, as a user starts them, and finds the repository's files.
    static class Run
    {
        public static string Repo
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the binary folder until one holds EDDL.slnx. TrimEnd drops a
                // trailing slash so that GetDirectoryName moves to the parent rather than staying
                // put.
                while (!File.Exists(Path.Combine(dir, "EDDL.slnx")))
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        public static string Samples { get { return Path.Combine(Repo, "samples"); } }

        // An XML description of maker 26's device deviceType, revision 1, holding items.
        public static string Description(string deviceType, string items)
        {
            // Manufacturer 26, with device revision and DD revision both 1. deviceType is inserted
            // as given, for example "0x4A4".
            return @"<?xml version=""1.0"" encoding=""utf-8""?>
<EDDL><description>
<MANUFACTURER><integer>26</integer></MANUFACTURER><DEVICE_TYPE><integer>" + deviceType + @"</integer></DEVICE_TYPE>
<DEVICE_REVISION><integer>1</integer></DEVICE_REVISION><DD_REVISION><integer>1</integer></DD_REVISION>
" + items + "</description></EDDL>";
        }

        public static string NewFolder()
        {
            // The GUID's 32-digit N form makes each folder name unique.
            string dir = Path.Combine(Path.GetTempPath(), "eddl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Runs mono <exe> <args> in folder; returns the exit code with stdout and stderr in output.
        public static int Mono(string exe, string args, string folder, out string output, string path = null)
        {
            // The exe path is quoted here, but args are appended as given, so callers quote their
            // own paths.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            psi.WorkingDirectory = folder;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // ':' is the Unix PATH separator, so the given folder is searched before the inherited
            // PATH.
            if (path != null)
                psi.EnvironmentVariables["PATH"] = path + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var p = Process.Start(psi))
            {
                // Closing stdin means a program that reads input sees end of file instead of
                // waiting for it.
                p.StandardInput.Close();
                // stderr is drained asynchronously while stdout is read to the end, so neither
                // pipe fills up and blocks the child. In output, stderr's text follows stdout's.
                var err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd() + err.Result;
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public static string WelviVan(string args, string folder, string path = null)
        {
            string output;
            // The exit code is dropped, so callers judge the run by its output alone.
            Mono(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WelviVan.exe"), args, folder, out output, path);
            return output;
        }
    }
}
