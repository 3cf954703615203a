namespace RALROVO.SharkPLC.IDE.Definitions
{
	/// <summary>
	/// Template holds the %count%, %count1% and %table% placeholders; ItemTemplate is repeated once
	/// per row.
	/// </summary>
	class ExportTableTemplate
	{
		public string Template;
		public string ItemTemplate;
	}

	class ExportIOLTemplate
	{
		public ExportTableTemplate Inputs = new ExportTableTemplate();
		public ExportTableTemplate Outputs = new ExportTableTemplate();
		public ExportTableTemplate Locals = new ExportTableTemplate();
	}
}

namespace RALROVO.SharkPLC.IDE.Definitions
{
	/// <summary>
	/// The HTML templates the Export I/O/L and Export enum states commands fill (written from
	/// SolutionItemCommandImpl, their only caller; the file holds the template classes but not this one). Each
	/// table is a fragment: the I/O/L export writes its three tables one after another into one file. The first
	/// column spans the header row and one row per item (%count1%); the header names the count (%count%).
	/// </summary>
	static class SolutionItemCommandImplTemplates
	{
		static ExportTableTemplate Table(string caption, string headers, string itemCells)
		{
			return new ExportTableTemplate
			{
				Template = "<table border=\"1\">\r\n<tr><th rowspan=\"%count1%\">" + caption + " (%count%)</th>" + headers + "</tr>\r\n%table%</table>\r\n",
				ItemTemplate = "<tr>" + itemCells + "</tr>\r\n"
			};
		}

		public static ExportIOLTemplate GetHtmlExportTemplate()
		{
			const string headers = "<th>Name</th><th>Type</th><th>Retain</th>", cells = "<td>%name%</td><td>%type%</td><td>%isretain%</td>";
			return new ExportIOLTemplate
			{
				Inputs = Table("Inputs", headers, cells),
				Outputs = Table("Outputs", headers, cells),
				Locals = Table("Locals", headers, cells)
			};
		}

		public static ExportTableTemplate GetHtmlEnumExportTemplate()
		{
			return Table("States", "<th>Name</th><th>Value</th>", "<td>%stateName%</td><td>%stateValue%</td>");
		}
	}
}
