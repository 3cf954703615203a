/*
 * Provides user-interface label texts. Each property passes its English text to GT._ on every
 * read, because the members are expression-bodied and store nothing, so no result is cached here.
 */
using System;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Kbus.Resources
{
  public static class Strings
  {
    public static String Ok => GT._("Ok");
    public static String Cancel => GT._("Cancel");
    /// <summary>
    /// The key includes its trailing colon, so the colon is part of the text passed to GT._.
    /// </summary>
    public static String PropertyName => GT._("Property:");
    public static String ShiftValue => GT._("Shift");
    public static String AddProperty => GT._("Add");
    public static String DelProperty => GT._("Delete");
    public static String Channel => GT._("Channel");
    public static String Register => GT._("Register");
    public static String Offset => GT._("Offset");
    public static String ByteCount => GT._("Byte count");
    public static String Argument1 => GT._("Arg1");
    public static String Argument2 => GT._("Arg2");
    public static String ReadOnly => GT._("Read Only");
    public static String DetectionProgress => GT._("Detection Progress");
    public static String FoundTerminals => GT._("Found Terminals");
    public static String FoundTerminalsImport => GT._("Import");
    public static String FoundTerminalsPosition => GT._("Position");
    public static String FoundTerminalsType => GT._("Type");
    public static String FoundTerminalsName => GT._("Prototype Name");
    public static String SelectAll => GT._("Select All");
    public static String DeselectAll => GT._("Deselect All");
    public static String UseOnlyReleaseStatus => GT._("Only release status");
  }
}
