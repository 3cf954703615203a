/*
 * Pairs one property key with a cached flags state and a value that starts out as UnsetValue.
 */
namespace RALROVO.ApplicationModel.Infrastructure.Document
{
	public class KeyManagerPropertyRecordEx {
		public readonly PropertyKey Key;
		public PropertyDefinitionBase.PropertyFlagsState StateCache;
		public object Value = PropertyDefinitionBase.UnsetValue;

		public KeyManagerPropertyRecordEx(PropertyKey key) {
			this.Key = key;
		}
	}
}
