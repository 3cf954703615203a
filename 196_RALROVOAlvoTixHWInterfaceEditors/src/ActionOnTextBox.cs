/*
 * Declares a delegate that takes a text box and a communication variable.
 */
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Mastervolt
{
    delegate void ActionOnTextBox(TextBox tb, CommunicationVariable comm_var);
}
