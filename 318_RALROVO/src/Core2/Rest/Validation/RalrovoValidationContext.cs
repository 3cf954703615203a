/*
 * Collects validation errors while walking an object graph. Each nested object gets a child
 * context whose path is the chain of non-blank context names from the root. Every message,
 * validator registration and problem list lives on the root, so all contexts of one run share
 * them. ValidateWithOptions creates the root, validates the object and returns the root's
 * problems, or null when nothing was reported. Objects are checked by their own
 * IRalrovoValidatable methods, by caller-supplied delegates, or by a validator registered on the
 * root for their exact runtime type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.Core2.Rest.Validation
{
    /// <summary>
    /// Holds two kinds of findings: structured per-item problems with limits, and plain text errors
    /// of the form "path: message".
    /// </summary>
    public class RalrovoValidationProblems
    {
        public List<string> Errors { get; }
        public List<RALROVO.Core2.Rest.RemoteData.ModelItemValidationProblem> Problems { get; }

        public RalrovoValidationProblems(List<RALROVO.Core2.Rest.RemoteData.ModelItemValidationProblem> problems, List<string> errors)
        {
            Errors = errors;
            Problems = problems;
        }

        public bool AnyProblem()
        {
            return (Problems?.Count > 0) || (Errors?.Count > 0);
        }
    }

    public class RalrovoValidationContext
    {
        private const bool UseUniqueMessage = true;

        public object Options { get; private set; }

        /// <summary>
        /// The object is validated with a null name, so its sub context adds nothing to the path
        /// and the root's name starts every path.
        /// </summary>
        public static RalrovoValidationProblems ValidateWithOptions<T>(object options, string name, T obj, bool canBeNull, DCustomValidate<T> customValidate = null, DCustomRegisterValidators customRegisterValidators = null)
        {
            RalrovoValidationContext ctx = new RalrovoValidationContext(name);

            ctx.Options = options;

            ctx.ValidateObject<T>(null, obj, canBeNull, customValidate, customRegisterValidators);

            // The problem list is created lazily on the first message, so a clean run returns null
            // rather than an empty object.
            return ctx.m_Root?.m_ValidationProblems;
        }

        public static RalrovoValidationProblems Validate<IValidatable>(string name, IValidatable obj, bool canBeNull)
        {
            return ValidateWithOptions<IValidatable>(null, name, obj, canBeNull);
        }

        public readonly string Name = null;
        /// <summary>
        /// Names of this context and its ancestors, root first; blank names are skipped, and the
        /// list is fixed when the context is created.
        /// </summary>
        private List<string> m_Path = null;

        private RalrovoValidationContext m_Root = null;
        private RalrovoValidationContext m_Parent = null;
        private List<RalrovoValidationContext> m_SubContexts = null;
        private RalrovoValidationProblems m_ValidationProblems = null;
        /// <summary>
        /// Root-only sets of hash codes used to drop repeated errors and problems; they are created
        /// together with the problem list.
        /// </summary>
        private HashSet<Int32> m_UniqueMessageHashes = null;
        private HashSet<Int32> m_UniqueProblemsHashes = null;

        private Dictionary<Type, Action<RalrovoValidationContext, object>> m_Validators = null;

        public RalrovoValidationContext(string name)
            : this(name, null)
        {
        }

        private RalrovoValidationContext(string name, RalrovoValidationContext parent)
        {
            Name = name;

            m_SubContexts = null;

            m_Parent = parent;
            m_Root = ((parent == null) ? this : parent.m_Root);

            // update path structure for nesting
            m_Path = new List<string>();

            // Walks up from this context to the root, inserting each name at the front, so root
            // "input" with child "request" and grandchild "items" yields [input, request, items].
            RalrovoValidationContext crawler = this;
            while (crawler != null)
            {
                if (!String.IsNullOrWhiteSpace(crawler.Name))
                    m_Path.Insert(0, crawler.Name);

                crawler = crawler.m_Parent;
            }
        }

        /// <summary>
        /// Validators live on the root under the exact type T, so a later registration for the same
        /// type replaces the earlier one, and a subclass instance does not match.
        /// </summary>
        public void RegisterValidator<T>(Action<RalrovoValidationContext, T> validate)
        {
            if (m_Root.m_Validators == null)
                m_Root.m_Validators = new Dictionary<Type, Action<RalrovoValidationContext, object>>();

            m_Root.m_Validators[typeof(T)] = (ctx, obj) => validate(ctx, (T)obj);
        }

        public RalrovoValidationContext NewSubContext(string name)
        {
            if (m_SubContexts == null)
                m_SubContexts = new List<RalrovoValidationContext>();

            RalrovoValidationContext ctx = new RalrovoValidationContext(name, this);

            // Children inherit the options object, so nested Validate methods see the same options
            // as the root.
            ctx.Options = Options;

            m_SubContexts.Add(ctx);

            return ctx;
        }

        public void AddInvalidMessage(string name, string message)
        {
            AddInvalidMessage(m_Path, name, null, message);
        }

        /// <summary>
        /// Builds the item path by joining the path entries with dots and appending the item,
        /// dropping the trailing dot when no item is given. With a problem kind it records a
        /// structured problem at that path; otherwise it records a text error. For example, path
        /// [input, request], item "name" and message "Cannot be null." give "input.request.name:
        /// Cannot be null.".
        /// </summary>
        public void AddInvalidMessage(List<string> path, string item, RALROVO.Core2.Rest.RemoteData.ValidationProblem? problem, string message = null, string loLimit = null, string hiLimit = null)
        {
            string error = null;
            RALROVO.Core2.Rest.RemoteData.ModelItemValidationProblem itemProblem = null;

            StringBuilder sb = new StringBuilder();

            foreach (var entry in path)
            {
                sb.Append(entry);
                sb.Append(".");
            }

            if (item != null)
                sb.Append(item);

            if (path != null && path.Count > 0 && item == null)
                sb.Remove(sb.Length - 1, 1);

            if (problem != null)
            {
                itemProblem = new RALROVO.Core2.Rest.RemoteData.ModelItemValidationProblem()
                {
                    Item = sb.ToString(),
                    Problem = problem.Value,
                    Message = message,
                    LoLimit = loLimit,
                    HiLimit = hiLimit,
                };
            }
            else
            {
                sb.Append(": ");
                sb.Append(message);
                error = sb.ToString();
            }

            if (m_Root.m_ValidationProblems == null)
            {
                m_Root.m_ValidationProblems = new RalrovoValidationProblems(new List<RALROVO.Core2.Rest.RemoteData.ModelItemValidationProblem>(), new List<string>());
                m_Root.m_UniqueMessageHashes = new HashSet<int>();
                m_Root.m_UniqueProblemsHashes = new HashSet<Int32>();
            }

            var inserted = true;

            // A message whose hash is already in the set is dropped, so the same text or problem
            // reported twice appears once.
            if (itemProblem != null)
                inserted = m_Root.m_UniqueProblemsHashes.Add(itemProblem.GetHashCode());
            else
                inserted = m_Root.m_UniqueMessageHashes.Add(error.GetHashCode());

            if (inserted)
            {
                if (itemProblem != null)
                    m_Root.m_ValidationProblems.Problems.Add(itemProblem);
                else
                    m_Root.m_ValidationProblems.Errors.Add(error);
            }
        }

        /// <summary>
        /// IRalrovoValidatable objects or custom delegates get their own named sub context;
        /// anything else falls back to a root-registered validator for its runtime type, and a sub
        /// context is only created when one is found.
        /// </summary>
        public void Validate<T>(T obj, string name, DCustomValidate<T> customValidate = null, DCustomRegisterValidators customRegisterValidators = null)
        {
            RalrovoValidationContext ctx = null;

            // A sub context is created up front only for self-validating objects or when delegates
            // are given. A custom register delegate runs only together with a custom validate
            // delegate; otherwise the object's own RegisterValidators is called.
            if (obj is IRalrovoValidatable || (customValidate != null) || (customRegisterValidators != null))
            {
                ctx = NewSubContext(name);

                if (customRegisterValidators != null)
                {
                    if (customValidate != null)
                        customRegisterValidators(ctx);
                }
                else
                {
                    (obj as IRalrovoValidatable)?.RegisterValidators(ctx);
                }
            }

            // A custom validate delegate takes precedence over the object's own Validate method.
            if (ctx != null && (obj is IRalrovoValidatable || (customValidate != null)))
            {
                // try validate
                if (customValidate != null)
                {
                    customValidate(ctx, obj);
                }
                else
                {
                    (obj as IRalrovoValidatable).Validate(ctx);
                }
            }
            else
            {
                // Fallback for plain objects: look up a validator registered on the root for the
                // exact runtime type, and validate in a new sub context only if one exists;
                // without a match nothing is checked.
                if (obj != null)
                {
                    // find validator
                    Action<RalrovoValidationContext, object> validator;
                    if (m_Root.m_Validators != null)
                    {
                        if (m_Root.m_Validators.TryGetValue(obj.GetType(), out validator))
                        {
                            // create sub context
                            ctx = NewSubContext(name);

                            // try to validate
                            validator(ctx, obj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the value is valid, which lets callers continue with further checks
        /// only on success.
        /// </summary>
        public bool ValidateValue(string name, bool isInvalid, string message)
        {
            if (isInvalid)
            {
                // update object with error report
                m_Root.AddInvalidMessage(m_Path, name, null, message);
            }

            return !isInvalid;
        }

        /// <summary>
        /// A required null records "Cannot be null." and stops; an allowed null is skipped without
        /// validation.
        /// </summary>
        public void ValidateObject<T>(string name, T obj, bool canBeNull = true, DCustomValidate<T> customValidate = null, DCustomRegisterValidators customRegisterValidators = null)
        {
            if (ValidateValue(name, (!canBeNull && (obj == null)), "Cannot be null."))
                if (obj != null)              // check null -> skip rest
                    Validate<T>(obj, name, customValidate, customRegisterValidators);
        }

        public void ValidateList<T>(string name, IEnumerable<T> list, bool canBeNullOrEmpty = true, bool itemsCanBeNull = true)
        {
            if (ValidateValue(name, (!canBeNullOrEmpty && (list == null)), "Cannot be null."))
            {
                if (list != null)
                {
                    int count = 0;
                    foreach (var item in list)
                    {
                        ValidateObject<T>(String.Format("{0}[{1}]", name, "i"), item, itemsCanBeNull, null, null);
                        count += 1;
                    }

                    // The empty check runs after iterating and, like the null check, applies only
                    // when the list may not be empty.
                    ValidateValue(name, (!canBeNullOrEmpty && (count == 0)), "Cannot be empty.");
                }
            }
        }
    }
}
