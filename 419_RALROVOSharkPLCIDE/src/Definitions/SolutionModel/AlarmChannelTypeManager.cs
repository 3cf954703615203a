using System.Linq;
using System.ComponentModel.Composition;

using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
  /// <summary>
  /// Singleton class for managing <see cref="IAlarmChannelType" />
  /// </summary>
  [Export]
  public class AlarmChannelTypeManager
  {
    #region Static

    /// <summary>
    /// Filled once when the type is first used, from every AlarmChannelTypeManager export in the
    /// global container.
    /// </summary>
    private static readonly AlarmChannelTypeManager[] m_DefinedManagers =
      GlobalContext.Container.GetExportedValues<AlarmChannelTypeManager>().
        ToArray();

    /// <summary>
    /// A singleton instance of the alarm channel type manager.
    /// </summary>
    public static AlarmChannelTypeManager Current
    {
      get
      {
        // Throws when the container exports no manager; with more than one export the first is
        // used.
        return m_DefinedManagers[0];
      }
    }

    #endregion

    #region Data Members

    /// <summary>
    /// Filled by ComposeParts in the constructor with every IAlarmChannelType export.
    /// </summary>
    [ImportMany]
    private IAlarmChannelType[] m_ChannelTypes;

    /// <summary>
    /// A list of alarm channel types defined in the application composition.
    /// </summary>
    public IAlarmChannelType[] ChannelTypes
    {
      get
      {
        return m_ChannelTypes;
      }
    }

    #endregion

    #region constructors

    /// <summary>
    /// Protected constructor - instances are created by the composition container.
    /// </summary>
    protected AlarmChannelTypeManager()
    {
      // Composes this instance so the imported channel types are present before any caller reads
      // them.
      GlobalContext.Container.ComposeParts(this);
    }

    #endregion
  }
}
