/*
 * A descriptor that builds property grid entries for values of a matched ST type. It works through
 * getter and setter delegates over a target and builds rule sets for plain, ST, dialog and
 * dialog-ST use. TargetEditors reports which editors the descriptor serves.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	public interface IStTypePropertyGridDescriptor : IStTypeDescriptor
	{
		TargetEditor TargetEditors { get; }
		PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, Value> getter, Action<Ttarget, Object, Func<Object, Value, Value>> setter) where Ttarget : class;

		PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class;

		SimplePropertyGridRules CreateRules(Type type, PropertyDefinitionBase p);
		SimplePropertyGridRules CreateStRules(Type type, PropertyDefinitionBase p);
		SimplePropertyGridRules CreateDialogRules(Type type, PropertyDefinitionBase p);
		SimplePropertyGridRules CreateDialogStRules(Type type, PropertyDefinitionBase p);

	}

	/// <summary>
	/// All is 0x1F, the OR of the five editor bits, so adding an editor bit means updating All as
	/// well. NotDefined is zero, so HasFlag(NotDefined) is true for any value.
	/// </summary>
	[Flags]
	public enum TargetEditor
	{
		NotDefined = 0x00,
		VariableBrowser = 0x01,
		FBDEditor = 0x02,
		// The editors 282's descriptors (and 369) name
		Dialog = 0x04,
		PropertyGrid = 0x08,
		Values = 0x10,
		All = 0x1F
	}
}
