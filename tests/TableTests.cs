using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // Tokenizes small descriptions with -T: one whose items each hold a failing part, one whose
    // array elements are causes of two refreshes.
    public class TableTests
    {
        const string Vars = @"<VARIABLE id=""t_level""><LABEL><string>Level</string></LABEL><CLASS><DYNAMIC/></CLASS><TYPE><FLOAT/></TYPE><HANDLING><READ/></HANDLING></VARIABLE>
<VARIABLE id=""t_count""><LABEL><string>Count</string></LABEL><CLASS><CONTAINED/></CLASS><TYPE><UNSIGNED_INTEGER size=""2""/></TYPE><HANDLING><READ/></HANDLING></VARIABLE>
<ARRAY id=""t_arr""><TYPE><reference ref=""t_level""/></TYPE><NUMBER_OF_ELEMENTS><integer>3</integer></NUMBER_OF_ELEMENTS></ARRAY>
";

        static string Tokenize(string items, out string dir)
        {
            string folder = Run.NewFolder();
            File.WriteAllText(Path.Combine(folder, "t.xml"), Run.Description("0x4A5", Vars + items));
            dir = Path.Combine(folder, "Release", "00001A", "04A5");
            return Run.WelviVan("-S \"" + folder + "\" -X t.xml -a -T -W 1", folder);
        }

        // The columns of each row of a table in the .tbl listing; header lines follow its title.
        static string[][] Rows(string dir, string title, int header)
        {
            var lines = File.ReadAllLines(Path.Combine(dir, "1A_4A5_1_1.tbl"));
            int at = System.Array.FindIndex(lines, l => l.StartsWith(title));
            return lines.Skip(at + 2 + header).TakeWhile(l => l.Trim() != "")
                .Select(l => l.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)).ToArray();
        }

        [Fact]
        public void FailingPartFailsItsItem()
        {
            // "t_level[x]" cannot be encoded (a variable takes only an integer index); each item
            // holds one such part ahead of good ones, and t_nosuch is no symbol.
            string dir;
            string output = Tokenize(@"<METHOD id=""t_check""><LABEL><string>Check</string></LABEL><CLASS><INPUT/></CLASS><DEFINITION><code>return;</code></DEFINITION></METHOD>
<MENU id=""t_child_menu""><LABEL><string>Child</string></LABEL><ITEMS><menu_item><reference ref=""t_check""><reference ref=""t_level[x]""/></reference></menu_item></ITEMS></MENU>
<MENU id=""t_index_menu""><LABEL><string>Index</string></LABEL><ITEMS><menu_item><reference ref=""t_arr[t_nosuch]""/></menu_item></ITEMS></MENU>
<MENU id=""t_action_menu""><LABEL><string>Actions</string></LABEL><ITEMS><menu_item><reference ref=""t_level""/></menu_item></ITEMS>
<PRE_EDIT_ACTIONS><reference ref=""t_level[x]""/><reference ref=""t_check""/></PRE_EDIT_ACTIONS></MENU>
<RESPONSE_CODES id=""t_codes"">
<response_code><VALUE><integer>1</integer></VALUE><TYPE><WARNING/></TYPE><DESCRIPTION><string>Busy</string></DESCRIPTION></response_code>
<response_code><VALUE><integer>2</integer></VALUE><TYPE><MISC_ERROR/></TYPE><DESCRIPTION><string>Failed</string></DESCRIPTION></response_code>
</RESPONSE_CODES>
<COLLECTION id=""t_coll""><LABEL><string>Collection</string></LABEL><of_type><VARIABLE/></of_type><MEMBERS>
<member><member_identifier><reference ref=""T_COLL_A""/></member_identifier><member_reference><reference ref=""t_level[x]""/></member_reference></member>
<member><member_identifier><reference ref=""T_COLL_B""/></member_identifier><member_reference><reference ref=""t_count""/></member_reference></member>
</MEMBERS></COLLECTION>
<GRID id=""t_grid""><LABEL><string>Grid</string></LABEL><HANDLING><READ/></HANDLING><VECTORS>
<vector><string>Row</string><reference ref=""t_level[x]""/></vector></VECTORS></GRID>
", out dir);
            foreach (string item in new[] { "t_child_menu", "t_index_menu", "t_action_menu", "t_codes", "t_coll", "t_grid" })
                Assert.Contains("ItemName:" + item + "\n", output.Replace("\r", ""));
            Assert.Contains("ERROR: Tokenizing failed.", output);
        }

        [Fact]
        public void ElementRelationsKeepTheirUpdates()
        {
            // Element 0 causes both refreshes, element 1 only the first.
            string dir;
            string output = Tokenize(@"<REFRESH id=""t_r1""><cause_parameter><reference ref=""t_arr[0]""/><reference ref=""t_arr[1]""/></cause_parameter><effected_parameter><reference ref=""t_level""/></effected_parameter></REFRESH>
<REFRESH id=""t_r2""><cause_parameter><reference ref=""t_arr[0]""/></cause_parameter><effected_parameter><reference ref=""t_count""/></effected_parameter></REFRESH>
", out dir);
            Assert.DoesNotContain("ERROR", output);
            // t_arr has two element rows, so its element count is 2.
            Assert.Equal("2", Rows(dir, "PARAMETER TABLE", 3)[2][5]);
            Assert.Equal(2, Rows(dir, "PARAMETER ELEMENT TABLE", 2).Length);
            // Element 0's relation covers updates 0-1 (t_level, then t_count), element 1's update 2.
            Assert.Equal(new[] { "0 2", "2 1" }, Rows(dir, "RELATION TABLE", 2).Select(r => r[3] + " " + r[4]));
            Assert.Equal(new[] { "0", "1", "0" }, Rows(dir, "UPDATE TABLE", 2).Select(r => r[1]));
        }
    }
}
