/*
 * Moves alert and variable definitions between an XML document shaped as
 * /AlertsRoot/VariableList/Variable and Windows Forms grids. Each Variable is found by its Name
 * child, but other fields are read by child position, in the order Name, Size, Type, Label, with
 * an AlertList of Alert elements whose children are Value, AlarmString, Severity, ExtendedHelpText
 * and DDHelpText. The alert grid is filled by MakeAlertList or PutXmlAlerts2Grid and extended by
 * NewAlert. SaveAlerts then empties the variable's AlertList and rewrites it from the checked
 * rows. The methods change the document or grid they receive and return that same object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace EDDLAlertUtil
{
    /// <summary>
    /// Holds no state besides constants, so one instance can serve any document and grid.
    /// </summary>
    class CProfibus
    {
        //----------------------------------------------------------------


        #region Private Constants

        private const string VALUE_ALERT_DEFAULT_ID = "Abnormal";

        /// <summary>
        /// Element names that SaveAlerts writes. Its append order must match the child indices
        /// PutXmlAlerts2Grid reads back.
        /// </summary>
        private const string NODE_ALERT = "Alert";
        private const string NODE_VALUE = "Value";
        private const string NODE_ALMSTRING = "AlarmString";
        private const string NODE_SEVERITY = "Severity";
        private const string NODE_EXTHELP = "ExtendedHelpText";
        private const string NODE_DDHELP = "DDHelpText";

        #endregion

        #region "Public methods"

        //-------------------------------------------------------------------------------
        public DataGridViewRow MakeVariable(Form frm, DataGridViewRow oRow)
        {
            // Any of these four stays null when the form has no control with the matching name,
            // and null is then written to the cell.
            string VarSize = null,
                   VarType = null,
                   VarLabel = null,
                   VarName = null;

            // Only the form's direct child controls are scanned, so a control placed inside a
            // panel or group box is not seen. ToUpper makes the name match case-insensitive.
            foreach (Control oCtrl in frm.Controls)
            {
                if (oCtrl is TextBox)
                {
                    switch (oCtrl.Name.ToUpper())
                    {
                        case "TXTLABEL":
                            VarLabel = ((TextBox)oCtrl).Text;
                            break;
                        case "TXTNAME":
                            VarName = ((TextBox)oCtrl).Text;
                            break;
                    }
                }
                if (oCtrl is ComboBox)
                {
                    switch (oCtrl.Name.ToUpper())
                    {
                        case "CMBSIZE":
                            VarSize = ((ComboBox)oCtrl).Text;
                            break;
                        case "CMBTYPE":
                            VarType = ((ComboBox)oCtrl).Text;
                            break;
                    }
                }
            }
            // The cell order Name, Size, Type, Label is the same as the Variable child order that
            // PutXmlVariables2Grid copies into the grid.
            oRow.Cells[0].Value = VarName;
            oRow.Cells[1].Value = VarSize;
            oRow.Cells[2].Value = VarType;
            oRow.Cells[3].Value = VarLabel;

            // Selection on other rows is left as it was.
            oRow.Selected = true;
            return oRow;
        }

        // --------------------------------------------------------------------
        //
        // This function will remove an alert from the xml file.
        //
        public XmlDocument RemoveAlertInXml(XmlDocument XmlDoc, string strVarName, string strAlertValue)
        {
            XmlNode childNode = null;
            StringBuilder sb = new StringBuilder();
            string strFullXPath = null;

            // Both keys are trimmed. For example, " Temp " and "4" give
            // /AlertsRoot/VariableList/Variable[Name='Temp']/AlertList/Alert[Value='4']. XPath
            // compares the Value text as a string, so a stored "04" would not match "4".
            sb.AppendFormat("/AlertsRoot/VariableList/Variable[Name='{0}']/AlertList/Alert[Value='{1}']", strVarName.Trim(), strAlertValue.Trim());
            strFullXPath = sb.ToString();

            // Only the first match is taken, so a duplicate alert value needs repeated calls to
            // remove every copy. When nothing matches, the document is returned unchanged.
            childNode = XmlDoc.DocumentElement.SelectSingleNode(strFullXPath);
            if (childNode != null)
            {
                childNode.ParentNode.RemoveChild(childNode);
            }

            return XmlDoc;
        }
        // --------------------------------------------------------------------
        //
        // This function will change var name in xml file according to new variable name.
        //
        public XmlDocument ChangeVarNameInXml(XmlDocument XmlDoc, string strOldVarName, string strNewVarName)
        {
            XmlNodeList childNodes = null;
            StringBuilder sb = new StringBuilder();
            string strFullXPath = null;

            sb.AppendFormat("/AlertsRoot/VariableList/Variable[Name='{0}']", strOldVarName.Trim());
            strFullXPath = sb.ToString();

            // All matches are collected, but only the first is renamed.
            childNodes = XmlDoc.SelectNodes(strFullXPath);
            if (childNodes.Count > 0)
            {
                // Assumes Name is the Variable's first child node. ChildNodes counts every node,
                // so whitespace or comment nodes kept at load time would shift this index. The old
                // name is trimmed for the lookup, but the new name is stored exactly as passed.
                childNodes[0].ChildNodes[0].InnerText = strNewVarName;
            }

            return XmlDoc;
        }

        // --------------------------------------------------------------------
        //
        // This function will change var label in xml file according to new variable label.
        //
        public XmlDocument ChangeVarLabelInXml(XmlDocument XmlDoc, string strVarName, string strOldVarLabel, string strNewVarLabel)
        {
            XmlNode childNode = null;
            StringBuilder sb = new StringBuilder();
            string strFullXPath = null;

            // The variable name is used untrimmed here, unlike in the other lookups, and the old
            // label must match as well. A label that changed elsewhere first therefore finds
            // nothing and leaves the document unchanged.
            sb.AppendFormat("/AlertsRoot/VariableList/Variable[Name='{0}' and Label='{1}']", strVarName, strOldVarLabel.Trim());
            strFullXPath = sb.ToString();

            childNode = XmlDoc.DocumentElement.SelectSingleNode(strFullXPath);
            if (childNode != null)
            {
                // Label is taken as the fourth child, index 3.
                childNode.ChildNodes[3].InnerText = strNewVarLabel;
            }
            return XmlDoc;
        }

        // --------------------------------------------------------------------
        //
        // This function will change var size in xml file according to new variable size.
        //
        public XmlDocument ChangeVarSizeInXml(XmlDocument XmlDoc, string strVarName, string strVarSize)
        {
            XmlNode childNode = null;
            StringBuilder sb = new StringBuilder();
            string strFullXPath = null;

            // Size is selected by element name rather than by position, so the layout of the other
            // children does not matter here.
            sb.AppendFormat("/AlertsRoot/VariableList/Variable[Name='{0}']/Size", strVarName.Trim());
            strFullXPath = sb.ToString();

            childNode = XmlDoc.DocumentElement.SelectSingleNode(strFullXPath);
            if (childNode != null)
            {
                childNode.InnerText = strVarSize;
            }
            return XmlDoc;
        }

        // --------------------------------------------------------------------
        //
        // This function will change var type in xml file according to new variable type.
        //
        public XmlDocument ChangeVarType(XmlDocument xmlDoc, string strVarName, string strOldType, string strNewType)
        {
            XmlNode childNode = null;
            StringBuilder sb = new StringBuilder();
            string strFullXPath = null;

            // Matching on the old type too means the write happens only when the stored type is
            // what the caller expects.
            sb.AppendFormat("/AlertsRoot/VariableList/Variable[Name='{0}' and Type='{1}']", strVarName.Trim(), strOldType.Trim());
            strFullXPath = sb.ToString();

            childNode = xmlDoc.DocumentElement.SelectSingleNode(strFullXPath);
            if (childNode != null)
            {
                // Type is taken as the third child, index 2.
                childNode.ChildNodes[2].InnerText = strNewType;
            }

            return xmlDoc;
        }

        // --------------------------------------------------------------------
        //
        // This function will put xml file data to grdAlerts.
        //
        public DataGridView PutXmlAlerts2Grid(string sVarName, string sSize, XmlDocument xmlDoc, DataGridView oAlerts, Boolean IsBitEnum)
        {
            XmlNode alertListNode = null;

            StringBuilder sb = new StringBuilder();

            String sXpath = null;

            long[] lstVals = null;
            // sSize is a byte count. For example, "2" gives 16 bits. A non-numeric size throws
            // here, before the try block.
            int sizeInBit = Convert.ToInt32(sSize) * 8;

            if (IsBitEnum)
            {
                // For a bit-enumerated variable this becomes a checklist of every single-bit value
                // 1, 2, 4 and so on up to 2^(bits-1). FindValueInList crosses entries off as
                // alerts are read. For other variables it stays null.
                lstVals = new long[sizeInBit];
                for (int i = 0; i <= sizeInBit - 1; i++)
                {
                    lstVals[i] = Convert.ToInt64(Math.Pow(2, i));
                }
            }

            sb.AppendFormat("/AlertsRoot/VariableList/Variable[Name='{0}']/AlertList", sVarName.Trim());
            sXpath = sb.ToString();

            // This is null when the variable or its AlertList is missing. The loop below then
            // fails, and the catch returns the grid with no rows added and its visibility
            // unchanged.
            alertListNode = xmlDoc.DocumentElement.SelectSingleNode(sXpath);

            //---
            try
            {
                oAlerts.Columns[0].Visible = IsBitEnum;
                foreach (XmlNode node in alertListNode.ChildNodes)
                {
                    // The alert children are read by position in the order SaveAlerts writes them.
                    // A Value that does not parse as Int64 ends the load at that alert, and rows
                    // already added stay in the grid.
                    long lVal = Convert.ToInt64(node.ChildNodes[0].InnerText);
                    string sAlarmString = node.ChildNodes[1].InnerText;
                    string sSeverity = node.ChildNodes[2].InnerText;
                    string sExtHelp = node.ChildNodes[3].InnerText;
                    string sDDHelp = node.ChildNodes[4].InnerText;

                    int rownum = oAlerts.Rows.Add();
                    // Every alert stored in the XML starts checked, so SaveAlerts writes it back
                    // unless the user unchecks it.
                    oAlerts.Rows[rownum].Cells[0].Value = true;

                    oAlerts.Rows[rownum].Cells[1].Value = lVal;
                    // For bit-enumerated variables the value is fixed to its bit and cannot be
                    // edited.
                    oAlerts.Rows[rownum].Cells[1].ReadOnly = IsBitEnum;
                    // Marks this value as present so that no extra row is added for it below. For
                    // a non-bit variable the null list is passed through unchanged.
                    lstVals = FindValueInList(lstVals, lVal);


                    oAlerts.Rows[rownum].Cells[2].Value = sAlarmString;

                    // Converts the stored severity code to the display text that SaveAlerts maps
                    // back. An unrecognised code shows as the default and is saved as
                    // ALERT_ABNORM_ID.
                    switch (sSeverity)
                    {
                        case "ALERT_ABNORM_ID":
                            {
                                oAlerts.Rows[rownum].Cells[3].Value = VALUE_ALERT_DEFAULT_ID;
                                break;
                            }

                        case "ALERT_ADVISE_ID":
                            {
                                oAlerts.Rows[rownum].Cells[3].Value = "Advisory";
                                break;
                            }

                        case "ALERT_FAILED_ID":
                            {
                                oAlerts.Rows[rownum].Cells[3].Value = "Failed";
                                break;
                            }

                        case "ALERT_MAINT_ID":
                            {
                                oAlerts.Rows[rownum].Cells[3].Value = "Maintenance";
                                break;
                            }

                        default:
                            {
                                oAlerts.Rows[rownum].Cells[3].Value = VALUE_ALERT_DEFAULT_ID;
                                break;
                            }
                    }

                    // Extended help goes to column 5 and DD help to column 4, the reverse of their
                    // XML order.
                    oAlerts.Rows[rownum].Cells[5].Value = sExtHelp;
                    oAlerts.Rows[rownum].Cells[4].Value = sDDHelp;
                }
                oAlerts.Visible = true;

                {
                    // Adds an unchecked row for each bit that had no alert. For example, with size
                    // 1 and stored alerts 1 and 4, rows for 2, 8, 16, 32, 64 and 128 are added
                    // with no text or severity. The grid is not cleared first, so rows already in
                    // it remain.
                    if (IsBitEnum)
                    {
                        for (int j = 0; j <= lstVals.Length - 1; j++)
                        {
                            if (lstVals[j] != -1)
                            {
                                int rownum = oAlerts.Rows.Add();

                                oAlerts.Rows[rownum].Cells[0].Value = false;
                                oAlerts.Rows[rownum].Cells[1].Value = Convert.ToInt64(Math.Pow(2, j));
                                oAlerts.Rows[rownum].Cells[1].ReadOnly = true;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
            }
            //
            return oAlerts;
        }

        //--------------------------------------------------------------------
        //
        // This function will add new alert if there are some None Alert variables
        //
        public DataGridView MakeAlertList(string sByteSize, string VarType, DataGridView oAlerts)
        {
            // A non-numeric size throws before the grid is touched.
            int ByteSize = Convert.ToInt32(sByteSize);
            int sizeInBit = ByteSize * 8;
            long newValue = 0;

            // Unlike PutXmlAlerts2Grid, this replaces any existing rows.
            oAlerts.Rows.Clear();

            // Only this exact, case-sensitive type string produces per-bit rows.
            Boolean is_bit_enum = (VarType == "bit-enumerated");
            if (is_bit_enum)
            {
                // Creates one checked, read-only row per bit. For example, a size of 2 gives 16
                // rows with values 1 through 32768.
                for (int i = 0; i < sizeInBit; i++)
                {
                    newValue = Convert.ToInt64(Math.Pow(2, i));

                    int nRowNum = oAlerts.Rows.Add();

                    oAlerts.Rows[nRowNum].Cells[0].Value = true;
                    oAlerts.Rows[nRowNum].Cells[1].ReadOnly = true;
                    oAlerts.Rows[nRowNum].Cells[1].Value = newValue;

                    oAlerts.Rows[nRowNum].Cells[2].Value = "NONE";
                    oAlerts.Rows[nRowNum].Cells[3].Value = VALUE_ALERT_DEFAULT_ID;
                    oAlerts.Rows[nRowNum].Cells[4].Value = "";
                    oAlerts.Rows[nRowNum].Cells[5].Value = "";
                }
            }
            else
            {
                // Creates a single editable row whose value starts at 0.
                int nRowNum = oAlerts.Rows.Add();

                oAlerts.Rows[nRowNum].Cells[0].Value = true;
                oAlerts.Rows[nRowNum].Cells[1].ReadOnly = false;
                oAlerts.Rows[nRowNum].Cells[1].Value = newValue;

                oAlerts.Rows[nRowNum].Cells[2].Value = "NONE";
                oAlerts.Rows[nRowNum].Cells[3].Value = VALUE_ALERT_DEFAULT_ID;
                oAlerts.Rows[nRowNum].Cells[4].Value = "";
                oAlerts.Rows[nRowNum].Cells[5].Value = "";
            }
            // The checkbox column is shown only for bit-enumerated variables. Other rows stay
            // checked and are always saved.
            oAlerts.Columns[0].Visible = is_bit_enum;
            return oAlerts;
        }

        //--------------------------------------------------------------------
        //
        // This function will save all alerts in xml file
        //
        public XmlDocument SaveAlerts(DataGridView grdAlerts, string sVarName, XmlDocument oXmlDoc)
        {
            StringBuilder sbXPath = null;
            string sXpath = null;
            XmlDocument xmlDoc = null;
            XmlNode pNode = null;
            XmlNode newNode = null;

            // Empties the AlertList first so that the rows below replace the old alerts instead of
            // adding to them. The variable name is used untrimmed here and in the XPath below.
            xmlDoc = RemoveAlerts(oXmlDoc, sVarName);

            foreach (DataGridViewRow dataGridViewRow in grdAlerts.Rows)
            {
                bool chked = true;
                DataGridViewCheckBoxCell oChked = (DataGridViewCheckBoxCell)dataGridViewRow.Cells[0];
                try
                {
                    // Unboxing a null cell value throws, and the catch then treats that row as
                    // checked.
                    chked = (bool)oChked.Value;
                }
                catch (Exception ex)
                {
                    chked = true;
                }

                // Only checked rows are written. For non-bit variables every row is created with
                // the check value true.
                if (chked)
                {
                    sbXPath = new StringBuilder();
                    sbXPath.AppendFormat("/AlertsRoot/VariableList/Variable[Name='{0}']/AlertList", sVarName);
                    sXpath = sbXPath.ToString();

                    // The variable must already have an AlertList element, because the new Alert
                    // is appended to it.
                    pNode = xmlDoc.DocumentElement.SelectSingleNode(sXpath);
                    newNode = xmlDoc.CreateElement(NODE_ALERT);

                    XmlElement nodeVal = xmlDoc.CreateElement(NODE_VALUE);
                    XmlElement nodeAlrmStr = xmlDoc.CreateElement(NODE_ALMSTRING);
                    XmlElement nodeSeverity = xmlDoc.CreateElement(NODE_SEVERITY);
                    XmlElement nodeExtHelp = xmlDoc.CreateElement(NODE_EXTHELP);
                    XmlElement nodeDDHelp = xmlDoc.CreateElement(NODE_DDHELP);

                    // The value cell must hold a value, since it is converted with ToString
                    // without a null check.
                    nodeVal.InnerText = dataGridViewRow.Cells[1].Value.ToString();
                    nodeAlrmStr.InnerText = dataGridViewRow.Cells[2].Value == null ? "" : dataGridViewRow.Cells[2].Value.ToString();

                    // This is the reverse of the mapping in PutXmlAlerts2Grid. A display value
                    // outside these four, or none as on a bit row PutXmlAlerts2Grid added, leaves
                    // the Severity element empty.
                    switch (dataGridViewRow.Cells[3].Value == null ? "" : dataGridViewRow.Cells[3].Value.ToString())
                    {
                        case VALUE_ALERT_DEFAULT_ID:
                            nodeSeverity.InnerText = "ALERT_ABNORM_ID";
                            break;

                        case "Advisory":
                            nodeSeverity.InnerText = "ALERT_ADVISE_ID";
                            break;

                        case "Failed":
                            nodeSeverity.InnerText = "ALERT_FAILED_ID";
                            break;

                        case "Maintenance":
                            nodeSeverity.InnerText = "ALERT_MAINT_ID";
                            break;
                    }

                    nodeExtHelp.InnerText = dataGridViewRow.Cells[5].Value == null ? "" : dataGridViewRow.Cells[5].Value.ToString();
                    nodeDDHelp.InnerText = dataGridViewRow.Cells[4].Value == null ? "" : dataGridViewRow.Cells[4].Value.ToString();

                    // This child order is what PutXmlAlerts2Grid's positional reads expect.
                    newNode.AppendChild(nodeVal);
                    newNode.AppendChild(nodeAlrmStr);
                    newNode.AppendChild(nodeSeverity);
                    newNode.AppendChild(nodeExtHelp);
                    newNode.AppendChild(nodeDDHelp);

                    pNode.AppendChild(newNode);
                }
            }

            return xmlDoc;
        }

        //--------------------------------------------------------------------
        //
        // This function will remove all alert from xml file for current variable.
        //
        private XmlDocument RemoveAlerts(XmlDocument xmlDoc, string sVarName)
        {
            StringBuilder sbXPath = new StringBuilder();
            String sXpath = null;
            XmlNode pNode = null;
            XmlNode childNode = null;

            sbXPath.AppendFormat("/AlertsRoot/VariableList/Variable[Name='{0}']/AlertList", sVarName);
            sXpath = sbXPath.ToString();

            pNode = xmlDoc.DocumentElement.SelectSingleNode(sXpath);

            if (pNode != null)
            {
                // Always removes index 0 because ChildNodes is live and shrinks on each removal.
                // Every child node is removed, including any whitespace or comment nodes.
                while (pNode.ChildNodes.Count > 0)
                {
                    childNode = pNode.ChildNodes[0];
                    pNode.RemoveChild(childNode);
                }
            }

            return xmlDoc;
        }

        //--------------------------------------------------------------------
        //
        // This function will add new alert at grid
        //
        public DataGridView NewAlert(DataGridView grdAlerts, uint lMaxNumberValue)
        {
            uint uNewId = 0;
            Boolean bFound;

            // Nothing is added once the row count reaches lMaxNumberValue. This also guarantees
            // that at least one value in [0, max) is still unused.
            if ((uint)grdAlerts.Rows.Count < lMaxNumberValue)
            {
                foreach (DataGridViewRow dataGridViewRow in grdAlerts.Rows)
                {
                    // Rewrites every value as UInt32 so that later reads compare numbers
                    // consistently. This throws if any value cell is empty or not a non-negative
                    // integer.
                    dataGridViewRow.Cells[1].Value = Convert.ToUInt32(dataGridViewRow.Cells[1].Value.ToString());
                    dataGridViewRow.Selected = false;
                }

                if (grdAlerts.Rows.Count > 0)
                {
                    // The proposed value is the last row's value plus one. For example, a last
                    // value of 7 gives 8. An empty grid keeps 0.
                    uNewId = Convert.ToUInt32(grdAlerts.Rows[grdAlerts.Rows.Count - 1].Cells[1].Value.ToString()) + 1;
                }

                // When the proposal reaches the limit, random values in [0, max) are drawn until
                // one is unused. The check at 466 ensures such a value exists.
                if (uNewId >= lMaxNumberValue)
                {
                    bFound = false;
                    while (!bFound)
                    {
                        uNewId = (uint)RandomNumber(0, lMaxNumberValue);
                        // A collision breaks out of the scan and a new value is drawn. Getting
                        // through the last row with no match ends the search.
                        for (int j = 0; j <= grdAlerts.Rows.Count - 1; ++j)
                        {
                            if (Convert.ToUInt32(grdAlerts.Rows[j].Cells[1].Value.ToString()) == uNewId)
                            {
                                break;
                            }
                            else
                            {
                                if (j == grdAlerts.Rows.Count - 1)
                                {
                                    bFound = true;
                                }
                            }
                        }
                    }
                }
                int nRowNum = grdAlerts.Rows.Add();

                grdAlerts.Rows[nRowNum].Cells[0].Value = true;
                grdAlerts.Rows[nRowNum].Cells[1].Value = uNewId;
                grdAlerts.Rows[nRowNum].Cells[1].ReadOnly = false;
                grdAlerts.Rows[nRowNum].Cells[2].Value = "NONE";
                grdAlerts.Rows[nRowNum].Cells[3].Value = VALUE_ALERT_DEFAULT_ID;
                grdAlerts.Rows[nRowNum].Cells[4].Value = "";
                grdAlerts.Rows[nRowNum].Cells[5].Value = "";

                grdAlerts.Rows[nRowNum].Selected = true;
                // Puts the cursor on the new row's value cell so it can be edited at once.
                grdAlerts.CurrentCell = grdAlerts[1, nRowNum];
            }
            return grdAlerts;
        }

        //--------------------------------------------------------------------
        //
        // This function return uint value Random Number in Range(min and max)
        //
        private int RandomNumber(uint min, uint max)
        {
            // Conversion throws if a bound exceeds int.MaxValue. Random.Next excludes the upper
            // bound, so min 0 and max 16 give a value from 0 to 15.
            int nmin = Convert.ToInt32(min);
            int nmax = Convert.ToInt32(max);
            Random objRandom = new Random();
            return objRandom.Next(nmin, nmax);
        }

        /// <summary>
        /// Replaces the first entry equal to nValue with -1 and changes the array in place. -1 is
        /// not a power of two, so it cannot be mistaken for a bit value. A null array reaches the
        /// catch and is returned as null.
        /// </summary>
        private long[] FindValueInList(long[] lstValues, long nValue)
        {
            try
            {
                for (int i = 0; i <= lstValues.Length - 1; i++)
                {
                    if (lstValues[i] == nValue)
                    {
                        lstValues[i] = -1;
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
            }
            return lstValues;
        }
        public DataGridView PutXmlVariables2Grid(XmlDocument xmlDoc, DataGridView grdVars)
        {
            // Rows are appended without clearing the grid. The first four children of each
            // Variable fill cells 0 to 3 in the order Name, Size, Type, Label.
            string xpath = "/AlertsRoot/VariableList/Variable";

            XmlNodeList nodeList = null;

            // When no Variable matches, SelectNodes returns an empty list and no rows are added.
            nodeList = xmlDoc.DocumentElement.SelectNodes(xpath);
            if (nodeList != null)
            {
                foreach (XmlNode node in nodeList)
                {
                    int rownum = grdVars.Rows.Add();
                    grdVars.Rows[rownum].Cells[0].Value = node.ChildNodes[0].InnerText;
                    grdVars.Rows[rownum].Cells[1].Value = node.ChildNodes[1].InnerText;
                    grdVars.Rows[rownum].Cells[2].Value = node.ChildNodes[2].InnerText;
                    grdVars.Rows[rownum].Cells[3].Value = node.ChildNodes[3].InnerText;
                }
            }

            return grdVars;
        }
        //-------------------------------------------------------------------------------
        #endregion

        //----------------------------------------------------------------
    }
}
