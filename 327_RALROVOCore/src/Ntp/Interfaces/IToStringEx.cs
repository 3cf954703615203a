/*
 * Declares a flag-controlled string form that sets quoting and whether nulls, none values and
 * unknown types are shown.
 */
namespace RALROVO.Core.Ntp.Interfaces
{
  public interface IToStringEx
  {
    string ToStringEx(bool withQuotes, bool showNull, bool showNone, bool showUnknownTypes);
  }
}
