/*
 * Static shorthand factories for default-value generators: the FromStyle overloads build
 * style-based generators with or without a fallback, FromConstant builds a constant one, and each
 * call returns a new instance.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public static class SimplePropertyValueGenerators
	{
		/// <summary>
		/// With a fallback the generator reports success even when no style supplies the value.
		/// </summary>
		public static DefaultPropertyValueFromStyleGenerator<T> FromStyle<T>(PropertyDefinitionBase<T> property, T fallbackValue, Boolean tryDefaultStyle = true)
		{
			return new DefaultPropertyValueFromStyleGenerator<T>(property, fallbackValue, tryDefaultStyle);
		}

		public static DefaultPropertyValueFromStyleGenerator<T> FromStyle<T>(PropertyDefinitionBase<T> property, Boolean tryDefaultStyle = true)
		{
			return new DefaultPropertyValueFromStyleGenerator<T>(property, tryDefaultStyle);
		}

		public static ConstantDefaultPropertyValueGenerator<T> FromConstant<T>(PropertyDefinitionBase<T> property, T defaultValue)
		{
			return new ConstantDefaultPropertyValueGenerator<T>(property, defaultValue);
		}
	}
}
