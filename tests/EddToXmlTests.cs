/*
 * Runs the EDD_to_XML converter on sample EDD files, both directly under mono and through
 * WelviVan, which gets the converter's build folder put ahead on PATH. Each test copies the
 * samples into a fresh folder that is both the source folder and the working folder, so the
 * outputs and the intermediate XML land there.
 */
using System.IO;
using Xunit;

namespace Tests
{
    // The EDD_to_XML stand-in, run by itself and by WelviVan, which finds it on PATH.
    public class EddToXmlTests
    {
        /// <summary>
        /// The converter's build output folder, passed to WelviVan as the PATH addition and used to
        /// locate EDD_to_XML.exe.
        /// </summary>
        static string Bin { get { return Path.Combine(Run.Repo, "stubs", "EDD_to_XML", "bin", "Debug", "net48"); } }

        // A new folder holding the EDD samples; it is the source folder and the current folder.
        static string Source()
        {
            string dir = Run.NewFolder();
            foreach (string f in new[] { "device.edd", "device_vars.edd", "dict.txt" })
                File.Copy(Path.Combine(Run.Samples, f), Path.Combine(dir, f));
            return dir;
        }

        static string WelviVan(string args, string dir)
        {
            // Every run passes the source folder with -S, the dictionary with -d, and -a. Callers
            // append further switches and the EDD file name.
            return Run.WelviVan("-S \"" + dir + "\" -d dict.txt -a " + args, dir, Bin);
        }

        [Fact]
        public void EddRunWritesPboAndRemovesTheXmlUnlessT()
        {
            string dir = Source();
            string outDir = Path.Combine(dir, "Release", "00001A", "04A4");
            string output = WelviVan("device.edd", dir);

            Assert.DoesNotContain("ERROR", output);
            Assert.True(File.Exists(Path.Combine(outDir, "1A_4A4_1_1.pbo")));
            Assert.Contains(File.ReadAllLines(Path.Combine(outDir, "Symbols.txt")), l => l.StartsWith("menu\tmain_menu\t"));
            // Without -T the intermediate device.edd.xml is removed. The second run, with -T,
            // keeps it and so exposes its dictionary references.
            Assert.False(File.Exists(Path.Combine(dir, "device.edd.xml")));

            WelviVan("-T device.edd", dir);
            Assert.Contains("dictref=\"pressure_label\"", File.ReadAllText(Path.Combine(dir, "device.edd.xml")));
        }

        [Fact]
        public void BadLineEndsTheConverterWithAParseErrorNamingIt()
        {
            string dir = Source();
            string vars = Path.Combine(dir, "device_vars.edd");
            File.WriteAllText(vars, File.ReadAllText(vars).Replace("TYPE FLOAT;", "TYPE FLOAT"));

            string output;
            int code = Run.Mono(Path.Combine(Bin, "EDD_to_XML.exe"), "device.edd -o device.edd.xml -d dict.txt", dir, out output);
            // The exit code is compared as a signed byte because a process exit status keeps only
            // its low eight bits, so -102 arrives as 154.
            Assert.Equal(-102, (sbyte)code);
            Assert.Contains("device_vars.edd(8): error: expected ';' but found 'HANDLING'", output);

            // WelviVan passes the converter's message through and then adds its own failure line.
            output = WelviVan("device.edd", dir);
            Assert.Contains("device_vars.edd(8): error:", output);
            Assert.Contains("ERROR: Failed to process EDD file.", output);
        }
    }
}
