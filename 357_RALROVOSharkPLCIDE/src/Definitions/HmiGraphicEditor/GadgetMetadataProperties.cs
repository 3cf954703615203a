/*
 * Declares a metadata property that holds a function turning an object into pairs of link getter
 * and setter delegates. It is never serialized. If no value is stored under the exact property,
 * its accessor looks again using a name-prefix predicate.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	using System;
	using System.Collections.Generic;

	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure.Document;

	public static class GadgetMetadataProperties
	{
		/// <summary>
		/// This is true only when the target is a property definition, the key is a string and the
		/// name starts with that key. For example, the key "GadgetMetadata.Adapt" matches
		/// "GadgetMetadata.AdaptLinkGettersSetters".
		/// </summary>
		private static readonly Func<object, object, bool> m_SimilarProperty = (target, typeid) => target is PropertyDefinitionBase && typeid is string && ((PropertyDefinitionBase) target).Name.StartsWith((string) typeid);

		#region Metadata Properties

		/// <summary>
		/// The accessor falls back to the predicate lookup only when the direct value is null.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		public static readonly PropertyDefinitionBase<Func<object, IEnumerable<Tuple<Func<HmiLinkBase>, Action<HmiLinkBase>>>>> AdaptLinkGettersSetters = PropertyDefinitions.DefineSimple<Func<object, IEnumerable<Tuple<Func<HmiLinkBase>, Action<HmiLinkBase>>>>>
			(
				"GadgetMetadata.AdaptLinkGettersSetters",
				default,
				x => x.GetValue(AdaptLinkGettersSetters) ?? x.GetValue(AdaptLinkGettersSetters, m_SimilarProperty),
				PropertyFlags.NonSerialized
			);

		#endregion
	}
}
