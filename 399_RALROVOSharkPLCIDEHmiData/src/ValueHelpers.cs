using System;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Helper class to convert values into other types.
	/// </summary>
	public static class ValueHelpers
	{
		/// <summary>
		/// Helper method to convert the input into the result type,
		/// if possible.
		/// </summary>
		/// <typeparam name="TTargetType">Target type for the conversion request.</typeparam>
		/// <param name="input">The value that shall be converted.</param>
		/// <param name="result">Result when conversion is possible.</param>
		/// <returns>True, if converting is possible, otherwise false.</returns>
		public static bool TryConvertValue<TTargetType>(
			object input,
			out TTargetType result
			)
		{
			// The result is default(TTargetType) on every failure path.
			result = default(TTargetType);
			// A null input counts as success only when the target default is null, for example a
			// reference type, but not int.
			if (input == null)
				return result == null;

			var targetType = typeof(TTargetType);

			// try using system converter
			TypeConverter converter = TypeDescriptor.GetConverter(input.GetType());
			if (converter != null)
			{
				if (converter.CanConvertTo(targetType))
				{
					try
					{
						// Any conversion exception is swallowed and reported as false.
						result = (TTargetType)converter.ConvertTo(input, targetType);
						return true;
					} catch (Exception)
					{
						// ignored
					}
				}
			}
			return false;
		}
	}
}
