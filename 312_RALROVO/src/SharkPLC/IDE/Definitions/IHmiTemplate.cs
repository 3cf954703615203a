/*
 * An HMI template with a type, a parent item and a deletion flag.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public interface IHmiTemplate
	{
		bool IsDeleted { get; set; }
		HmiTemplateType TemplateType { get; }
		Item ParentItem { get; }
	}
}
