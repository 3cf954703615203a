using System;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Class for RT2Com extensions usable within all projects.
  /// The class shall never access ConfigMgt! - this solves incorrect de-serialization.
  /// </summary>
  public static class Extensions
  {
    #region ADD ITEM TO ARRAY
    /// <summary>
    /// Grows the array by exactly one slot per call, so adding n items copies O(n²) elements; a
    /// null array becomes a one-element array.
    /// </summary>
    internal static void Add<T>(ref T[] array, T elem)
    {
      int newSize = 1;
      if (array != null) newSize = array.Length + 1;
      Array.Resize<T>(ref array, newSize);
      array[newSize - 1] = elem;
    } // Add
    #endregion

    #region RT2COM XML NS
    /// <summary>
    /// Defines XML namespace for RT2Com serialization routines.
    /// </summary>
    public const string Rt2ComsXmlNamespace = "http://schemas.example/rt2com";
    #endregion
  } // class Extensions

} // RALROVO.JalmeDor.RT2Com.Shared
