/*
 * Declares a rules class whose only member is a private nested class with an empty constructor;
 * neither holds state or behavior.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extenders;
using RALROVO.Domain2.Store.Extenders;
using RALROVO.StatServer.Shared;

namespace RALROVO.Domain2.Store.Rules
{
    class StoreRules_GenericGroup
    {
        #region GenericGroup

        private class GenericGroup
        {
            public GenericGroup()
            {
            }
        }

        #endregion GenericGroup
    }
}
