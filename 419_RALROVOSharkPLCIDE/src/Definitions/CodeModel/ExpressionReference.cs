/*
 * Models an FBD port bound to expression text rather than a variable. It keeps the text as a
 * case-insensitive identifier, a free-form type string, and an optional inner reference whose
 * resolved element it mirrors into its own Element. That mirroring happens wherever the inner
 * reference is set: in Create, in the Reference setter, in UpdateReference, and in ReadFrom.
 * Equality, cloning and serialization all work on the same three fields.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    /// <summary>
    /// (written from its callers: 419's name helpers, 369's FBD editor): an FBD port bound to an expression
    /// text rather than a variable; <see cref="ExpressionType"/> tells its kind ("retval", "dynin", "dynout"), and
    /// <see cref="Reference"/> is the element the expression stands on (refactored with it). The validation handed
    /// to <see cref="Create"/> is asked before the reference is made.
    /// </summary>
    [SerializationGuid("5076E291-51CF-43E9-B776-D575162FE6B6" /* should never change */)]
    [DebuggerDisplay("ExpressionReference : Expression = {Expression}, Type = {ExpressionType}, Reference = {Reference}")]
    public sealed class ExpressionReference : DeferredReference, IEquatable<ExpressionReference>
    {
        private const string SerializationNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        /// <summary>
        /// Starts as an empty identifier, so Expression is never null on an instance built without
        /// Create or ReadFrom.
        /// </summary>
        private IIdentifier m_ExpressionIdentifier = string.Empty.AsIdentifier(true);
        private string m_ExpressionType = string.Empty;
        /// <summary>
        /// Optional; when null the expression stands on no element and Element stays null.
        /// </summary>
        private DeferredReference m_Reference;

        public string Expression => m_ExpressionIdentifier.Value;

        public IIdentifier ExpressionIdentifier => m_ExpressionIdentifier;

        public string ExpressionType => m_ExpressionType;

        // 369's project rename moves an expression's element to the project's new module
        public DeferredReference Reference
        {
            get => m_Reference;
            set
            {
                // Element is copied along with the reference, so the two cannot drift apart;
                // assigning null clears both.
                m_Reference = value;
                Element = value?.Element;
            }
        }

        /// <summary>
        /// With no inner reference there is nothing to resolve, so it counts as resolved.
        /// </summary>
        public override bool IsResolved => m_Reference == null || m_Reference.IsResolved;

        public static ExpressionReference Create(string expression, string expressionType, Func<string, bool> validation, DeferredReference reference)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));
            // A null validation skips the check. A text the validation rejects throws
            // ArgumentException, with the text itself as the message.
            if (validation != null && !validation(expression))
                throw new ArgumentException(expression, nameof(expression));

            return new ExpressionReference
            {
                m_ExpressionIdentifier = expression.AsIdentifier(true),
                m_ExpressionType = expressionType ?? string.Empty,
                m_Reference = reference,
                Element = reference?.Element,
            };
        }

        internal override void UpdateReference(CompoundTable table, ConcurrentDictionary<string, object> computedValues)
        {
            // With no inner reference there is nothing to update, and Element is left as it is.
            if (m_Reference == null)
                return;
            m_Reference.UpdateReference(table, computedValues);
            // The inner reference may resolve to a new element, so Element is copied again after
            // updating it.
            Element = m_Reference.Element;
        }

        public override int GetHashCode()
        {
            // The hash leaves the reference out but uses only fields that Equals also compares, so
            // equal instances still hash alike.
            return m_ExpressionIdentifier.GetHashCode() ^ m_ExpressionType.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ExpressionReference);
        }

        public bool Equals(ExpressionReference other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (other is null) return false;
            // The type is compared by string equality, the identifier through its
            // IEquatable<IIdentifier> implementation, and the references with static Equals, which
            // treats two nulls as equal.
            return m_ExpressionType == other.m_ExpressionType
                && ((IEquatable<IIdentifier>)m_ExpressionIdentifier).Equals(other.m_ExpressionIdentifier)
                && Equals(m_Reference, other.m_Reference);
        }

        public override object Clone()
        {
            // A shallow clone: the copy shares the identifier and the same inner reference
            // instance.
            return new ExpressionReference { m_ExpressionIdentifier = m_ExpressionIdentifier, m_ExpressionType = m_ExpressionType, m_Reference = m_Reference, Element = Element };
        }

        protected override void WriteTo(IWriter writer)
        {
            // Both attributes use an empty default. The inner reference is written only when
            // present, and ReadFrom's as-cast yields null when nothing usable is read.
            writer.WriteValueAsAttribute(SerializationNamespace, "expression", Expression, string.Empty);
            writer.WriteValueAsAttribute(SerializationNamespace, "type", m_ExpressionType, string.Empty);
            if (m_Reference != null)
                writer.WriteAbstractObject(SerializationNamespace, "reference", m_Reference);
        }

        protected override void ReadFrom(IReader reader)
        {
            m_ExpressionIdentifier = reader.ReadValueAsAttribute(SerializationNamespace, "expression", string.Empty).AsIdentifier(true);
            m_ExpressionType = reader.ReadValueAsAttribute(SerializationNamespace, "type", string.Empty);
            m_Reference = reader.ReadAbstractObject(SerializationNamespace, "reference") as DeferredReference;
            // Element is rebuilt from the loaded reference, since it is not serialized itself.
            Element = m_Reference?.Element;
        }

        public override string ToString()
        {
            return Expression;
        }
    }
}
