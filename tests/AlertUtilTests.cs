/*
 * Tests the alert editor's main window on a fresh copy of the sample alerts file. Each test acts
 * through button clicks, grid cell edits and the variable dialog, then checks either the grids'
 * cell text or the XML the window writes back. Open copies the sample and stores its path in the
 * shared file field, which Saved reloads after clicking Save, so Open must run before Saved. Get
 * and Column flatten XML node texts and grid columns into comma-joined strings, so each
 * expectation is a single string compare. The last tests call CProfibus directly on the window's
 * alert grid without opening a file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using EDDLAlertUtil;
using Xunit;

namespace Tests
{
    // Drives the alert utility's main window as a user does: buttons, grid cells, the variable dialog.
    public class AlertUtilTests
    {
        /// <summary>
        /// Path of the document the current test edits; Open sets it, a test may reassign it before
        /// SaveFile, and Saved reads it to reload what Save wrote.
        /// </summary>
        string file;

        // A shown window with a copy of samples/alerts.xml open; variable 0 is enumerated, 1 bit-enumerated.
        frmMain Open()
        {
            // Each call gets its own new folder, so the sample is never modified and tests never
            // read each other's saves.
            file = Path.Combine(Run.NewFolder(), "alerts.xml");
            File.Copy(Path.Combine(Run.Samples, "alerts.xml"), file);
            var f = new frmMain();
            // Shown before the file is opened, so the grids have a window when rows load and when
            // tests later set current cells and begin edits.
            f.Show();
            f.OpenFile(file);
            return f;
        }

        XmlDocument Saved(frmMain f)
        {
            // Saves through the Save button rather than a method, then reloads the path in file,
            // so the result is what the button wrote to disk.
            f.btnSave.PerformClick();
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        static string Get(XmlDocument doc, string var, string what)
        {
            // The variable name goes into the XPath as given, and what may be a nested path. Two
            // alerts valued 0 and 1 under device_status give "0,1" for AlertList/Alert/Value, and
            // no match gives an empty string.
            var nodes = doc.SelectNodes("/AlertsRoot/VariableList/Variable[Name='" + var + "']/" + what).Cast<XmlNode>();
            return string.Join(",", nodes.Select(n => n.InnerText));
        }

        static string Column(DataGridView g, int col)
        {
            // Convert.ToString turns a null cell into an empty string, so an empty cell still
            // takes its slot between commas.
            return string.Join(",", g.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[col].Value)));
        }

        /// <summary>
        /// Setting the current cell in column 1 moves the selection to that row, as clicking it
        /// would.
        /// </summary>
        static void Select(DataGridView g, int row) { g.CurrentCell = g[1, row]; }

        // Types text into a cell through the grid's editing control, as a user does.
        static void Edit(DataGridView g, int col, int row, string text)
        {
            g.CurrentCell = g[col, row];
            g.BeginEdit(true);
            // The text goes to the editing control rather than to the cell's Value, so it is
            // committed through EndEdit the way typed input is.
            g.EditingControl.Text = text;
            g.EndEdit();
        }

        [Fact]
        public void OpenListsVariablesAndSelectingOneListsItsAlerts()
        {
            using (var f = Open())
            {
                // Variable 0 is enumerated, so its alerts show the file's plain values 0 and 1.
                Assert.Equal("device_status,diagnosis", Column(f.grdVars, 0));
                Assert.Equal("0,1", Column(f.grdAlerts, 1));
                Assert.Equal("NONE,Sensor failure", Column(f.grdAlerts, 2));
                Select(f.grdVars, 1);
                // For the bit-enumerated variable, the file's values 1 and 4 come first, followed
                // by the remaining single bits of one byte, 2 up to 128.
                Assert.Equal("1,4,2,8,16,32,64,128", Column(f.grdAlerts, 1));
            }
        }

        [Fact]
        public void ClickOnAVariablesRowHeaderListsItsAlerts()
        {
            using (var f = Open())
            {
                var row = f.grdVars.GetRowDisplayRectangle(1, false);
                // The point is the middle of row 1's header: half the header width across, and
                // half-way down the row's display rectangle.
                var click = new MouseEventArgs(MouseButtons.Left, 1, f.grdVars.RowHeadersWidth / 2, row.Top + row.Height / 2, 0);
                // The protected mouse handlers are invoked by reflection in down, click, up order
                // to replay a real click on the row header.
                foreach (string m in new[] { "OnMouseDown", "OnMouseClick", "OnMouseUp" })
                    typeof(DataGridView).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.grdVars, new object[] { click });
                // A header click must both select the row and load that variable's alerts, just as
                // selecting a cell does.
                Assert.True(f.grdVars.Rows[1].Selected);
                Assert.Equal("1,4,2,8,16,32,64,128", Column(f.grdAlerts, 1));
            }
        }

        [Fact]
        public void NewDocumentWithAddedVariableSavesItsDefaultAlerts()
        {
            using (var f = Open())
            using (var dlg = new frmVariable())
            {
                // New empties the variable grid. The dialog is filled in code and never shown, and
                // AddVariable reads its fields.
                f.btnNew.PerformClick();
                Assert.Equal(0, f.grdVars.Rows.Count);
                dlg.txtName.Text = "level";
                dlg.txtLabel.Text = "Level";
                dlg.cmbSize.SelectedItem = "2";
                dlg.cmbType.SelectedItem = "unsigned";
                f.AddVariable(dlg);
                Assert.Equal("level", Column(f.grdVars, 0));
                // file is pointed at the new path before SaveFile, so that Saved reloads this
                // document after the Save button writes it again.
                file = Path.Combine(Run.NewFolder(), "new.xml");
                f.SaveFile(file);
                XmlDocument doc = Saved(f);
                Assert.Equal("level|2|unsigned|Level", string.Join("|", "Name,Size,Type,Label".Split(',').Select(n => Get(doc, "level", n))));
                // A newly added variable gets one default alert: value 0, text NONE and abnormal
                // severity.
                Assert.Equal("0|NONE|ALERT_ABNORM_ID", Get(doc, "level", "AlertList/Alert/Value") + "|" +
                             Get(doc, "level", "AlertList/Alert/AlarmString") + "|" + Get(doc, "level", "AlertList/Alert/Severity"));
            }
        }

        [Fact]
        public void NewAlertAppliedIsSavedAndDeletedAlertIsGone()
        {
            using (var f = Open())
            {
                // The new alert's value follows the last one: 1 + 1 = 2.
                f.btnNewAlert.PerformClick();
                Assert.Equal("0,1,2", Column(f.grdAlerts, 1));
                // Column 2 of row 2 holds the new alert's alarm string.
                f.grdAlerts[2, 2].Value = "Low supply";
                // Apply is clicked before saving, so the saved document holds the grid's rows.
                f.btnApply.PerformClick();
                // Each call to Saved clicks Save again, so every assertion reads a fresh write.
                Assert.Equal("0,1,2", Get(Saved(f), "device_status", "AlertList/Alert/Value"));
                Assert.Equal("NONE,Sensor failure,Low supply", Get(Saved(f), "device_status", "AlertList/Alert/AlarmString"));

                Select(f.grdAlerts, 1);
                f.btnDeleteAlert.PerformClick();
                // Deleting leaves the other values unchanged: 0 and 2 remain, with no renumbering.
                Assert.Equal("0,2", Column(f.grdAlerts, 1));
                // No Apply is clicked after the delete, yet the saved file already lacks value 1.
                Assert.Equal("0,2", Get(Saved(f), "device_status", "AlertList/Alert/Value"));
            }
        }

        [Fact]
        public void EditedVariableCellsAreSavedAndReopened()
        {
            using (var f = Open())
            {
                // Name, size, type and label, written into columns 0 to 3 of the first variable.
                string[] text = { "status", "2", "unsigned", "Status" };
                for (int col = 0; col < 4; col++)
                    Edit(f.grdVars, col, 0, text[col]);
                f.btnSave.PerformClick();
                // A second window reopens the saved file, so the check covers the round trip
                // through disk and not the first window's grids.
                using (var again = new frmMain())
                {
                    again.Show();
                    again.OpenFile(file);
                    Assert.Equal("status,2,unsigned,Status", string.Join(",", Enumerable.Range(0, 4).Select(c => again.grdVars[c, 0].Value)));
                    // The alerts still load under the new name, so they followed the rename.
                    Assert.Equal("0,1", Column(again.grdAlerts, 1));
                }
            }
        }

        [Fact]
        public void RenamingAVariableNotFoundUnderItsNameKeepsTheOthers()
        {
            using (var f = Open())
            using (var dlg = new frmVariable())
            {
                dlg.txtName.Text = "level ";   // found by its trimmed name only
                f.AddVariable(dlg);
                // Row 2 is the added variable. Renaming it must leave device_status and its saved
                // alerts untouched.
                Edit(f.grdVars, 0, 2, "tank");
                Assert.Equal("device_status,diagnosis,tank", Column(f.grdVars, 0));
                Assert.Equal("0,1", Get(Saved(f), "device_status", "AlertList/Alert/Value"));
            }
        }

        [Fact]
        public void BitEnumListsMissingBitsUncheckedAndSavesOnlyCheckedRows()
        {
            using (var f = Open())
            {
                Select(f.grdVars, 1);
                // Column 0, the check box column, is visible for this bit-enumerated variable.
                Assert.True(f.grdAlerts.Columns[0].Visible);
                // Values found in the file come checked, and the added missing bits come
                // unchecked.
                Assert.Equal("True,True,False,False,False,False,False,False", Column(f.grdAlerts, 0));
                f.btnApply.PerformClick();
                // Applying with nothing changed saves just the checked rows, 1 and 4.
                Assert.Equal("1,4", Get(Saved(f), "diagnosis", "AlertList/Alert/Value"));

                f.grdAlerts[0, 0].Value = false;   // value 1 left out
                f.grdAlerts[0, 2].Value = true;    // missing bit 2 taken in
                f.btnApply.PerformClick();
                // Saved order follows the grid rows: 4 from row 1, then 2 from row 2.
                Assert.Equal("4,2", Get(Saved(f), "diagnosis", "AlertList/Alert/Value"));
            }
        }

        [Fact]
        public void SeverityPickedInTheGridIsAppliedAndSaved()
        {
            using (var f = Open())
            {
                foreach (var v in new[] { Tuple.Create(0, "device_status"), Tuple.Create(1, "diagnosis") })
                {
                    Select(f.grdVars, v.Item1);
                    // Column 3 of row 1 is the second alert's severity cell. XPath addresses that
                    // alert as Alert[2] because XPath counts from 1.
                    f.grdAlerts.CurrentCell = f.grdAlerts[3, 1];
                    // BeginEdit has to succeed for EditingControl to be the severity combo box
                    // that the next line casts.
                    Assert.True(f.grdAlerts.BeginEdit(true));
                    ((ComboBox)f.grdAlerts.EditingControl).SelectedItem = "Maintenance";
                    f.grdAlerts.EndEdit();
                    f.btnApply.PerformClick();
                    // The name Maintenance is saved as ALERT_MAINT_ID, for enumerated and
                    // bit-enumerated variables alike.
                    Assert.Equal("ALERT_MAINT_ID", Get(Saved(f), v.Item2, "AlertList/Alert[2]/Severity"));
                }
            }
        }

        [Fact]
        public void SeverityIdsShowAsNamesAndSaveBackWithUnknownAsAbnormal()
        {
            using (var f = new frmMain())
            {
                var doc = new XmlDocument();
                // Five alerts with values 0 to 4, one for each of the four known severity ids plus
                // OTHER, which is none of them.
                doc.LoadXml("<AlertsRoot><VariableList><Variable><Name>v</Name><Size>1</Size><Type>enumerated</Type><Label/><AlertList>" +
                    string.Concat("ALERT_ABNORM_ID,ALERT_ADVISE_ID,ALERT_FAILED_ID,ALERT_MAINT_ID,OTHER".Split(',').Select((s, i) =>
                        "<Alert><Value>" + i + "</Value><AlarmString/><Severity>" + s + "</Severity><ExtendedHelpText/><DDHelpText/></Alert>")) +
                    "</AlertList></Variable></VariableList></AlertsRoot>");
                var cp = new CProfibus();
                cp.PutXmlAlerts2Grid("v", "1", doc, f.grdAlerts, false);
                // The unknown id OTHER is shown as Abnormal.
                Assert.Equal("Abnormal,Advisory,Failed,Maintenance,Abnormal", Column(f.grdAlerts, 3));
                cp.SaveAlerts(f.grdAlerts, "v", doc);
                // Saving maps the names back to ids, so OTHER's row returns as ALERT_ABNORM_ID.
                Assert.Equal("ALERT_ABNORM_ID,ALERT_ADVISE_ID,ALERT_FAILED_ID,ALERT_MAINT_ID,ALERT_ABNORM_ID", Get(doc, "v", "AlertList/Alert/Severity"));
            }
        }

        [Fact]
        public void NewAlertFollowsLastValueTakesTheFreeOneAtTheTopAndStopsAtTheMaximum()
        {
            using (var f = new frmMain())
            {
                var cp = new CProfibus();
                // Rows hold a check value and an alert value; these two have values 0 and 4.
                f.grdAlerts.Rows.Add(1, 0);
                f.grdAlerts.Rows.Add(1, 4);
                // With maximum 6, the value after the last one is 4 + 1 = 5.
                cp.NewAlert(f.grdAlerts, 6);
                Assert.Equal("0,4,5", Column(f.grdAlerts, 1));
                // After 5 the next value would be 6, the maximum, so a free lower value is used
                // instead.
                cp.NewAlert(f.grdAlerts, 6);
                Assert.Equal(4, f.grdAlerts.Rows.Count);
                // The fourth row must take one of the free values 1, 2 or 3; the test does not fix
                // which one.
                Assert.Contains(Column(f.grdAlerts, 1).Split(',')[3], new[] { "1", "2", "3" });
                // With maximum 4 no row is added.
                cp.NewAlert(f.grdAlerts, 4);
                Assert.Equal(4, f.grdAlerts.Rows.Count);
            }
        }
    }
}
