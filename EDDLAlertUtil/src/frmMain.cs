/*
 * Keeps an alerts XML document in memory, shows its variables as rows of grdVars and the current
 * variable's alerts as rows of grdAlerts, and passes the document and grids to CProfibus, which
 * does the reading and writing between them. Toolbar buttons create, open and save the document,
 * add a variable through frmVariable, and add, delete or apply alerts. Edits to a variable's cells
 * are written into the document as soon as the edit ends. grdAlerts is always rebuilt from
 * m_xmlDoc by ShowAlerts, so alert edits stay in the grid only until Apply saves them.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace EDDLAlertUtil
{
    // The alerts document with its variables in grdVars and the selected variable's alerts in
    // grdAlerts; every change goes through CProfibus.
    public partial class frmMain : Form
    {
        /// <summary>
        /// Must match the type text in frmVariable's cmbType list and in grdVars' Type cell, or
        /// ShowAlerts never asks for bit-enumerated display.
        /// </summary>
        private const string TYPE_BIT_ENUM = "bit-enumerated";

        private CProfibus m_oProfibus = new CProfibus();
        private XmlDocument m_xmlDoc = null;
        private string m_sFileName = null;
        /// <summary>
        /// Set in grdVars_CellBeginEdit and read in grdVars_CellEndEdit, because by the end of the
        /// edit the cell already holds the new value.
        /// </summary>
        private string m_sOldValue = null;

        public frmMain()
        {
            InitializeComponent();
            // Mono creates a missing BindingContext in a combo cell's first BeginEdit; the grids'
            // BindingContextChanged would then refill grdAlerts under the cell being edited.
            BindingContext = new BindingContext();
            NewFile();
        }

        //-------------------------------------------------------------------------------
        internal void NewFile()
        {
            m_xmlDoc = new XmlDocument();
            // AddVariable appends to the VariableList element found here, so a new document needs
            // it even while empty.
            m_xmlDoc.LoadXml("<AlertsRoot><VariableList /></AlertsRoot>");
            m_sFileName = null;
            grdVars.Rows.Clear();
            grdAlerts.Rows.Clear();
        }

        internal void OpenFile(string sFileName)
        {
            // Clears the grids and file name first; if Load throws, m_sFileName stays null.
            NewFile();
            m_xmlDoc.Load(sFileName);
            m_sFileName = sFileName;
            m_oProfibus.PutXmlVariables2Grid(m_xmlDoc, grdVars);
            ShowAlerts();
        }

        internal void SaveFile(string sFileName)
        {
            m_xmlDoc.Save(sFileName);
            m_sFileName = sFileName;
        }

        // Adds the variable the dialog describes to the document and grdVars, with its default
        // alerts.
        internal void AddVariable(Form dlg)
        {
            // Rows.Add() returns the index of a new empty row, which MakeVariable fills from the
            // dialog and returns.
            DataGridViewRow oRow = m_oProfibus.MakeVariable(dlg, grdVars.Rows[grdVars.Rows.Add()]);

            XmlNode oVar = m_xmlDoc.CreateElement("Variable");
            foreach (string sNode in new string[] { "Name", "Size", "Type", "Label", "AlertList" })
            {
                oVar.AppendChild(m_xmlDoc.CreateElement(sNode));
            }
            // The first four children (Name, Size, Type, Label) take cells 0 to 3 in column order;
            // AlertList stays empty until SaveAlerts fills it.
            for (int i = 0; i < 4; i++)
            {
                oVar.ChildNodes[i].InnerText = (string)oRow.Cells[i].Value;
            }
            m_xmlDoc.DocumentElement.SelectSingleNode("VariableList").AppendChild(oVar);

            // The new row is made current before the default alerts are built, so any refill of
            // grdAlerts this triggers cannot overwrite the list saved below.
            grdVars.CurrentCell = oRow.Cells[0];
            m_oProfibus.MakeAlertList((string)oRow.Cells[1].Value, (string)oRow.Cells[2].Value, grdAlerts);
            m_oProfibus.SaveAlerts(grdAlerts, (string)oRow.Cells[0].Value, m_xmlDoc);
        }

        // Fills grdAlerts with the alerts of the variable selected in grdVars.
        private void ShowAlerts()
        {
            DataGridViewRow oVar = grdVars.CurrentRow;
            grdAlerts.Rows.Clear();
            // With no current row, or an empty name cell, grdAlerts is left empty.
            if (oVar == null || oVar.Cells[0].Value == null)
                return;
            m_oProfibus.PutXmlAlerts2Grid((string)oVar.Cells[0].Value, (string)oVar.Cells[1].Value, m_xmlDoc, grdAlerts,
                                          (string)oVar.Cells[2].Value == TYPE_BIT_ENUM);
        }

        //-------------------------------------------------------------------------------
        private void btnNew_Click(object sender, EventArgs e)
        {
            NewFile();
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            if (dlgOpen.ShowDialog(this) == DialogResult.OK)
                OpenFile(dlgOpen.FileName);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // A new document asks for its file once.
            if (m_sFileName != null)
                SaveFile(m_sFileName);
            else if (dlgSave.ShowDialog(this) == DialogResult.OK)
                SaveFile(dlgSave.FileName);
        }

        private void btnAddVar_Click(object sender, EventArgs e)
        {
            using (frmVariable dlg = new frmVariable())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    AddVariable(dlg);
            }
        }

        private void btnNewAlert_Click(object sender, EventArgs e)
        {
            if (grdVars.CurrentRow == null)
                return;
            // A variable of n bytes can take 2^(8n) values.
            double dCount = Math.Pow(2, 8 * Convert.ToInt32(grdVars.CurrentRow.Cells[1].Value));
            // Size 2 gives 2^16 = 65536; size 4 gives 2^32 = 4294967296, one more than
            // uint.MaxValue, so Min caps it before the cast.
            m_oProfibus.NewAlert(grdAlerts, (uint)Math.Min(dCount, uint.MaxValue));
        }

        private void btnDeleteAlert_Click(object sender, EventArgs e)
        {
            if (grdVars.CurrentRow == null || grdAlerts.CurrentRow == null)
                return;
            // The alert is found by its Value cell (column 1, after the check box); the refill
            // that follows drops any alert edits not yet applied.
            m_oProfibus.RemoveAlertInXml(m_xmlDoc, (string)grdVars.CurrentRow.Cells[0].Value,
                                         grdAlerts.CurrentRow.Cells[1].Value.ToString());
            ShowAlerts();
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            if (grdVars.CurrentRow == null)
                return;
            // Commits a cell still being edited, so SaveAlerts reads its new value.
            grdAlerts.EndEdit();
            m_oProfibus.SaveAlerts(grdAlerts, (string)grdVars.CurrentRow.Cells[0].Value, m_xmlDoc);
        }

        private void grdVars_SelectionChanged(object sender, EventArgs e)
        {
            // Mono highlights a row on a click on its header but leaves the current row behind;
            // the current row follows the highlight, and that change shows its alerts.
            if (grdVars.SelectedRows.Count == 1 && grdVars.SelectedRows[0] != grdVars.CurrentRow)
                grdVars.CurrentCell = grdVars.SelectedRows[0].Cells[0];
            else
                ShowAlerts();
        }

        private void grdVars_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // A null cell becomes an empty string here.
            m_sOldValue = Convert.ToString(grdVars[e.ColumnIndex, e.RowIndex].Value);
        }

        private void grdVars_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            string sName = Convert.ToString(grdVars[0, e.RowIndex].Value);
            string sNew = Convert.ToString(grdVars[e.ColumnIndex, e.RowIndex].Value);
            switch (e.ColumnIndex)
            {
                case 0:
                    // Only a rename looks the variable up by its old value; the other cases find
                    // it by the name in column 0.
                    m_oProfibus.ChangeVarNameInXml(m_xmlDoc, m_sOldValue, sNew);
                    break;
                case 1:
                    m_oProfibus.ChangeVarSizeInXml(m_xmlDoc, sName, sNew);
                    break;
                case 2:
                    m_oProfibus.ChangeVarType(m_xmlDoc, sName, m_sOldValue, sNew);
                    break;
                case 3:
                    m_oProfibus.ChangeVarLabelInXml(m_xmlDoc, sName, m_sOldValue, sNew);
                    break;
            }
        }
    }
}
