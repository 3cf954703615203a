using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// Common base for text gadget definitions. By default a gadget cannot host children, and
	/// ToString gives the palette name.
	/// </summary>
	public abstract class HmiTextGadgetBaseDefinition : IHmiTextGadgetDefinition
	{
		public HmiTextGadgetBaseDefinition()
		{
		}

		public virtual bool CanHostChildren
		{
			get { return false; }
		}

		public override string ToString()
		{
			return Name;
		}

		public abstract string Category { get; }
		public abstract Uri Icon { get; }
		public abstract string Name { get; }
		public abstract Type Type { get; }
		public abstract IHmiTextGadget EmptyInstance { get; }
		/// <summary>
		/// The key is the definition's type name, as HmiTextGadgetDefinitions builds its keys.
		/// </summary>
		public virtual string Key { get { return GetType().FullName; } }
	}
}
