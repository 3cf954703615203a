namespace RALROVO.Core.Collections.Groups
{
  /// <summary>
  /// Pomocny delegat pro vytvareni a osazovani navazujicich struktur ke zdrojove GroupItem.
  /// </summary>
  public delegate System.Tuple<K, bool> CreateNewItemToOrderedListDelegate<T, K>(T item, string pathSegment, int depth, int order);
}
