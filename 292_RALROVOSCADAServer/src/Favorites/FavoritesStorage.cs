using System.Collections.Generic;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence;
using RALROVO.Core.Access.Authentication;
using RALROVO.StructuredStorage.Shared;
using RALROVO.Core.Collections;
#if ASPCORE
using Microsoft.Extensions.Logging;
#endif

namespace RALROVO.SCADA.Server.Favorites
{
    public class GetFavoritesInput
    {
		public System.Threading.CancellationToken CancellationToken;
		public LogScope LogScope;

        public IRalrovoIdentity Identity;
        public Dictionary<string, List<string>> Filter;
    }
    public class GetFavoritesOutput
    {
        public List<Dictionary<string, string>> Items;
    }

    public class ModifyFavoritesInput
    {
        public System.Threading.CancellationToken CancellationToken;
        public LogScope LogScope;

        public IRalrovoIdentity Identity;
        public List<Dictionary<string, string>> ItemsToSet;
        public List<Dictionary<string, string>> ItemsToUnset;
    }
    public class ModifyFavoritesOutput
    {
        public int AddedCount { get; set; }
        public int RemovedCount { get; set; }

        public int NotAddedDuplicatesCount { get; set; }
        public int NotAddedAmbiguousCount { get; set; }
        public int NotAddedInsufficientRightsCount { get; set; }

        public int NotRemovedNotExistsCount { get; set; }
        public int NotRemovedAmbiguousCount { get; set; }
        public int NotRemovedInsufficientRightsCount { get; set; }
    }
}
