using System;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.ExportImport.Scada.Resources
{
  /// <summary>
  /// String resource class
  /// </summary>
  public static class Strings
  {
    /// <summary>
    /// State
    /// </summary>
    public static string State
    {
    get
    {
      // Each getter looks the text up again on every read, so a change of UI language shows on the
      // next read rather than being cached.
      return GT._("State");
    }
    }

    /// <summary>
    /// Add
    /// </summary>
    public static string Add
    {
    get
    {
      return GT._("Add");
    }
    }

    /// <summary>
    /// Remove
    /// </summary>
    public static string Remove
    {
    get
    {
      return GT._("Remove");
    }
    }

    /// <summary>
    /// Move Up
    /// </summary>
    public static string MoveUp
    {
    get
    {
      return GT._("Move Up");
    }
    }

    /// <summary>
    /// Move Down
    /// </summary>
    public static string MoveDown
    {
    get
    {
      return GT._("Move Down");
    }
    }

    /// <summary>
    /// Text:
    /// </summary>
    public static string TextColon
    {
    get
    {
      return GT._("Text:");
    }
    }

    /// <summary>
    /// And Mask:
    /// </summary>
    public static string AndMaskColon
    {
    get
    {
      return GT._("And Mask:");
    }
    }

    /// <summary>
    /// Nop Mask:
    /// </summary>
    public static string NopMaskColon
    {
    get
    {
      return GT._("Nop Mask:");
    }
    }

    /// <summary>
    /// Alarm State:
    /// </summary>
    public static string AlarmStateColon
    {
    get
    {
      return GT._("Alarm State:");
    }
    }

    /// <summary>
    /// Value:
    /// </summary>
    public static string ValueColon
    {
    get
    {
      return GT._("Value:");
    }
    }

    /// <summary>
    /// 0 -&gt; ?
    /// </summary>
    public static string ZeroToNotDefined
    {
    // The question mark in these texts stands for a not defined level in a transition, matching
    // the transition mask fields of a state mapping.
    get
    {
      // The key text is the lookup key for translation; changing it, including spaces or the
      // arrow, drops existing translations.
      return GT._("0 -> ?");
    }
    }

    /// <summary>
    /// 0 -&gt; 1
    /// </summary>
    public static string ZeroToOne
    {
    get
    {
      return GT._("0 -> 1");
    }
    }

    /// <summary>
    /// ? -&gt; 0
    /// </summary>
    public static string NotDefinedToZero
    {
    get
    {
      return GT._("? -> 0");
    }
    }

    /// <summary>
    /// ? -&gt; 1
    /// </summary>
    public static string NotDefinedToOne
    {
    get
    {
      return GT._("? -> 1");
    }
    }

    /// <summary>
    /// 1 -&gt; 0
    /// </summary>
    public static string OneToZero
    {
    get
    {
      return GT._("1 -> 0");
    }
    }

    /// <summary>
    /// 1 -&gt; ?
    /// </summary>
    public static string OneToNotDefined
    {
    get
    {
      return GT._("1 -> ?");
    }
    }
    
    /// <summary>
    /// Name
    /// </summary>
    public static string Name
    {
      // The getters below are indented differently but behave the same as those above.
      get
      {
        return GT._("Name");
      }
    }

    /// <summary>
    /// Variable
    /// </summary>
    public static string Variable
    {
      get
      {
        return GT._("Variable");
      }
    }

    /// <summary>
    /// PLC
    /// </summary>
    public static string PLC
    {
      get
      {
        return GT._("PLC");
      }
    }
  }
}
