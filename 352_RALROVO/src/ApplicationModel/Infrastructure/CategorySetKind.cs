using System.Collections.Concurrent;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// Names which documents a set selects relative to a category X. Documents that neither lie
	/// within X nor conflict with it are not selected by Subsets, Supersets or Conflicts.
	/// </summary>
	public enum CategorySetKind
	{
		Subsets,				// this document is completely within category X
		Supersets,				// this document contains all categories X
        Conflicts,				// documents that conflict at least one category X (docs that don't have X but don't have conflicts either are neither super- nor sub- sets)
		EffectiveSubsets		// documents that are within category X, but not within any subset of X
    }
}
