using RALROVO.Core.Extensibility;

namespace RALROVO.Core.Collections.Groups
{
  /// <summary>
  /// Chovani podstromu, ktere nese pouze GroupItem a neobsahuje ani jeden SimpleElem. Alespon jeden by byt mel.
  /// 
  /// Odstranovani vetvi je typicka operace, ktera by mela byt spustena po odstraneni SimpleElem.
  /// 
  /// None - Nikdy neodstranuj.
  /// PruneBranchesWithoutSimpleElems - Odstran vetev bez SimpleElem z morfoliogie.
  /// PruneEmptyBranchesOnlyWhenAllowedByTag - Odstran pouze vetev bez SimpleElem a stromu, ktery je oznacen tag <see cref = "ElementTags.AllowPrunning" /> v hodnote <c>true</c>.
  /// </summary>
  public enum PruneBehavior
  {
    /// <summary>
    /// Every member has an explicit number, so reordering the members does not change their values.
    /// </summary>
    None = 0,

    PruneBranchesWithoutSimpleElems = 1,

    PruneEmptyBranchesOnlyWhenAllowedByTag = 2,
  }
}
