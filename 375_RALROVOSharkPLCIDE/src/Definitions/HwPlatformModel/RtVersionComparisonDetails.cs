/*
 * Holds the result of a runtime version map comparison together with a message that goes with it.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using RALROVO.ApplicationModel.Infrastructure;
using System.Runtime.Versioning;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
	public struct RtVersionComparisonDetails
	{
		public RtVersionMapComparison Comparison;
		public string Message;

		/// <summary>
		/// Stores both values exactly as given.
		/// </summary>
		public RtVersionComparisonDetails(RtVersionMapComparison comparison, string message)
		{
			Comparison = comparison;
			Message = message;
		}
	}
}
