using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="ValueHelpers" />.
	/// </summary>
	public static class ValueHelpers
	{
		/// <summary>
		/// The TryConvertValue.
		/// </summary>
		/// <typeparam name="TTargetType"></typeparam>
		/// <param name="input">The input<see cref="object"/>.</param>
		/// <param name="result">The result<see cref="TTargetType"/>.</param>
		/// <returns>The <see cref="bool"/>.</returns>
		public static bool TryConvertValue<TTargetType>( object input, out TTargetType result )
		{
			// The result is preset to the target's default, so it has a defined value on every
			// return path.
			result = default( TTargetType );

			// If we are explicitly trying to convert null to a type, allow the conversion
			//  since we can't get a converter for a null value
			if( input == null )
			{
				// Null input succeeds only for reference or nullable targets. For a value type
				// such as int the default is 0, not null, so this returns false.
				return result == null;
			}

			var targetType = typeof( TTargetType );
			// The converter is chosen by the input's runtime type, and it must itself be able to
			// convert to the target type.
			var converter = TypeDescriptor.GetConverter( input.GetType() );
			if( converter == null || !converter.CanConvertTo( targetType ) )
			{
				return false;
			}

			result = (TTargetType)converter.ConvertTo( input, targetType );
			return true;
		}
	}
}
