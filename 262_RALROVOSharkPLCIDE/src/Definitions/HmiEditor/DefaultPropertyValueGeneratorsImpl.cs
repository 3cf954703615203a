using System;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// The values the HMI gadgets' default generators derive from the linked variable (the text gadgets' here,
	/// the graphic gadgets' in 357): its name, its enumeration's or time program's states, its range and the
	/// step, min and max of its metadata. Each gives null where the variable gives no value.
	/// </summary>
	public static class DefaultPropertyValueGeneratorsImpl
	{
		/// <summary>The last member of the link's path, e.g. "RoomTemp" for "Heating.RoomTemp".</summary>
		public static Tuple<string, bool> GetDefaultNameFromLink(this HmiLinkBase link)
		{
			var path = link?.PathPreview;
			if (string.IsNullOrEmpty(path))
				return null;
			return Tuple.Create(path.Substring(path.LastIndexOf('.') + 1), true);
		}

		/// <summary>The states of the enumeration the gadget's variable has.</summary>
		public static Tuple<StateMappings, bool> GetDefaultStatesMapping_EnumeratedType(object gadget)
		{
			Type type = null;
			var link = (gadget as IHmiLinkedGadget)?.Link;
			if (link == null || !link.TryGetVariableType(out type) || !(type is EnumeratedType))
				return null;
			return Tuple.Create(StateMappings.CreateFromEnumeratedType((EnumeratedType)type), true);
		}

		/// <summary>The default states of the time program the gadget is linked to.</summary>
		public static Tuple<StateMappings, bool> GetDefaultStateMappings_TPG(object gadget)
		{
			var mappings = StateMappingsHelpersHmi.CreateTPGStateMappingsForGadget(gadget, states => new StateMappings(StateMappingType.Value, states),
				StateMappingsHelpersHmi.DefaultStateDescriptionConverter, StateMappingsHelpersHmi.DefaultPersistentStateDescriptionConverter);
			return mappings != null ? Tuple.Create(mappings, true) : null;
		}

		/// <summary>A real variable's step, kept within its type's range.</summary>
		public static Tuple<double?, bool> GetDefaultStep(object gadget, object variable)
		{
			return RealMetadata(variable, CommonMetadataProperties.StepProperty.Get);
		}

		/// <summary>A real variable's minimum, kept within its type's range.</summary>
		public static Tuple<double?, bool> GetDefaultMin(object gadget, object variable)
		{
			return RealMetadata(variable, CommonMetadataProperties.MinProperty.Get);
		}

		/// <summary>100, or less where the (integer, bool or real) variable's type ends below it.</summary>
		public static Tuple<double?, bool> GetDefaultMax(object gadget, object variable)
		{
			var type = variable?.GetVariableType(true);
			if (type.IsIntegerVariableType() || type.IsBoolVariableType())
				return Tuple.Create<double?, bool>(Math.Min(type.GetIntegerVariableTypeRange().Item2, 100), true);
			if (type.IsRealVariableType())
				return Tuple.Create<double?, bool>(Math.Min(type.GetRealVariableTypeRange().Item2, 100), true);
			return null;
		}

		/// <summary>A real variable's maximum, kept within its type's range.</summary>
		public static Tuple<double?, bool> GetDefaultMaxInherited(object gadget, object variable)
		{
			return RealMetadata(variable, CommonMetadataProperties.MaxProperty.Get);
		}

		private static Tuple<double?, bool> RealMetadata(object variable, Func<object, double> read)
		{
			var type = variable?.GetVariableType(true);
			if (!type.IsRealVariableType())
				return null;
			var range = type.GetRealVariableTypeRange();
			return Tuple.Create<double?, bool>(Math.Max(Math.Min(range.Item2, read(variable)), range.Item1), true);
		}
	}
}
