/*
 * Provides a typed property view whose Value reads and writes through a rules object, and a
 * wrapper that validates each write first. ModifyRulesInternal builds defaults for the parts the
 * supplied rules leave null: writable unless the property is read-only, always visible, a getter
 * through the property definition, and a validation that reports nothing. It then combines those
 * defaults with the supplied rules. The validating wrapper builds on that result and puts a check
 * in front of its setter. SetRulesInternal stores the final rules, and ResetRulesAndTarget
 * replaces them with a setter that does nothing and a getter returning default(T).
 */
using System;
using System.ComponentModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.PropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public class SimplePropertyView<T>: SimplePropertyView
    {
        public SimplePropertyGridRules<T> Rules { get; private set; }

        /// <summary>
        /// Value has no backing field: each read runs Rules.Getter on the wrapped item, so Rules
        /// must already be set through SetRulesInternal or ResetRulesAndTarget.
        /// </summary>
        public T Value
        {
            get { return Rules.Getter((base.WrappedItem)); }
            set
            {
                Rules.Setter(WrappedItem, value);
                RaisePropertyChanged("Value");
            }
        }

        public override string ViewName
        {
            get { return "simple"; }
        }

        public SimplePropertyView(object target = null, PropertyDefinitionBase property = null) : base(target, property)
        {
        }

        protected internal virtual SimplePropertyGridRules<T> ModifyRulesInternal(SimplePropertyGridRules<T> rules)
        {
            // Defaults are created only where the supplied rules lack a part and are left null
            // otherwise. The setter is always replaced by a wrapper that calls the supplied
            // setter, or the property's own Set when none is given.
            return new SimplePropertyGridRules<T>
            {
                WriteabilityPredicate =
                    rules.WriteabilityPredicate != null
                    ? null
                    : new Func<object, bool>(x =>!this.Property.IsReadonly),

                VisibilityPredicate =
                    rules.VisibilityPredicate != null ? null : new Func<object, bool>(x=>true),

                Setter =
                    (target, value) =>
                    {
                        var setter = rules.Setter ?? ((PropertyDefinitionBase<T>)(object)this.Property).Set;
                        // With no command context active, the write runs inside a new command,
                        // change and attach context that are disposed together afterwards. Inside
                        // an existing command, only an empty disposable is used, so no new context
                        // is opened.
                        using (CommandContext.Current == null
                                   ? new IDisposable[]
                                     {
                                         new CommandContext(BaseCommands.Ok, false),
                                         new ChangeContext("changed_property" + Name),
                                         new AttachContext(),
                                     }.ToDisposable()
                                   : new CompoundDisposable<IDisposable>(new IDisposable[] { }))
                        {
                            setter(target, value);
                        }
                    },
                Getter = rules.Getter != null ? null : new Func<object, T>(w => (T)this.Property.Get(w)),
                Validation= rules.Validation != null ? null : new Func<object, T, Exception>((target, value) => null)//must exist always
            }.Combine(rules);
        }

        protected internal virtual void SetRulesInternal(SimplePropertyGridRules<T> rules)
        {
            Rules = rules;
        }

        public override void ResetRulesAndTarget()
        {
            base.ResetRulesAndTarget();
            // Resetting leaves rules that do nothing, so Value still reads as default(T) and
            // ignores writes after the target is cleared.
            this.Rules = new SimplePropertyGridRules<T>{Setter=(w,value)=> { }, Getter = w => default(T)};
        }
    }

    public class ValidatedPropertyViewWrapper<T> : SimplePropertyViewWrapper<T>, IValidatedPropertyViewWrapper
    {
        #region ThrownException

        private Exception m_ThrownException;

        public Exception ThrownException
        {
            get { return m_ThrownException; }
            private set { DoPropertyChange(ref m_ThrownException, "ThrownException", value); }
        }

        #endregion ThrownException

        public ValidatedPropertyViewWrapper(SimplePropertyView<T> view) : base(view)
        {
        }

        protected internal override SimplePropertyGridRules<T> ModifyRulesInternal(SimplePropertyGridRules<T> rules)
        {
            // The base rules are built first, so the setter below wraps the already wrapped setter
            // and reads the combined Validation.
            rules = base.ModifyRulesInternal(rules);
            return new SimplePropertyGridRules<T>
                       {
                           Setter =
                               (w, value) =>
                                   {
                                       // Validation returns an exception instead of throwing it;
                                       // the result goes into ThrownException, which raises a
                                       // property change and is cleared to null when the value is
                                       // valid.
                                       ThrownException = rules.Validation(w, value);
                                       if (ThrownException != null)
                                       {
                                           bool fixit = false;
                                           // A WarningException still lets the value be written
                                           // before it is thrown. Any other exception blocks the
                                           // write and asks the "editable" view, if one is
                                           // registered, to refresh.
                                           if (ThrownException is WarningException)
                                               fixit = true;
                                           else if (AllViews.ContainsKey("editable") && AllViews["editable"] != null)
                                           {
                                               var ew = (AllViews["editable"]) as EditablePropertyViewWrapper<T>;
                                               if (ew != null)
                                               {
                                                   ew.Refresh(false);
                                                   
                                               }
                                               else
                                                   AllViews["editable"].Refresh();
                                           }
                                       
                                           if(fixit)
                                               rules.Setter(w, value);

                                           // In both cases the exception propagates to the caller.
                                           throw ThrownException;
                                       }

                                       rules.Setter(w, value);
                                   }
                       }.Combine(rules);
        }
    }
}
