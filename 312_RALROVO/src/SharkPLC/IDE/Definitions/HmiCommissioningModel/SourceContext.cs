/*
 * Bundles a target item reference, its deploy platform and the instance models referenced for it
 * into one object. The constructor stores its arguments without checking them. None of the
 * properties can change afterward.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
	public sealed class SourceContext
	{
		public ItemReference Target { get; }
		public DeployPlatform Platform { get; }
		public IEnumerable<InstanceModel> ReferencedModels { get; }

		public SourceContext(ItemReference target, DeployPlatform platform, IEnumerable<InstanceModel> models)
		{
			Target = target;
			Platform = platform;
			// The sequence is kept as passed, so a lazy query is re-evaluated on every enumeration
			// and later changes to a backing collection show through.
			ReferencedModels = models;
		}
	}
}
