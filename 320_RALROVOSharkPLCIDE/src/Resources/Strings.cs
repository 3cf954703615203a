/*
 * Supplies the UI labels for the text-parser preview as translated strings. Every property getter
 * passes its English text to GT._ on each read and caches nothing, so a label follows whatever
 * translation is active at the moment it is read.
 */
namespace RALROVO.SharkPLC.IDE.Resources {

  public static class Strings {

    /// <summary>
    /// Labels ending in Colon keep the colon inside the translated text, so a translation can
    /// change its punctuation.
    /// </summary>
    public static string FormulaColon {
      get {
        // Formula:
        return RALROVO.Core.Gettext.GT._("Formula:");
      }
    }

    public static string Refresh {
      get {
        // Refresh
        return RALROVO.Core.Gettext.GT._("Refresh");
      }
    }

    public static string AutoRefresh {
      get {
        // Auto
        return RALROVO.Core.Gettext.GT._("Auto");
      }
    }

    public static string ValueColumn {
      get {
        // Value
        return RALROVO.Core.Gettext.GT._("Value");
      }
    }

    public static string IndexColumn {
      get {
        // Index
        return RALROVO.Core.Gettext.GT._("Index");
      }
    }

    public static string SubIndexColumn {
      get {
        // Subindex
        return RALROVO.Core.Gettext.GT._("Subindex");
      }
    }

    /// <summary>
    /// These four names are the same as members of .NET RegexOptions.
    /// </summary>
    public static string CaseSensitive {
      get {
        // Case sensitive
        return RALROVO.Core.Gettext.GT._("Case sensitive");
      }
    }

    public static string CultureInvariant {
      get {
        // Culture invariant
        return RALROVO.Core.Gettext.GT._("Culture invariant");
      }
    }

    public static string Singleline {
      get {
        // Singleline
        return RALROVO.Core.Gettext.GT._("Singleline");
      }
    }

    public static string Multiline {
      get {
        // Multiline
        return RALROVO.Core.Gettext.GT._("Multiline");
      }
    }

    /// <summary>
    /// MemoryLimitColon and ByteUnit are separate strings, so a translation can give the unit its
    /// own local form.
    /// </summary>
    public static string MemoryLimitColon {
      get {
        // Memory limit:
        return RALROVO.Core.Gettext.GT._("Memory limit:");
      }
    }

    /// <summary>
    /// The unit is a single letter, so translators get it with no context beyond this text.
    /// </summary>
    public static string ByteUnit {
      get {
        // B
        return RALROVO.Core.Gettext.GT._("B");
      }
    }

  }

}
