/*
 * Represents a link to a template given by an ItemReference, building on TemplateLinkBase and
 * carrying a fixed serialization GUID. Create returns null instead of a link object when its
 * reference is null.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	[SerializationGuid("F252EC17-0DBF-4309-AF04-89A5FA4129FE")]
	public class GraphicTemplateLink : TemplateLinkBase
	{
		[Obsolete("Deserialization only constructor")]
		public GraphicTemplateLink()
		{
		}

		public GraphicTemplateLink(ItemReference templateReference)
            : base(templateReference)
		{
		}

		public static GraphicTemplateLink Create(ItemReference templateReference)
		{
			if (templateReference != null)
				return new GraphicTemplateLink(templateReference);
			return (GraphicTemplateLink) null;
		}
	}
}
