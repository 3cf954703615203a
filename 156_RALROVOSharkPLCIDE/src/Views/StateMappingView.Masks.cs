using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

namespace RALROVO.SharkPLC.IDE.Views
{
  /// <summary>
  /// State Mapping View.
  /// </summary>
  public class StateMappingView : ViewModelBase, ISelectable, IOrderIndex
  {
    #region [ Private data ]

    private string m_Text;
    private ulong m_AndMask;
    private ulong m_NopMask;
    private bool m_AlarmState;
    private int m_OrderIndex;

    #endregion

    #region [ Public properties ]

    /// <summary>
    /// Display text.
    /// </summary>
    public string Text
    {
      get { return m_Text; }
      set
      {
        // DoPropertyChange stores the value and raises the change for the named property, so the
        // name string must match the property name.
        DoPropertyChange(ref m_Text, "Text", value); 
      }
    }

    /// <summary>
    /// Df level transition bit mask
    /// </summary>
    public ulong AndMask
    {
      get { return m_AndMask; }
      set
      {
        DoPropertyChange(ref m_AndMask, "AndMask", value);
      }
    }

    /// <summary>
    /// Nop level transition bit mask
    /// </summary>
    public ulong NopMask
    {
      get { return m_NopMask; }
      set
      {
        DoPropertyChange(ref m_NopMask, "NopMask", value);
      }
    }

    /// <summary>
    /// Df state alarm flag
    /// </summary>
    public bool AlarmState
    {
      get { return m_AlarmState; }
      set
      {
        DoPropertyChange(ref m_AlarmState, "AlarmState", value);
      }
    }

    /// <summary>
    /// Position of this entry in its list, kept separately from the mapping itself and not carried
    /// into GetStateMapping.
    /// </summary>
    public int OrderIndex
    {
      get { return m_OrderIndex; }
      set { DoPropertyChange(ref m_OrderIndex, "OrderIndex", value); }
    }

    #endregion

    /// <summary>
    /// Create new view from state mapping
    /// </summary>
    /// <param name="stateMapping">State mapping</param>
    /// <param name="orderIndex">Order index</param>
    public StateMappingView(StateMapping stateMapping, int orderIndex = 0)
    {
      // Fields are assigned directly so building the view raises no property change events; a null
      // stateMapping throws here.
      m_Text = stateMapping.Text;
      m_AndMask = stateMapping.AndMask;
      m_NopMask = stateMapping.NopMask;
      m_AlarmState = stateMapping.AlarmState;
      m_OrderIndex = orderIndex;
    }

    /// <summary>
    /// Create new view with text
    /// </summary>
    /// <param name="text">Text</param>
    /// <param name="orderIndex">Order index</param>
    public StateMappingView(string text, int orderIndex = 0)
    {
      // Starts with both masks zero and no alarm, so a new entry maps no transitions until edited.
      m_Text=text;
      m_AndMask = 0;
      m_NopMask = 0;
      m_AlarmState = false;
      m_OrderIndex = orderIndex;
    }

    /// <summary>
    /// Get state mapping from this view
    /// </summary>
    /// <returns>State mapping</returns>
    public StateMapping GetStateMapping()
    {
      // Builds a fresh StateMapping on each call, so later edits to this view do not change one
      // already returned.
      return new StateMapping(AndMask, NopMask, Text, AlarmState);
    }
  }
}
