/*
 * Response data bases: an empty root class and a generic wrapper holding a single value.
 */
namespace RALROVO.Service.Shared.Rest.V3
{
	public class BaseResponseDataV3
	{
		public BaseResponseDataV3()
		{
		}
	}

	public class ScalarResponseDataV3<T>: BaseResponseDataV3
	{
		public T Value { get; set; }

		public ScalarResponseDataV3()
		{
		}

		public ScalarResponseDataV3(T value)
		{
			Value = value;
		}
	}
}
