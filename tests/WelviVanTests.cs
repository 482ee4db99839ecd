/*
 * Checks the header fields of the .pbo written for the minimal sample, and that both -h and an
 * empty command line print the help without an error.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class WelviVanTests
    {
        /// <summary>
        /// Reads size bytes starting at at, most significant byte first, so the bytes 04 A2 give
        /// 0x04A2.
        /// </summary>
        static uint BigEndian(byte[] b, int at, int size)
        {
            uint v = 0;
            for (int i = 0; i < size; i++) v = (v << 8) | b[at + i];
            return v;
        }

        [Fact]
        public void XmlRunWritesPboWithDeviceHeaderAndSymbols()
        {
            string dir = Run.NewFolder();
            string output = Run.WelviVan("-S \"" + Run.Samples + "\" -X minimal.xml -a", dir);

            string outDir = Path.Combine(dir, "Release", "00001A", "04A2");
            byte[] pbo = File.ReadAllBytes(Path.Combine(outDir, "1A_4A2_1_2.pbo"));
            // The header is read at fixed offsets: four-byte fields at 0 and 16, and two-byte
            // fields at 20, 22 and 24.
            Assert.Equal(2134859671u, BigEndian(pbo, 0, 4));
            Assert.Equal(0x1Au, BigEndian(pbo, 16, 4));
            Assert.Equal(0x4A2u, BigEndian(pbo, 20, 2));
            Assert.Equal(1u, BigEndian(pbo, 22, 2));
            Assert.Equal(2u, BigEndian(pbo, 24, 2));
            Assert.Contains(File.ReadAllLines(Path.Combine(outDir, "Symbols.txt")), l => l.StartsWith("variable\tpressure\t"));
            Assert.DoesNotContain("ERROR", output);
        }

        [Fact]
        public void HelpAndNoArgumentsShowTheHelpAndStop()
        {
            string dir = Run.NewFolder();
            // The empty string runs the tool with no arguments, which must give the same help as
            // -h.
            foreach (string args in new[] { "-h", "" })
            {
                string output = Run.WelviVan(args, dir);
                Assert.Contains("Help Options", output);
                Assert.DoesNotContain("ERROR", output);
            }
        }
    }
}
