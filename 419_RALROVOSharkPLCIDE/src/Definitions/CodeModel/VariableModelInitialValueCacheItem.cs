/*
 * Holds one snapshot of a variable's initial-value text together with its parse result, an error
 * flag and the version number it was taken at.
 */
using System;

using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
  /// <summary>
  /// Cached parse result of a variable's initial value.
  /// </summary>
  public class VariableModelInitialValueCacheItem
  {
    public int Version { get; private set; }
    public string Value { get; private set; }
    public InitialValueNode ParsedValue { get; private set; }
    public bool ErrorFlag { get; private set; }

    /// <summary>
    /// All four values are set only here, since the setters are private.
    /// </summary>
    public VariableModelInitialValueCacheItem(int version, string value, InitialValueNode parsedValue, bool errorFlag)
    {
      Version = version;
      Value = value;
      ParsedValue = parsedValue;
      ErrorFlag = errorFlag;
    }
  }
}
