/*
 * Checks that a symbol file whose variable line has an empty subtype column can be read back by a
 * -r run, which must then report no error and still write the .pbo.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class SymbolTests
    {
        [Fact]
        public void SymbolLineWithEmptySubtypeColumnReadsBack()
        {
            string dir = Run.NewFolder();
            string outDir = Path.Combine(dir, "Release", "00001A", "04A2");
            Directory.CreateDirectory(outDir);
            // The symbol writer leaves the subtype column empty for a variable of unknown type.
            File.WriteAllText(Path.Combine(outDir, "Symbols.txt"),
                "# symbols\n\nvariable\tpressure\t\t1\n");

            // Symbols.txt is written into the same device folder where the run writes its .pbo, so
            // -r finds the prepared symbol line before it tokenizes.
            string output = Run.WelviVan("-S \"" + Run.Samples + "\" -X minimal.xml -r", dir);
            Assert.DoesNotContain("ERROR", output);
            Assert.True(File.Exists(Path.Combine(outDir, "1A_4A2_1_2.pbo")));
        }
    }
}
