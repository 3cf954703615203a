/*
 * Exports a property definition through MEF under a key and carries, as metadata, the predicate
 * keys that decide when it applies, how they combine and an evaluation group. The attribute may be
 * placed several times on one field or property.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    [MetadataAttribute, AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class VariablePropertyMetadataAttribute : ExportAttribute
    {
        public VariablePropertyMetadataAttribute(string exportKey, string evaluationGroup, PredicateMode mode, params string[] predicateKeys)
            : base(exportKey, typeof(PropertyDefinitionBase))
        {
            // A null array, an empty array or any null or empty key all throw
            // ArgumentNullException, so at least one usable key is always stored.
            if (predicateKeys == null || predicateKeys.Length == 0 || predicateKeys.Any(string.IsNullOrEmpty))
                throw new ArgumentNullException(nameof(predicateKeys));

            if (string.IsNullOrEmpty(exportKey))
                throw new ArgumentNullException(nameof(exportKey));

            PredicateKeys = predicateKeys;
            EvaluationGroups = evaluationGroup;
            Modes = mode;
        }
        /// <summary>
        /// Shorthand that sets no evaluation group and combines the given keys with AND.
        /// </summary>
        public VariablePropertyMetadataAttribute(string exportKey, params string[] predicateKeys)
            : this(exportKey, null, PredicateMode.AND, predicateKeys)
        {

        }

        public string[] PredicateKeys { get; private set; }
        public PredicateMode Modes { get; private set; }
        public string EvaluationGroups { get; private set; }
    }
}
