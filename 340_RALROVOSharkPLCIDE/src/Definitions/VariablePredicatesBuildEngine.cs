/*
 * Exports a variable type predicate under AlarmPointKey that matches a type only when it is
 * non-null and its full name identifier equals the alarm point identifier.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class VariablePredicatesBuildEngine
    {
        public const string AlarmPointKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicatesBuildEngine.AlarmPoint";

        [Export(typeof(VariablePredicate))]
        static readonly VariableTypePredicate m_BoolPredicate = new VariableTypePredicate(AlarmPointKey,
            t => t != null && t.FullNameIdentifier.Equals(AlarmHelpers.AlarmPointIdentifier));
    }
}
