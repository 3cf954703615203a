using System;


/* Custom events declaration. */
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Touchscreen
{
    /// <summary>
    /// Control specific delegate.
    /// </summary>
    public delegate void OnButtonPressedDelegate(AnalogSetUpDownInit sender,ButtonType button);

    /// <summary>
    /// Control specific delegate.
    /// </summary>
    public delegate void OnDigitalButtonPressedDelegate(DigitalSetter sender, StateDescription state);


    /// <summary>
    /// Delegate 
    /// </summary>
    public delegate void OnTPGSetDelegate(TPGSetter tpg_setter, RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGValue new_value);
    
    
    /// <summary>
    /// Writes a whole-number value to a variable, which is passed both by its string id and its
    /// Guid, so handlers can look it up either way.
    /// </summary>
    public delegate void SetValueDelegate(string variableId, Guid variable_guid, long val);
}
