/*
 * Feeds expression strings to RPNConverter and reads back the resulting RPN symbols. It also runs
 * WelviVan on a description whose menu conditions name arrays without an index. The Rpn helper
 * runs each conversion on a worker task with a time limit, so an endless loop fails a test instead
 * of stalling the run.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tokenizer;
using Xunit;

namespace Tests
{
    // Expression text as the tokenizer takes it from an <expression> element or an IF's expr attribute.
    public class ExpressionTests
    {
        // The RPN symbols of expr; a conversion that does not end within five seconds fails.
        static string Rpn(string expr)
        {
            var conv = new RPNConverter();
            // On timeout the task cannot be stopped and keeps running in the background; the
            // assertion alone fails.
            Assert.True(Task.Run(() => conv.ConvertToRPN(expr)).Wait(5000), "ConvertToRPN hangs on " + expr);
            // Symbols are space-separated in output order; for example, 1.5-2 gives "1.5 2 -".
            return string.Join(" ", conv.RPNElements.Select(s => s.m_strSymbol));
        }

        [Fact]
        public void UnclosedStringOrBracketAndSuperscriptDigitEndTheConversion()
        {
            // The unclosed string ends the conversion, but what was read so far is still emitted,
            // so == comes after its two operands.
            Assert.Equal("mode on ==", Rpn("mode == \"on"));
            Assert.Equal("pressure_label", Rpn("[pressure_label"));
            // Conversion stops at the superscript two, leaving just limit.
            Assert.Equal("limit", Rpn("limit\u00B2"));
        }

        [Fact]
        public void SignAfterADecimalIsAnOperatorAndInTheExponentPartOfTheNumber()
        {
            // The minus after a decimal number is a binary operator, not the sign of 2.
            Assert.Equal("1.5 2 -", Rpn("1.5-2"));
            Assert.Equal("0.5 limit +", Rpn("0.5+limit"));
            // Inside 2.5e-3 the minus belongs to the exponent, so the whole literal stays one
            // symbol.
            Assert.Equal("2.5e-3 limit *", Rpn("2.5e-3*limit"));
        }

        [Fact]
        public void ArrayAndItemArrayNamedWithoutIndexInAMenuConditionAreTokenized()
        {
            // b_values is an array of three b_level values and b_items an item array with one
            // element. Each menu's IF compares one of them, without an index, with 2.
            string xml = Run.Description("0x4A3", @"<VARIABLE id=""b_level""><LABEL><string>Level</string></LABEL><CLASS><DYNAMIC/></CLASS><TYPE><FLOAT/></TYPE><HANDLING><READ/></HANDLING></VARIABLE>
<ARRAY id=""b_values""><TYPE><reference ref=""b_level""/></TYPE><NUMBER_OF_ELEMENTS><integer>3</integer></NUMBER_OF_ELEMENTS></ARRAY>
<ARRAY id=""b_items""><of_type><VARIABLE/></of_type><ELEMENTS><element><element_index><integer>0</integer></element_index>
<element_reference><reference ref=""b_level""/></element_reference></element></ELEMENTS></ARRAY>
<MENU id=""b_menu""><LABEL><string>Values</string></LABEL><STYLE><GROUP/></STYLE>
<ITEMS><IF expr=""b_values &gt; 2""><menu_item><reference ref=""b_level""/></menu_item></IF></ITEMS></MENU>
<MENU id=""c_menu""><LABEL><string>Items</string></LABEL><STYLE><GROUP/></STYLE>
<ITEMS><IF expr=""b_items &gt; 2""><menu_item><reference ref=""b_level""/></menu_item></IF></ITEMS></MENU>
");
            string dir = Run.NewFolder();
            File.WriteAllText(Path.Combine(dir, "e.xml"), xml);
            // -X names the description XML directly instead of an EDD file. No converter folder is
            // added to PATH for this run.
            string output = Run.WelviVan("-S \"" + dir + "\" -X e.xml -a -T -W 1", dir);
            Assert.DoesNotContain("ERROR", output);
            // output is the failure message, so a missing .pbo shows what WelviVan printed.
            Assert.True(File.Exists(Path.Combine(dir, "Release", "00001A", "04A3", "1A_4A3_1_1.pbo")), output);
        }
    }
}
