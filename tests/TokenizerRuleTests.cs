/*
 * Tokenizes one small description and checks several encoding rules against the files the run
 * writes. RuleRun does the run in its constructor, and through IClassFixture xUnit builds it once
 * and hands the same instance to every test in TokenizerRuleTests. The tests therefore only read
 * Output and Dir and must leave the output folder as it is. Attribute reads one written .bin file
 * for comparison, and the last test parses the .tbl listing directly.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // Tokenizes one small description with -T once; each test reads the outputs of one mended rule.
    public class RuleRun
    {
        /// <summary>
        /// b_items and c_axis carry the two VALIDITY values, b_values the array response codes,
        /// b_menu the APP_SPECIFIC style, and b_rec the two members whose order is checked.
        /// </summary>
        static readonly string Xml = Run.Description("0x4A3", @"<VARIABLE id=""b_level""><LABEL><string>Level</string></LABEL><CLASS><DYNAMIC/></CLASS><TYPE><FLOAT/></TYPE><HANDLING><READ/></HANDLING></VARIABLE>
<VARIABLE id=""b_count""><LABEL><string>Count</string></LABEL><CLASS><CONTAINED/></CLASS><TYPE><UNSIGNED_INTEGER size=""2""/></TYPE><HANDLING><READ/></HANDLING></VARIABLE>
<RECORD id=""b_rec""><LABEL><string>Record</string></LABEL><MEMBERS>
<member><member_identifier><reference ref=""B_REC_LEVEL""/></member_identifier><member_reference><reference ref=""b_level""/></member_reference></member>
<member><member_identifier><reference ref=""B_REC_COUNT""/></member_identifier><member_reference><reference ref=""b_count""/></member_reference></member>
</MEMBERS></RECORD>
<ARRAY id=""b_values""><TYPE><reference ref=""b_level""/></TYPE><NUMBER_OF_ELEMENTS><integer>3</integer></NUMBER_OF_ELEMENTS>
<RESPONSE_CODES><response_code><VALUE><integer>5</integer></VALUE><TYPE><DATA_ENTRY_ERROR/></TYPE></response_code></RESPONSE_CODES></ARRAY>
<ARRAY id=""b_items""><VALIDITY><TRUE/></VALIDITY><of_type><VARIABLE/></of_type><ELEMENTS><element>
<element_index><integer>0</integer></element_index><element_reference><reference ref=""b_level""/></element_reference></element></ELEMENTS></ARRAY>
<MENU id=""b_menu""><LABEL><string>Menu</string></LABEL><STYLE><APP_SPECIFIC><string>b_table</string></APP_SPECIFIC></STYLE>
<ITEMS><menu_item><reference ref=""b_items""/></menu_item></ITEMS></MENU>
<AXIS id=""c_axis""><LABEL><string>Level</string></LABEL><VALIDITY><FALSE/></VALIDITY><SCALING><LINEAR/></SCALING></AXIS>
");

        /// <summary>
        /// Output holds the text the run returned; Dir is the device folder that Attribute and the
        /// .tbl read look in.
        /// </summary>
        public readonly string Output, Dir;

        public RuleRun()
        {
            string dir = Run.NewFolder();
            File.WriteAllText(Path.Combine(dir, "b.xml"), Xml);
            Output = Run.WelviVan("-S \"" + dir + "\" -X b.xml -a -T -W 1", dir);
            Dir = Path.Combine(dir, "Release", "00001A", "04A3");
        }

        // The hex bytes of an attribute file written by -T, or null when the file is missing.
        public string Attribute(string kind, int id, string name)
        {
            // The id is formatted as eight uppercase hex digits, so id 5 gives the folder
            // 00000005.
            string f = Path.Combine(Dir, kind, id.ToString("X8"), name + ".bin");
            // The first two lines of the file are skipped and the rest joined with spaces; a
            // missing file gives null, so a test's assertion fails instead of matching.
            return File.Exists(f) ? string.Join(" ", File.ReadAllLines(f).Skip(2)).Trim() : null;
        }
    }

    public class TokenizerRuleTests : IClassFixture<RuleRun>
    {
        readonly RuleRun r;
        /// <summary>
        /// Because the fixture is shared, the tool runs once for all five tests rather than once
        /// per test.
        /// </summary>
        public TokenizerRuleTests(RuleRun run) { r = run; }

        [Fact]
        public void RunHasNoErrorOrWarning()
        {
            Assert.DoesNotContain("ERROR", r.Output);
            Assert.DoesNotContain("WARNING", r.Output);
        }

        [Fact]
        public void ValidityIsEncodedAsBoolean()
        {
            // The expected TRUE and FALSE encodings differ only in their last byte.
            Assert.Equal("82 01 01", r.Attribute("Item_Array", 5, "ITEM_ARRAY_VALIDITY"));
            Assert.Equal("82 01 00", r.Attribute("Axis", 7, "AXIS_VALIDITY"));
        }

        [Fact]
        public void ValueArrayResponseCodesAreEncoded()
        {
            Assert.StartsWith("81 ", r.Attribute("Array", 4, "ARRAY_RESPONSE_CODES"));
        }

        [Fact]
        public void AppSpecificMenuStyleCarriesItsString()
        {
            // DIRECT, then style 7 ahead of the literal string (tag 0, device header, string id).
            Assert.StartsWith("82 0A 07 82 07 00 1A 89 23 01 01", r.Attribute("Menu", 6, "MENU_STYLE"));
        }

        [Fact]
        public void RecordParameterMembersFollowDocumentOrder()
        {
            // PARAMETER MEMBER TABLE rows give each member's item table offset; b_level is item 0, b_count item 1.
            var lines = File.ReadAllLines(Path.Combine(r.Dir, "1A_4A3_1_1.tbl"));
            int at = System.Array.FindIndex(lines, l => l.StartsWith("PARAMETER MEMBER TABLE"));
            // at + 4 skips the title and the three lines after it; rows end at the first blank
            // line, and the second column of each row is the offset.
            var offsets = lines.Skip(at + 4).TakeWhile(l => l.Trim() != "")
                .Select(l => l.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)[1]);
            Assert.Equal(new[] { "0", "1" }, offsets);
        }
    }
}
