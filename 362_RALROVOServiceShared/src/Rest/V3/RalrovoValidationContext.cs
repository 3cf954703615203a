// The validation context of the Service.Shared V3 models: the 413 RalrovoValidationContext
// (RALROVO.Core.Rest.Validation) brought to this namespace, where it validates objects through
// this namespace's IRalrovoValidatable. As the V3 models call it, ValidateObject takes isRequired
// (the opposite of 413's canBeNull) and ValidateList's flags are optional.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Tree of named validation scopes; all messages and registered validators live in the root, so
    /// sub-contexts only contribute their path.
    /// </summary>
    public class RalrovoValidationContext
    {
        private const bool UseUniqueMessage = true;

        public object Options { get; private set; }

        public readonly string Name;

        // Items not null or empty, names not null or empty
        private List<string> m_Path;

        // Root context always exists
        private RalrovoValidationContext m_Root;

        // Null only for root context
        private RalrovoValidationContext m_Parent;

        private List<RalrovoValidationContext> m_SubContexts;

        // Lazy initialized only in root context
        private List<string> m_Errors;
        private HashSet<int> m_UniqueMessageHashes;

        // Lazy initialized only in root context
        private Dictionary<Type, Action<RalrovoValidationContext, object>> m_Validators;

        public RalrovoValidationContext(string name)
            : this(name, null)
        {
        }

        private RalrovoValidationContext(string name, RalrovoValidationContext parent)
        {
            Name = name;

            m_SubContexts = null;
            m_Parent = parent;
            // Every context shares the root's error list, so messages from any depth end up in one
            // Build result.
            m_Root = parent == null ? this : parent.m_Root;

            m_Path = new List<string>();
            // Path is built root-first from all ancestors; blank names are skipped, so an unnamed
            // root adds no leading segment.
            for (var level = this; level != null; level = level.m_Parent)
            {
                if (!string.IsNullOrWhiteSpace(level.Name))
                    m_Path.Insert(0, level.Name);
            }
        }

        public void RegisterValidator<T>(Action<RalrovoValidationContext, T> validate)
        {
            if (m_Root.m_Validators == null)
                m_Root.m_Validators = new Dictionary<Type, Action<RalrovoValidationContext, object>>();

            // A later registration for the same type replaces the earlier one, so each validatable of a list
            // can register its validators on the shared root.
            m_Root.m_Validators[typeof(T)] = (ctx, obj) => validate(ctx, (T)obj);
        }

        public RalrovoValidationContext NewSubContext(string name)
        {
            m_SubContexts = m_SubContexts ?? new List<RalrovoValidationContext>();

            var context = new RalrovoValidationContext(name, this);
            // Sub-contexts inherit the options so nested validators see the same settings as the
            // root.
            context.Options = Options;
            m_SubContexts.Add(context);
            return context;
        }

        public void AddInvalidMessage(string name, string message)
        {
            AddInvalidMessage(m_Path, name, message);
        }

        /// <summary>
        /// Each path segment is followed by a dot; with a null name the trailing dot is dropped,
        /// e.g. path [a, b] and name c gives "a.b.c: msg", name null gives "a.b: msg".
        /// </summary>
        public void AddInvalidMessage(List<string> path, string name, string message)
        {
            if (m_Root.m_Errors == null)
            {
                m_Root.m_Errors = new List<string>();
                // The hash set is created together with the error list, so both are null or both
                // exist.
                m_Root.m_UniqueMessageHashes = new HashSet<int>();
            }

            StringBuilder sb = new StringBuilder();
            foreach (var p in path)
            {
                sb.Append(p);
                sb.Append('.');
            }

            if (name != null)
                sb.Append(name);

            if (path != null && path.Count > 0 && name == null)
                sb.Remove(sb.Length - 1, 1);

            sb.Append(": ");
            sb.Append(message);

            var msg = sb.ToString();
            // Duplicates are dropped by string hash, so two different messages with the same hash
            // would keep only the first.
            if (m_Root.m_UniqueMessageHashes.Add(msg.GetHashCode()))
                m_Root.m_Errors.Add(msg);
        }

        /// <summary>
        /// Lookup uses the static type T, not the runtime type, so a validator registered for a
        /// derived type is not used when T is a base type; objects implementing
        /// IRalrovoValidatable always take precedence.
        /// </summary>
        public void Validate<T>(T obj, string name)
        {
            Action<RalrovoValidationContext, object> validator;

            var validatable = obj as IRalrovoValidatable;
            if (validatable != null)
            {
                var context = NewSubContext(name);
                validatable.RegisterValidators(context);
                validatable.Validate(context);
            }
            else if (m_Root.m_Validators != null && m_Root.m_Validators.TryGetValue(typeof(T), out validator))
            {
                validator(NewSubContext(name), obj);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when no message was added; the returned list is the
        /// live root list.
        /// </summary>
        public List<string> Build()
        {
            if (m_Root == null || m_Root.m_Errors == null)
                return null;

            var results = m_Root.m_Errors;
            return results;
        }

        public static List<string> ValidateWithOptions<IValidatable>(object options, string name, IValidatable obj, bool canBeNull)
        {
            var context = new RalrovoValidationContext(name);
            context.Options = options;
            // Passing a null name keeps the root object's own name out of the field segment of
            // messages.
            context.ValidateObject<IValidatable>(null, obj, !canBeNull);
            return context.Build();
        }

        public static List<string> Validate<IValidatable>(string name, IValidatable obj, bool canBeNull)
        {
            return ValidateWithOptions<IValidatable>(null, name, obj, canBeNull);
        }

        /// <summary>
        /// Returns true when the value is valid, so callers can chain further checks only on valid
        /// input.
        /// </summary>
        public bool ValidateValue(string name, bool isInvalid, string message)
        {
            if (isInvalid)
                m_Root.AddInvalidMessage(m_Path, name, message);

            return !isInvalid;
        }

        public void ValidateObject<T>(string name, T obj, bool isRequired = false)
        {
            var canBeNull = !isRequired;
            if (ValidateValue(name, !canBeNull && obj == null, "Cannot be null.") && obj != null)
                this.Validate(obj, name);
        }

        public void ValidateList<T>(string name, System.Collections.Generic.IEnumerable<T> list, bool canBeNullOrEmpty = true, bool itemsCanBeNull = true)
        {
            if (ValidateValue(name, !canBeNullOrEmpty && list == null, "Cannot be null.") && list != null)
            {
                int count = 0;
                foreach (var item in list)
                {
                    // Every item gets the same label "name[i]", so identical messages from
                    // different items collapse into one through the unique-message check.
                    ValidateObject(string.Format("{0}[{1}]", name, "i"), item, !itemsCanBeNull);
                    count++;
                }
                // Emptiness is checked after enumeration, so the sequence is enumerated only once.
                ValidateValue(name, !canBeNullOrEmpty && count == 0, "Cannot be empty.");
            }
        }
    }
}
