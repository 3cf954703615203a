using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.Core.Rest.Validation
{
    /// <summary>
    /// Hard-coded validation parameters.
    /// </summary>
    public class ValidationOptionsV3
    {

        /// <summary>
        /// Whether the method ValidateIdentification is called on serverCredentials.
        /// Default implementation => false.
        /// </summary>
        public bool ValidateCredentials;

        /// <summary>
        /// If Request == null inside GLobalRequestV3<requestType>  
        /// then automatically creates request by new <requestType>. 
        /// </summary>
        public bool CreateDefaultRequestIfNull;
    }
    /// <summary>
    /// Helper class to be able to produce standardized validation results.
    /// </summary>
    public class RalrovoValidationContext
    {
        /// <summary>
        /// Never read in the shown code; duplicates are always dropped through the root's hash set,
        /// whatever this flag says.
        /// </summary>
        private const bool UseUniqueMessage = true;

        /// <summary>
        /// Gets the name of this sub-context, e.g. a property name or an index.
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// Names from the root down to this context, skipping null or whitespace names; built once
        /// in the constructor.
        /// </summary>
        private readonly List<string> m_Path;

        /// <summary>
        /// Errors, hashes and registered validators live only on the root, so every sub-context
        /// writes into one shared list.
        /// </summary>
        private RalrovoValidationContext m_Root;
        private RalrovoValidationContext m_Parent;
        private List<RalrovoValidationContext> m_SubContexts;
        private List<string> m_Errors;
        private HashSet<int> m_UniqueMessageHashes;
        private Dictionary<Type, Action<RalrovoValidationContext, object>> m_Validators;

        /// <summary>
        /// Options used in validation.
        /// </summary>
        public object Options { get; private set; }//povodne chcem tuna ziskat validationOptions ale nechcem robi v tomto pripade to cez template lebo jedna sa o dynamicke kontexty 

        /// <summary>
        /// Method to call validation on the provided object
        /// </summary>
        /// <param name="options">Options used in validation. In common case give required type validationOptions.</param>
        /// <param name="name">Name for this validation. Similar use as in constructor.</param>
        /// <param name="obj">Object to be validated.</param>
        /// <param name="canBeNull">Indicates whether the object can be null.</param>
        /// <returns>List of all occurred errors.</returns>
        public static List<string> ValidateWithOptions<IValidatable>(object options, string name, IValidatable obj, bool canBeNull)
        {
            // Options is set on the root before validating; NewSubContext copies it down to each
            // child as it is created.
            RalrovoValidationContext ctx = new RalrovoValidationContext(name) { Options = options };
            // A null name gives no path segment, so top-level messages begin with the context name
            // alone.
            ctx.ValidateObject<IValidatable>(null, obj, canBeNull);
            return ctx.Build();
        }

        /// <summary>
        /// Method to call validation on the provided object with RALROVO default validations for primitive types.
        /// </summary>
        /// <param name="name">Name for this validation. Similar use as in constructor.</param>
        /// <param name="obj">Object to be validated.</param>
        /// <param name="canBeNull">Indicates whether the object can be null.</param>
        /// <returns>List of all occurred errors.</returns>
        public static List<string> Validate<IValidatable>(string name, IValidatable obj, bool canBeNull)
        {
            return ValidateWithOptions(null, name, obj, canBeNull);
        }






        /// <summary>
        /// Constructor to use.
        /// </summary>
        /// <param name="name">Name (identification) of this validation context for later use in message.</param>
        public RalrovoValidationContext(string name) : this(name, null)
        {
        }

        /// <summary>
        /// Private constructor.
        /// </summary>
        /// <param name="name">Name (identification) of this validation context.</param>
        /// <param name="parent">Parent context.</param>
        private RalrovoValidationContext(string name, RalrovoValidationContext parent)
        {
            Name = name;
            m_SubContexts = null;
            m_Parent = parent;
            // A root is its own root; children inherit the parent's root so that all state is
            // shared across the tree.
            m_Root = (parent == null) ? this : parent.m_Root;

            // Compute path
            m_Path = new List<string>();
            RalrovoValidationContext ctx = this;
            while (ctx != null)
            {
                if (!string.IsNullOrWhiteSpace(ctx.Name))
                {
                    // Inserting at the front while walking up keeps the path ordered root first,
                    // e.g. "req", "request", "items[i]".
                    m_Path.Insert(0, ctx.Name);
                }

                ctx = ctx.m_Parent;
            }

        }

        /// <summary>
        /// Registers the custom validations on this context. The validator will
        /// be used when the validated object is of the particular type. 
        /// </summary>
        /// <typeparam name="T">The type of the validated object.</typeparam>
        /// <param name="validate">Delegate to be used.</param>
        public void RegisterValidator<T>(Action<RalrovoValidationContext, T> validate)
        {
            if (m_Root.m_Validators == null)
            {
                m_Root.m_Validators = new Dictionary<Type, Action<RalrovoValidationContext, object>>();
            }

            // A later registration for the same type anywhere in the tree replaces the earlier one,
            // because the dictionary is shared on the root.
            m_Root.m_Validators[typeof(T)] = (ctx, obj) => { validate(ctx, (T)obj); };
        }

        /// <summary>
        /// Creates new sub context under this context.
        /// </summary>
        /// <param name="name">Name of the new sub-context.</param>
        /// <returns>The new sub-context.</returns>
        public RalrovoValidationContext NewSubContext(string name)
        {
            m_SubContexts = m_SubContexts ?? new List<RalrovoValidationContext>();
            RalrovoValidationContext subCtx = new RalrovoValidationContext(name, this);
            // Options must be copied here, or validators in nested objects would see null and fall
            // back to defaults.
            subCtx.Options = Options; //povodne chcem tuna ziskat validationOptions ale nechcem robi v tomto pripade to cez template lebo jedna sa o dynamicke kontexty 
            m_SubContexts.Add(subCtx);
            return subCtx;
        }



        /// <summary>
        /// Adds a 'Field is missing/invalid' message to the validation results.
        /// </summary>
        /// <param name="name">Name of failed property.</param>
        public void AddInvalidMessage(string name, string message)
        {
            AddInvalidMessage(m_Path, name, message);
        }

        /// <summary>
        /// Adds a 'Field is missing/invalid' message to the validation results.
        /// </summary>
        /// <param name="path">Overrides the path for this message. In this case,
        /// the path of this context is ignored. Path may be null.</param>
        /// <param name="name">Name of failed property.</param>
        public void AddInvalidMessage(List<string> path, string name, string message)
        {
            // Both collections are created together, so m_UniqueMessageHashes is never null once
            // m_Errors exists.
            if (m_Root.m_Errors == null)
            {
                m_Root.m_Errors = new List<string>();
                m_Root.m_UniqueMessageHashes = new HashSet<int>();
            }

            StringBuilder sb = new StringBuilder();
            if (path != null)
            {
                foreach (var segment in path)
                {
                    sb.Append(segment);
                    sb.Append(".");
                }
            }
            if (name != null)
            {
                sb.Append(name);
            }

            // With path ["a","b"] and no name the builder holds "a.b."; the trailing dot is
            // removed to give "a.b: msg".
            if ((path != null) && (path.Count > 0) && (name == null))
            {
                // no field - remove previously added '.' at the end.
                sb.Remove(sb.Length - 1, 1);
            }

            sb.Append(": ");
            sb.Append(message);

            string singleMessage = sb.ToString();
            // Duplicates are detected by string hash, so two different messages whose hashes
            // collide keep only the first.
            if (!m_Root.m_UniqueMessageHashes.Add(singleMessage.GetHashCode()))
            {
                return;
            }

            m_Root.m_Errors.Add(singleMessage);
        }

        /// <summary>
        /// Validates the object in a new sub-context, either through the IRalrovoValidatable interface
        /// or through a validator registered for its type.
        /// </summary>
        /// <param name="obj">The object tree to validate.</param>
        /// <param name="name">Name of the new sub-context.</param>
        public void Validate<T>(T obj, string name)
        {
            if (obj is IRalrovoValidatable)
            {
                RalrovoValidationContext subCtx = NewSubContext(name);
                ((IRalrovoValidatable)obj).RegisterValidators(subCtx);
                ((IRalrovoValidatable)obj).Validate(subCtx);
            }
            else
            {
                Action<RalrovoValidationContext, object> validation;
                // The lookup uses the static type T, not the runtime type, so a validator
                // registered for a derived type is not used when T is a base type.
                if ((m_Root.m_Validators != null) && (m_Root.m_Validators.TryGetValue(typeof(T), out validation)))
                {
                    // A sub-context is created only when a validator runs, so unvalidated objects
                    // add no context.
                    validation(NewSubContext(name), obj);
                }
            }
        }

        /// <summary>
        /// Builds the list of the validations.
        /// </summary>
        /// <returns>List of validation failures or null, if no validation error exists.</returns>
        public List<string> Build()
        {
            // Returns the shared root list itself, not a copy, and returns null rather than an
            // empty list when there are no errors.
            if ((m_Root != null) && (m_Root.m_Errors != null))
            {
                return m_Root.m_Errors;
            }

            return null;
        }

        /// <summary>
        /// Makes the basic validation for one value.
        /// </summary>
        /// <param name="name">Name of the validated field.</param>
        /// <param name="isInvalid">Whether the value is valid or not.</param>
        /// <param name="message">The full error message used in a case o validation failure.</param>
        /// <returns>Whether the value is valid or not. Normally not needed.</returns>
        public bool ValidateValue(string name, bool isInvalid, string message)
        {
            if (isInvalid) //valid is if each is false
            {
                // Messages always go through the root, using this context's path.
                m_Root.AddInvalidMessage(m_Path, name, message);
            }

            return !isInvalid;
        }



        /// <summary>
        /// Validates an object.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="name">The name of the object to be checked.</param>
        /// <param name="obj">The object value.</param>
        /// <param name="canBeNull">Whether the object can be null.</param>
        public void ValidateObject<T>(string name, T obj, bool canBeNull)
        {
            // A null that is allowed passes the check, but the obj != null test keeps it from
            // being validated further.
            if (ValidateValue(name, !canBeNull && (obj == null), "Cannot be null.") && (obj != null))
            {
                Validate(obj, name);
            }
        }

        /// <summary>
        /// Validates a list.
        /// </summary>
        /// <typeparam name="T">Type of the list.</typeparam>
        /// <param name="name">The name of the list object.</param>
        /// <param name="list">The list.</param>
        /// <param name="canBeNullOrEmpty">Whether the list can be null or empty.</param>
        /// <param name="itemsCanBeNull">Whether the items inside the list can be null.</param>
        public void ValidateList<T>(string name, IEnumerable<T> list, bool canBeNullOrEmpty, bool itemsCanBeNull)
        {
            if (ValidateValue(name, !canBeNullOrEmpty && (list == null), "Cannot be null."))
            {
                if (list != null)
                {
                    int count = 0;
                    foreach (var element in list)
                    {
                        // Every element is reported with the literal index "i", e.g. "items[i]",
                        // so errors on different elements share one text and the hash check keeps
                        // only the first.
                        ValidateObject(string.Format("{0}[{1}]", name, "i"), element, itemsCanBeNull);
                        count++;
                    }

                    // The empty check runs only after enumeration, so an empty but non-null list
                    // is reported as "Cannot be empty.".
                    ValidateValue(name, !canBeNullOrEmpty && (count == 0), "Cannot be empty.");
                }
            }
        }
    }
}
