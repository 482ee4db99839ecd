/*
 * Exercises Tokenizer item classes in this process. A tokenizer is initialized on a small XML
 * description written to a fresh folder, items are processed from its description node, and their
 * methods are then called directly. One test instead runs WelviVan on such a file and checks its
 * output. Every description starts with the float variable level, which the items reference.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Tokenizer;
using Xunit;
using Tok = Tokenizer.Tokenizer;

namespace Tests
{
    // The item objects' own rules, called on a tokenizer set up in this process, and one run.
    public class ItemTests
    {
        /// <summary>
        /// A readable dynamic float variable that the items below reference; Write puts it before
        /// them.
        /// </summary>
        const string Level = @"<VARIABLE id=""level""><LABEL><string>Level</string></LABEL><CLASS><DYNAMIC/></CLASS><TYPE><FLOAT/></TYPE><HANDLING><READ/></HANDLING></VARIABLE>
";

        static string Write(string dir, string items)
        {
            string path = Path.Combine(dir, "i.xml");
            // Describes device type 0x4A4 with level followed by the given items.
            File.WriteAllText(path, Run.Description("0x4A4", Level + items));
            return path;
        }

        [Fact]
        public void FormatObjectGivesTheSameBytesEachCall()
        {
            var format = new FormatObject();
            // Assert.Equal compares the arrays element by element, so a second call must give the
            // same bytes as the first.
            Assert.Equal(format.GetBytes(), format.GetBytes());
        }

        [Fact]
        public void RelationWithAnUndefinedReferenceFailsOnEveryCall()
        {
            // "flow" is no item, so each list fails after "level" was already added.
            string dir = Run.NewFolder();
            var tok = new Tok { OutputDir = dir + "/", XMLFile = Write(dir,
                @"<UNIT id=""u""><cause_parameter><reference ref=""level""/><reference ref=""flow""/></cause_parameter>
<effected_parameter><reference ref=""level""/><reference ref=""flow""/></effected_parameter></UNIT>
<WRITE_AS_ONE id=""w""><REFERENCES><reference ref=""level""/><reference ref=""flow""/></REFERENCES></WRITE_AS_ONE>
") };
            // The tokenizer is passed to its own Initialize, which must return Ok before its
            // DescNode can be searched for items.
            Assert.Equal(Error.Ok, tok.Initialize(tok));

            var unit = new UNIT();
            unit.Initialize(tok);
            // Each item is found in DescNode by its element name and processed from that node.
            unit.ProcessItem(tok.DescNode.SelectSingleNode("UNIT"));
            var wao = new WRITE_AS_ONE();
            wao.Initialize(tok);
            wao.ProcessItem(tok.DescNode.SelectSingleNode("WRITE_AS_ONE"));

            List<RelationElement> list;
            // Looping twice checks that a failed list leaves no state that lets the second call
            // succeed.
            for (int call = 0; call < 2; call++)
            {
                Assert.NotEqual(Error.Ok, unit.GetLeftRelation(out list));
                Assert.NotEqual(Error.Ok, unit.GetRightRelation(out list));
                Assert.NotEqual(Error.Ok, wao.GetReferenceList(out list));
            }
        }

        [Fact]
        public void UnknownMenuAccessFailsTheRun()
        {
            string dir = Run.NewFolder();
            Write(dir, @"<MENU id=""m""><LABEL><string>Menu</string></LABEL><ACCESS><OFF_LINE/></ACCESS>
<ITEMS><menu_item><reference ref=""level""/></menu_item></ITEMS></MENU>
");
            // OFF_LINE under ACCESS is not an accepted menu access, so the whole run reports that
            // tokenizing failed.
            Assert.Contains("ERROR: Tokenizing failed.", Run.WelviVan("-X i.xml -a", dir));
        }

        [Fact]
        public void ThrownSubsystemFailureIsNotOk()
        {
            // Never initialized: the first subsystem call throws.
            Assert.NotEqual(Error.Ok, new Tok().Process());
            // Uninitialize on a tokenizer that was never set up must also return an error rather
            // than let the exception escape.
            Assert.NotEqual(Error.Ok, new Tok().Uninitialize());
        }
    }
}
