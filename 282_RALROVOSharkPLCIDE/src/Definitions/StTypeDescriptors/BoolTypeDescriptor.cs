/*
 * Describes the plain Bool elementary type. It matches only ElementaryType values of kind Bool and
 * identifies itself by the Bool full name. It also supplies default state mappings of 0 to False
 * and 1 to True.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    /// <summary>
    /// boolean type handler
    /// </summary>
    public class BoolTypeDescriptor :
        IStTypeStateMappingsDescriptor, IStTypeDescriptor, IIdentifiableTypeDescriptor
    {
        private static readonly IIdentifier[] m_BoolTypeName = new IIdentifier[] {
            ElementaryType.Bool.FullNameIdentifier
        };

        /// <summary>
        /// Built once on first access and shared across threads; callers do not receive these
        /// instances directly because GetDefaultStateMappings clones them.
        /// </summary>
        static readonly Lazy<IStateMapping[]> m_DefaultStateMappings = new Lazy<IStateMapping[]>
        (
                () => new IStateMapping[] {
                        new StateMapping
                        {
                            MappingType = StateMappingType.Value,
                            Value = 0,
                            Text = "False"
                        },
                        new StateMapping
                        {
                            MappingType = StateMappingType.Value,
                            Value = 1,
                            Text = "True"
                        }
                },
                 isThreadSafe: true
        );

        public IEnumerable<IIdentifier> StTypeIdentifiers
        {
            get { return m_BoolTypeName; }
        }

        public IEnumerable<IStateMapping> GetDefaultStateMappings(Type type)
        {
            // Each call clones every mapping and builds a new array, so callers get their own
            // mapping objects instead of the shared defaults. The type argument is not consulted.
            return m_DefaultStateMappings.Value.Select(mapping => mapping.Clone() as IStateMapping).ToArray();
        }

        public bool Match(Type type)
        {
            // Non-elementary types, and a null type, fail the as-cast and return false.
            var elementaryType = type as ElementaryType;
            if (elementaryType == null)
                return false;
            return elementaryType.Type == ElementaryType.Kind.Bool;
        }
    }
}
