using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class TokenizerPartCTests
    {
        // Tokenizes one description written to a new folder; returns the output folder of the device.
        static string Tokenize(string items, out string output)
        {
            string dir = Run.NewFolder();
            File.WriteAllText(Path.Combine(dir, "t.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><EDDL><description>" +
                "<MANUFACTURER><integer>26</integer></MANUFACTURER><DEVICE_TYPE><integer>0x4A3</integer></DEVICE_TYPE>" +
                "<DEVICE_REVISION><integer>1</integer></DEVICE_REVISION><DD_REVISION><integer>1</integer></DD_REVISION>" +
                items + "</description></EDDL>");
            output = Run.WelviVan("-S \"" + dir + "\" -X t.xml -a -T -W 1", dir);
            return Path.Combine(dir, "Release", "00001A", "04A3");
        }

        static string Attribute(string outDir, string kind, string file)
        {
            string item = Directory.GetDirectories(Path.Combine(outDir, kind)).Single();
            return File.ReadAllLines(Path.Combine(item, file)).Last().Trim();
        }

        [Fact]
        public void AxisValidityIsEncodedAsBoolean()
        {
            string output;
            string outDir = Tokenize("<AXIS id=\"c_axis\"><LABEL><string>Level</string></LABEL>" +
                "<VALIDITY><FALSE/></VALIDITY><SCALING><LINEAR/></SCALING></AXIS>", out output);

            Assert.DoesNotContain("ERROR", output);
            Assert.Equal("82 01 00", Attribute(outDir, "Axis", "AXIS_VALIDITY.bin"));
        }
    }
}
