/*
 * Hard-coded limits for file length and for chart template and schema counts per project, marked
 * Obsolete so that every use is flagged.
 */
using System;

namespace RALROVO.SCADA.Shared.Const
{
	[Obsolete("Hard coded quotas. Used as a temporary location for everythng we do not have correctly implemenetd in the correct quata system.")]
	public static class TemporaryQuotasBeforeCorrectlyImplemented
	{
		public const int MaxFileLength = 10000000; // 10MB - everything
		
		public const int MaxChartTemplateCountPerProject = 60; // chart templates
		public const int MaxSchemasCountPerProject = 100; // schemas
	}
}
