/*
 * Tags the generic text gadget definition with IHmiTextTpgGadgetDefinition without adding members,
 * passing every argument straight to the base constructor.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	using System;

	public class HmiTextTpgGadgetDefinitionGeneric : HmiTextGadgetDefinitionGeneric, IHmiTextTpgGadgetDefinition
	{
		public HmiTextTpgGadgetDefinitionGeneric(string name, string category, Uri icon, Type type, string key, bool canAddChildren = false, Func<IHmiTextGadget> emptyInstanceFactory = null) : base(name, category, icon, type, key, canAddChildren, emptyInstanceFactory)
		{
		}
	}
}
