/*
 * Wraps a typed value over ValueBase; assigning null is ignored, so the previously stored value
 * stays in place.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	public class GenericValue<T> : ValueBase
	{
		public T Value
		{
			get
			{
				return GetValue<T>(default(T));
			}
			set
			{
				if (value != null)
					base.Value = value;
			}
		}

		public GenericValue(T value) : base()
		{
			Value = value;
		}
	}
}
