using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
	/// <summary>
	/// Describes how values of a type are shown and edited in the property grid
	/// </summary>
	[InheritedExport]
	public interface ITypePropertyGridDescriptor
	{
		/// <summary>
		/// Editors the descriptor is meant for
		/// </summary>
		TargetEditor TargetEditors { get; }

		/// <summary>
		/// Whether the descriptor handles the type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		bool Match(RALROVO.SharkPLC.Compiler.STLib.Type type);

		/// <summary>
		/// Creates the property holding the value of the type
		/// </summary>
		PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, RALROVO.SharkPLC.Compiler.STLib.Type type, Func<Ttarget, RALROVO.SharkPLC.ImageParser.Value> getter, Action<Ttarget, object, Func<object, RALROVO.SharkPLC.ImageParser.Value, RALROVO.SharkPLC.ImageParser.Value>> setter) where Ttarget : class;

		/// <summary>
		/// Creates the property holding the value of the type as text
		/// </summary>
		PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, RALROVO.SharkPLC.Compiler.STLib.Type type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class;

		/// <summary>
		/// Creates property grid rules
		/// </summary>
		SimplePropertyGridRules CreateRules(RALROVO.SharkPLC.Compiler.STLib.Type type, PropertyDefinitionBase p);

		/// <summary>
		/// Creates property grid rules for ST values
		/// </summary>
		SimplePropertyGridRules CreateStRules(RALROVO.SharkPLC.Compiler.STLib.Type type, PropertyDefinitionBase p);

		/// <summary>
		/// Creates property grid rules for dialogs
		/// </summary>
		SimplePropertyGridRules CreateDialogRules(RALROVO.SharkPLC.Compiler.STLib.Type type, PropertyDefinitionBase p);

		/// <summary>
		/// Creates property grid rules for ST values in dialogs
		/// </summary>
		SimplePropertyGridRules CreateDialogStRules(RALROVO.SharkPLC.Compiler.STLib.Type type, PropertyDefinitionBase p);
	}
}
