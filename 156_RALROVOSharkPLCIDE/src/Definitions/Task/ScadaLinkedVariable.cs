/*
 * Holds one exportable variable: its property, its name, its link and a write flag. The
 * constructors leave the offset and history data null.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Task;

public class ScadaLinkedVariable : ILinkedVariable
{
	public string Name { get; set; }

	public PropertyDefinitionBase Property { get; set; }

	public bool IsWrite { get; set; }

	public HmiLinkBase HmiLinkBase { get; set; }

	public HmiOffsetData OffsetData { get; set; }

	public HistoryProbeStruct HistoryInfo { get; set; }

	/// <summary>
	/// This short constructor names the variable after its property.
	/// </summary>
	public ScadaLinkedVariable(PropertyDefinitionBase property, HmiLinkBase link, bool isWrite = false)
		: this(property, property.Name, link, isWrite)
	{
	}

	public ScadaLinkedVariable(PropertyDefinitionBase property, string name, HmiLinkBase link, bool isWrite = false)
	{
		Name = name;
		Property = property;
		HmiLinkBase = link;
		IsWrite = isWrite;
	}
}
