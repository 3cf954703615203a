using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System;
using System.Globalization;

namespace RALROVO.SharkPLC.IDE.Definitions.Task;

public class LinkedScadaVariable : LinkedVariable
{
	public Guid DpId { get; set; }

	public Guid ProjectId { get; set; }

	public LinkedScadaVariable(PropertyDefinitionBase property, HmiLinkBase link, bool isWrite = false)
		: base(property, link, isWrite)
	{
	}

	public Uri CreateDpUri()
	{
		return new Uri(string.Format(CultureInfo.InvariantCulture, "scada://dp/{0}/{1}", ProjectId, DpId));
	}

	public Uri CreateActionPropUri(string actionPropertyName)
	{
		return CreateActionPropUri(ProjectId, DpId, actionPropertyName);
	}

	public Uri CreatePropertyUri(string propertyName)
	{
		return CreatePropertyUri(ProjectId, DpId, propertyName);
	}

	/// <summary>
	/// This overload takes explicit ids, so it can address a data point other than this variable's;
	/// the name becomes the last path segment.
	/// </summary>
	public Uri CreateActionPropUri(Guid projectId, Guid dpId, string actionProperty)
	{
		return new Uri(string.Format(CultureInfo.InvariantCulture, "scada://aprop/{0}/{1}/{2}", projectId, dpId, actionProperty));
	}

	public static Uri CreatePropertyUri(Guid projectId, Guid dpId, string propertyName)
	{
		return new Uri(string.Format(CultureInfo.InvariantCulture, "scada://prop/{0}/{1}/{2}", projectId, dpId, propertyName));
	}
}
