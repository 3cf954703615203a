/*
 * Data-driven text gadget definition whose constructor stores each descriptor value as given and
 * whose getters return them. The empty instance is created lazily, once, from the supplied factory
 * or from the gadget type.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	using System;

	public class HmiTextGadgetDefinitionGeneric : HmiTextGadgetBaseDefinition
	{
		private string m_Key;
		private string m_Category;
		private Lazy<IHmiTextGadget> m_Empty;
		private Uri m_Icon;
		private string m_Name;
		private Type m_Type;
		private bool m_CanHostChildren;

		public HmiTextGadgetDefinitionGeneric(string name, string category, Uri icon, Type type, string key, bool canHostChildren = false, Func<IHmiTextGadget> emptyInstanceFactory = null)
		{
			m_Name = name;
			m_Category = category;
			m_Icon = icon;
			m_Type = type;
			m_Key = key;
			// Without a factory, FallbackFactory is used; Lazy caches the result, so every
			// EmptyInstance read returns the same gadget.
			m_Empty = new Lazy<IHmiTextGadget>(emptyInstanceFactory ?? FallbackFactory);
			m_CanHostChildren = canHostChildren;
		}

		private IHmiTextGadget FallbackFactory()
		{
			try
			{
				// m_Type must implement IHmiTextGadget and have a public parameterless
				// constructor, and the new gadget is then initialized by the text gadget manager.
				var result = (IHmiTextGadget)Activator.CreateInstance(m_Type);
				HmiTextGadgetManager.Current.InitHmiTextGadget(result);
				return result;
			}
			catch
			{
				throw;
			}
		}

		public override string Category
		{
			get { return m_Category; }
		}

		public override IHmiTextGadget EmptyInstance
		{
			get
			{
				if (m_Empty != null)
					return m_Empty.Value;
				return null;
			}
		}

		public override Uri Icon
		{
			get { return m_Icon; }
		}

		public override string Name
		{
			get { return m_Name; }
		}

		public override string Key
		{
			get { return m_Key; }
		}

		public override Type Type
		{
			get { return m_Type; }
		}

		public override bool CanHostChildren
		{
			get { return m_CanHostChildren; }
		}
	}
}
