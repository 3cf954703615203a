/*
 * Builds a read-only computed property that lists the metadata of every non-output variable of the
 * library element a code unit refers to. Each read recomputes the list and keeps it in a transient
 * per-holder cache, so an array of unchanged length is refilled in place rather than replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesCodeUnitProperties
    {
        /// <summary>
        /// Hidden transient cache holding, per holder, the array last returned by
        /// ParametersMetadata.
        /// </summary>
        private static PropertyDefinitionBase<IEnumerable<Metadata>> m_ParametersMetadata =
            new SimplePropertyDefinition<IEnumerable<Metadata>>("Parameters.Metadata.Temporary.Cache",
                null, null, false, false, PropertyFlags.Transient);

        public static PropertyDefinitionBase<IEnumerable<Metadata>> ParametersMetadata =
            new TemporaryPropertyDefinition<IEnumerable<Metadata>, Metadata>("Parameters.Metadata.Temporary",
                holder =>
                {
                    IModuleScopedReference module = holder.Target;
                    Metadata[] oldValue = (Metadata[])m_ParametersMetadata.Get(holder);
                    LibraryElement el = (LibraryElement)module.Element;
                    // A reference without a resolved element yields an empty list and leaves the
                    // cache untouched.
                    if (el == null)
                        return Array.Empty<Metadata>();

                    Metadata[] inputs = el.Children
                        .Where(c => c is Variable variable && variable.VarKind != Variable.Kind.Output)
                        .Select(i => i.TryGetExistingRef(out LibraryElementReference ir) ? ir : null)
                        .Select(ir => ir.GetMetadata())
                        .Where(m => m != null)
                        .ToArray();

                    // With a cached array of 3 and 3 fresh inputs, the old instance is overwritten
                    // and returned, so consumers holding it see current values; a length change
                    // stores the new array instead.
                    if (oldValue != null && oldValue.Length == inputs.Length)
                    {
                        Array.Copy(inputs, oldValue, oldValue.Length);
                    }
                    else
                    {
                        m_ParametersMetadata.Set(holder, inputs);
                        oldValue = inputs;
                    }

                    return oldValue;
                },
                (cu, value) =>
                {
                    // Writes are rejected because the value is derived from the element's
                    // variables.
                    throw new NotSupportedException();
                },
                null);
    }
}
