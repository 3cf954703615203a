/*
 * Declares a delegate type for callbacks that receive a TextBox and its CommunicationVariable.
 */
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.IEC62056
{
    delegate void ActionOnTextBox(TextBox tb, CommunicationVariable comm_var);
}
