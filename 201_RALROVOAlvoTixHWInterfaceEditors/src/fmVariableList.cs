/*
 * Dialog showing a text listing through its public tbInfo box.
 */
using System.Windows.Forms;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Sbus {
    public partial class fmVariableList : Form {
        public fmVariableList() {
            InitializeComponent();
        }
    }
}
