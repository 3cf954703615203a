/*
 * Three-state marker (missing, null, value) and an item-identifier interface.
 */
using RALROVO.Core2.Rest.Utils;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.Core2.Rest.RemoteData
{
  public enum NullableWrapperStatus { Missing = 0, Null, Value }

  public interface IItemContext
  {
    object GetIdentificator();
  }
}
