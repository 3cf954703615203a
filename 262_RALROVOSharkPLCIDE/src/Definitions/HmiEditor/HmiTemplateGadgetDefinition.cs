/*
 * Palette definition for the HMI template gadget, supplying its fixed name, key, icon, category
 * and type, plus one shared empty instance. CanHostChildren stays false, inherited from the base.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	using System;

	public class HmiTemplateGadgetDefinition : HmiTextGadgetBaseDefinition
	{
		public const string HmiTemplateGadgetName = "HMI Template";

		/// <summary>
		/// Equals this class's full type name, the same value the base Key would return.
		/// </summary>
		private const string HmiTemplateGadgetDefinitionKey
			= "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTemplateGadgetDefinition";

		private static readonly Lazy<IHmiTextGadget> m_Empty;

		private static readonly Uri iconUri
			= new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/Gadgets/template_16.png");

		static HmiTemplateGadgetDefinition()
		{
			// Built on the first EmptyInstance read and initialized by the text gadget manager;
			// because it is static, every definition instance shares that one gadget.
			m_Empty = new Lazy<IHmiTextGadget>(() =>
			{
				IHmiTextGadget gadget = new HmiTemplateGadget();
				HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);
				return gadget;
			});
		}

		public HmiTemplateGadgetDefinition()
		{
		}

		public override string Category
		{
			get { return HmiTextGadgetCategoryNames.MainCategory; }
		}

		public override string Name
		{
			get { return HmiTemplateGadgetName; }
		}

		public override string Key
		{
			get { return HmiTemplateGadgetDefinitionKey; }
		}

		public override Uri Icon
		{
			get { return iconUri; }
		}

		public override Type Type
		{
			get { return typeof(HmiTemplateGadget); }
		}

		public override IHmiTextGadget EmptyInstance
		{
			get { return m_Empty.Value; }
		}
	}
}
