/*
 * Abstract base for HMI elements that adds optional size, alignment, and lists of actions and
 * evaluators to what MetadataBase persists. ReadFrom and WriteTo each handle the base first, then
 * the element's own attributes, then the two polymorphic lists, and Image follows the same
 * base-first order. Alignments fall back to Left and Top on read, and a list is written only when
 * it has entries.
 */
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	public abstract class HmiElement : MetadataBase
	{
		/// <summary>
		/// These are nullable so a size can be left unset; ReadFrom reads them as int? with no
		/// fallback.
		/// </summary>
		public int? Height;
		public int? Width;

		public HorizontalAlignment HorizontalAlignment;
		public VerticalAlignment VerticalAlignment;

		public const string XML_ATTRIBUTE_width = "width";
		public const string XML_ATTRIBUTE_height = "height";
		public const string XML_ATTRIBUTE_horizontalAlignment = "horizontalAlignment";
		public const string XML_ATTRIBUTE_verticalAlignment = "verticalAlignment";

		public const string XML_PROPERTY_actions = "actions";
		public const string XML_PROPERTY_evaluators = "evaluators";

		public List<IAction> Actions { get; private set; }
		public List<IEvaluator> Evaluators { get; private set; }

		/// <summary>
		/// These are readonly instance fields, not constants; ReadFrom uses them as fallbacks while
		/// WriteTo passes the literals Left and Top, so both places must change together.
		/// </summary>
		public readonly HorizontalAlignment DEFAULT_HorizontalAlignment = HorizontalAlignment.Left;
		public readonly VerticalAlignment DEFAULT_VerticalAlignment = VerticalAlignment.Top;

		public HmiElement() : base()
		{
			Actions = new List<IAction>();
			Evaluators = new List<IEvaluator>();

			HorizontalAlignment = DEFAULT_HorizontalAlignment;
			VerticalAlignment = DEFAULT_VerticalAlignment;
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			Width = reader.ReadValueAsAttribute<int?>(NsHmi.NamespaceName, XML_ATTRIBUTE_width);
			Height = reader.ReadValueAsAttribute<int?>(NsHmi.NamespaceName, XML_ATTRIBUTE_height);

			HorizontalAlignment = reader.ReadValueAsAttribute<HorizontalAlignment>(NsHmi.NamespaceName, XML_ATTRIBUTE_horizontalAlignment, DEFAULT_HorizontalAlignment);
			VerticalAlignment = reader.ReadValueAsAttribute<VerticalAlignment>(NsHmi.NamespaceName, XML_ATTRIBUTE_verticalAlignment, DEFAULT_VerticalAlignment);

			// This replaces the lists made by the constructor, and OfType silently drops any read
			// object that does not implement IAction or IEvaluator.
			Actions = reader.ReadListOfAbstractObjects(NsHmi.NamespaceName, XML_PROPERTY_actions).OfType<IAction>().ToList();
			Evaluators = reader.ReadListOfAbstractObjects(NsHmi.NamespaceName, XML_PROPERTY_evaluators).OfType<IEvaluator>().ToList();
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_width, Width);
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_height, Height);
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_horizontalAlignment, HorizontalAlignment, HorizontalAlignment.Left);
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_verticalAlignment, VerticalAlignment, VerticalAlignment.Top);

			// An empty list produces no actions or evaluators property at all.
			if (Actions.Count > 0)
			{
				writer.WriteListOfAbstractObjects(NsHmi.NamespaceName, XML_PROPERTY_actions, Actions);
			}

			if (Evaluators.Count > 0)
			{
				writer.WriteListOfAbstractObjects(NsHmi.NamespaceName, XML_PROPERTY_evaluators, Evaluators);
			}
		}
	}
}
