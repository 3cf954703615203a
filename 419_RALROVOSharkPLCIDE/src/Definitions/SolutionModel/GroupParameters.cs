/*
 * Declares the abstract base for group parameters. It holds two boolean properties that default to
 * false and are hidden by default, and requires each subclass to supply its defining protocol and
 * the parameter type it matches. InheritedExport makes every derived class an MEF export of
 * GroupParameters.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    [InheritedExport]
    public abstract class GroupParameters : Parameters
    {
        [ItemDefinition, Definition(typeof(GroupParameters))]
        public static readonly PropertyDefinitionBase<bool> ChangesOnlyProperty =
            PropertyDefinitions.DefineSimple<bool>(
                "Group.ChangesOnly",
                false,
                null,
                PropertyFlags.HiddenByDefault);

        [ItemDefinition, Definition(typeof(GroupParameters))]
        public static readonly PropertyDefinitionBase<bool> DoLogicalOrOverlapped =
            PropertyDefinitions.DefineSimple<bool>(
                "Group.DoLogicalOrOverlapped",
                false,
                null,
                PropertyFlags.HiddenByDefault);

        public abstract Protocol DefiningProtocol { get; }
        /// <summary>
        /// Subclasses name the parameter type they match; for example, DummyGroupParameters returns
        /// typeof(DummyDataPointParameters).
        /// </summary>
        public abstract Type MatchParameterType { get; }
    }
}
