namespace EDDLAlertUtil
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnNew = new System.Windows.Forms.ToolStripButton();
            this.btnOpen = new System.Windows.Forms.ToolStripButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAddVar = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnNewAlert = new System.Windows.Forms.ToolStripButton();
            this.btnDeleteAlert = new System.Windows.Forms.ToolStripButton();
            this.btnApply = new System.Windows.Forms.ToolStripButton();
            this.lblLogo = new System.Windows.Forms.ToolStripLabel();
            this.grdVars = new System.Windows.Forms.DataGridView();
            this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSize = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLabel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.grdAlerts = new System.Windows.Forms.DataGridView();
            this.colCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colAlarmString = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSeverity = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.colDDHelp = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colExtHelp = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dlgOpen = new System.Windows.Forms.OpenFileDialog();
            this.dlgSave = new System.Windows.Forms.SaveFileDialog();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdVars)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdAlerts)).BeginInit();
            this.SuspendLayout();
            //
            // toolStrip1
            //
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnNew,
            this.btnOpen,
            this.btnSave,
            this.toolStripSeparator1,
            this.btnAddVar,
            this.toolStripSeparator2,
            this.btnNewAlert,
            this.btnDeleteAlert,
            this.btnApply,
            this.lblLogo});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(700, 25);
            this.toolStrip1.TabIndex = 0;
            //
            // btnNew
            //
            this.btnNew.Image = global::EDDLAlertUtil.Properties.Resources._new;
            this.btnNew.Name = "btnNew";
            this.btnNew.Text = "New";
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            //
            // btnOpen
            //
            this.btnOpen.Image = global::EDDLAlertUtil.Properties.Resources.save1;
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Text = "Open";
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            //
            // btnSave
            //
            this.btnSave.Image = global::EDDLAlertUtil.Properties.Resources.save;
            this.btnSave.Name = "btnSave";
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            //
            // btnAddVar
            //
            this.btnAddVar.Image = global::EDDLAlertUtil.Properties.Resources._new;
            this.btnAddVar.Name = "btnAddVar";
            this.btnAddVar.Text = "Add variable";
            this.btnAddVar.Click += new System.EventHandler(this.btnAddVar_Click);
            //
            // btnNewAlert
            //
            this.btnNewAlert.Image = global::EDDLAlertUtil.Properties.Resources._new;
            this.btnNewAlert.Name = "btnNewAlert";
            this.btnNewAlert.Text = "New alert";
            this.btnNewAlert.Click += new System.EventHandler(this.btnNewAlert_Click);
            //
            // btnDeleteAlert
            //
            this.btnDeleteAlert.Image = global::EDDLAlertUtil.Properties.Resources.delete;
            this.btnDeleteAlert.Name = "btnDeleteAlert";
            this.btnDeleteAlert.Text = "Delete alert";
            this.btnDeleteAlert.Click += new System.EventHandler(this.btnDeleteAlert_Click);
            //
            // btnApply
            //
            this.btnApply.Image = global::EDDLAlertUtil.Properties.Resources.save;
            this.btnApply.Name = "btnApply";
            this.btnApply.Text = "Apply alerts";
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            //
            // lblLogo
            //
            this.lblLogo.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.lblLogo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.lblLogo.Image = global::EDDLAlertUtil.Properties.Resources.VelledexLogoWhite;
            this.lblLogo.Name = "lblLogo";
            //
            // grdVars
            //
            this.grdVars.AllowUserToAddRows = false;
            this.grdVars.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grdVars.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colName,
            this.colSize,
            this.colType,
            this.colLabel});
            this.grdVars.Dock = System.Windows.Forms.DockStyle.Top;
            this.grdVars.MultiSelect = false;
            this.grdVars.Name = "grdVars";
            this.grdVars.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdVars.Size = new System.Drawing.Size(700, 160);
            this.grdVars.TabIndex = 1;
            this.grdVars.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.grdVars_CellBeginEdit);
            this.grdVars.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.grdVars_CellEndEdit);
            this.grdVars.SelectionChanged += new System.EventHandler(this.grdVars_SelectionChanged);
            //
            // colName
            //
            this.colName.HeaderText = "Name";
            this.colName.Name = "colName";
            //
            // colSize
            //
            this.colSize.HeaderText = "Size";
            this.colSize.Name = "colSize";
            //
            // colType
            //
            this.colType.HeaderText = "Type";
            this.colType.Name = "colType";
            //
            // colLabel
            //
            this.colLabel.HeaderText = "Label";
            this.colLabel.Name = "colLabel";
            //
            // grdAlerts
            //
            this.grdAlerts.AllowUserToAddRows = false;
            this.grdAlerts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grdAlerts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colCheck,
            this.colValue,
            this.colAlarmString,
            this.colSeverity,
            this.colDDHelp,
            this.colExtHelp});
            this.grdAlerts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdAlerts.MultiSelect = false;
            this.grdAlerts.Name = "grdAlerts";
            this.grdAlerts.TabIndex = 2;
            //
            // colCheck
            //
            this.colCheck.HeaderText = "";
            this.colCheck.Name = "colCheck";
            //
            // colValue
            //
            this.colValue.HeaderText = "Value";
            this.colValue.Name = "colValue";
            //
            // colAlarmString
            //
            this.colAlarmString.HeaderText = "Alarm string";
            this.colAlarmString.Name = "colAlarmString";
            //
            // colSeverity
            //
            this.colSeverity.HeaderText = "Severity";
            this.colSeverity.Items.AddRange(new object[] {
            "Abnormal",
            "Advisory",
            "Failed",
            "Maintenance"});
            this.colSeverity.Name = "colSeverity";
            //
            // colDDHelp
            //
            this.colDDHelp.HeaderText = "DD help";
            this.colDDHelp.Name = "colDDHelp";
            //
            // colExtHelp
            //
            this.colExtHelp.HeaderText = "Extended help";
            this.colExtHelp.Name = "colExtHelp";
            //
            // dlgOpen
            //
            this.dlgOpen.Filter = "Alerts XML (*.xml)|*.xml|All files (*.*)|*.*";
            //
            // dlgSave
            //
            this.dlgSave.Filter = "Alerts XML (*.xml)|*.xml|All files (*.*)|*.*";
            //
            // frmMain
            //
            this.ClientSize = new System.Drawing.Size(700, 450);
            this.Controls.Add(this.grdAlerts);
            this.Controls.Add(this.grdVars);
            this.Controls.Add(this.toolStrip1);
            this.Name = "frmMain";
            this.Text = "EDDL Alert Utility";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdVars)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdAlerts)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        internal System.Windows.Forms.ToolStripButton btnNew;
        internal System.Windows.Forms.ToolStripButton btnOpen;
        internal System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        internal System.Windows.Forms.ToolStripButton btnAddVar;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        internal System.Windows.Forms.ToolStripButton btnNewAlert;
        internal System.Windows.Forms.ToolStripButton btnDeleteAlert;
        internal System.Windows.Forms.ToolStripButton btnApply;
        private System.Windows.Forms.ToolStripLabel lblLogo;
        internal System.Windows.Forms.DataGridView grdVars;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSize;
        private System.Windows.Forms.DataGridViewTextBoxColumn colType;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLabel;
        internal System.Windows.Forms.DataGridView grdAlerts;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colCheck;
        private System.Windows.Forms.DataGridViewTextBoxColumn colValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn colAlarmString;
        private System.Windows.Forms.DataGridViewComboBoxColumn colSeverity;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDDHelp;
        private System.Windows.Forms.DataGridViewTextBoxColumn colExtHelp;
        private System.Windows.Forms.OpenFileDialog dlgOpen;
        private System.Windows.Forms.SaveFileDialog dlgSave;
    }
}
