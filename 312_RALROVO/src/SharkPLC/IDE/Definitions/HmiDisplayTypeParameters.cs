using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions {
  /// <summary>
  /// Base class describing parameters for template types.
  /// </summary>
  public abstract class HmiDisplayTypeParameters : ICloneable {
    /// <summary>
    /// Implementations return a copy so editing parameters does not affect the source.
    /// </summary>
    public abstract object Clone();
  }
}
