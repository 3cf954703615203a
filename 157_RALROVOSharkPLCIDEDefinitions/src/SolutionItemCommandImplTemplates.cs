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
