using System;
using System.Windows.Forms;

namespace EDDLAlertUtil
{
    // The new variable's fields; CProfibus.MakeVariable reads them by control name.
    public partial class frmVariable : Form
    {
        public frmVariable()
        {
            InitializeComponent();
            cmbSize.SelectedIndex = 0;
            cmbType.SelectedIndex = 0;
        }
    }
}
