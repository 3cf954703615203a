/*
 * Marks a class for composition export as an ICommissioningContextProvider and carries the
 * platform keys it serves as export metadata.
 */
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
	[MetadataAttribute, AttributeUsage(
		 AttributeTargets.Class, AllowMultiple = false)]
	public sealed class CommissioningContextProviderExportAttribute : ExportAttribute
	{
		public CommissioningContextProviderExportAttribute(params string[] keys)
			: base(typeof(ICommissioningContextProvider))
		{
			// With no arguments the keys are an empty array, and the manager then registers no key
			// for that provider.
			Keys = keys;
		}
		
		public string[] Keys { get; }
	}
}
