/*
 * Runs the tool end to end and checks the folders, files and messages it produces. One test
 * tokenizes the full sample and expects at least one .bin under each listed kind folder. Another
 * checks that Symbols.txt keeps each name's id across separate runs and that -r rejects a name
 * missing from it. A third feeds a bad switch and bad XML and checks the error texts.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class TokenizerTests
    {
        static string Device(string folder)
        {
            return Path.Combine(folder, "Release", "00001A", "04A3");
        }

        [Fact]
        public void SampleRunWritesTablesAndEveryKindsAttributeFolder()
        {
            string dir = Run.NewFolder();
            // The messages are checked in trace.txt inside the device folder rather than in the
            // returned text.
            Run.WelviVan("-S \"" + Run.Samples + "\" -X device.xml -a -T -W 2 -v -e trace.txt", dir);

            string outDir = Device(dir);
            string trace = File.ReadAllText(Path.Combine(outDir, "trace.txt"));
            Assert.DoesNotContain("ERROR", trace);
            Assert.DoesNotContain("WARNING", trace);
            foreach (string ext in new[] { "pbo", "tbl", "lit", "dct" })
                Assert.True(File.Exists(Path.Combine(outDir, "1A_4A3_1_1." + ext)), ext);
            // AllDirectories is needed because the attribute files sit in a per-id subfolder under
            // each kind folder.
            foreach (string kind in new[] { "Variable", "Method", "Refresh", "Unit", "Write_As_One", "Response_Codes", "Command",
                "Menu", "Edit_Display", "Array", "Item_Array", "Collection", "Record", "File", "List", "Grid",
                "Chart", "Graph", "Axis", "Waveform", "Source", "Image", "Block", "Connection" })
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(outDir, kind), "*.bin", SearchOption.AllDirectories));
        }

        [Fact]
        public void SymbolFileKeepsIdsAcrossRunsAndRequireFailsOnMissingName()
        {
            string dir = Run.NewFolder();
            string xml = File.ReadAllText(Path.Combine(Run.Samples, "minimal.xml"));
            File.WriteAllText(Path.Combine(dir, "a.xml"), xml);
            File.WriteAllText(Path.Combine(dir, "b.xml"), xml.Replace("pressure", "level"));
            File.WriteAllText(Path.Combine(dir, "c.xml"), xml.Replace("pressure", "flow"));
            string outDir = Path.Combine(dir, "Release", "00001A", "04A2");

            Run.WelviVan("-X a.xml -a", dir);
            // Without -T, no .tbl is written.
            Assert.False(File.Exists(Path.Combine(outDir, "1A_4A2_1_2.tbl")));
            Run.WelviVan("-X b.xml -a", dir);
            // Running a.xml again must keep pressure at id 1 and level, added by the b.xml run, at
            // id 2, so each name appears once.
            Run.WelviVan("-X a.xml -a", dir);
            var symbols = File.ReadAllLines(Path.Combine(outDir, "Symbols.txt")).Where(l => l.StartsWith("variable")).ToArray();
            Assert.Equal(new[] { "variable\tpressure\tunsigned\t1", "variable\tlevel\tunsigned\t2" }, symbols);

            // -r succeeds only for names already in Symbols.txt: level is there, but flow never
            // was, so c.xml fails.
            Assert.DoesNotContain("ERROR", Run.WelviVan("-X b.xml -r", dir));
            string output = Run.WelviVan("-X c.xml -r", dir);
            Assert.Contains("flow - symbol not found", output);
            Assert.Contains("ERROR: Tokenizing failed.", output);
        }

        [Fact]
        public void CommandLineAndInputErrorsAreReported()
        {
            string dir = Run.NewFolder();
            // nomaker.xml is well-formed but lacks the manufacturer code, while broken.xml stops
            // after its opening tag.
            File.WriteAllText(Path.Combine(dir, "nomaker.xml"), "<EDDL><description><DEVICE_TYPE><integer>1</integer></DEVICE_TYPE></description></EDDL>");
            File.WriteAllText(Path.Combine(dir, "broken.xml"), "<EDDL>");

            Assert.Contains("ERROR: Invalid command line switch.", Run.WelviVan("-q", dir));
            Assert.Contains("ERROR: Failed to read manufacturer code from XML file.", Run.WelviVan("-X nomaker.xml", dir));
            Assert.Contains("ERROR: Failed to read XML file:", Run.WelviVan("-X broken.xml", dir));
        }
    }
}
