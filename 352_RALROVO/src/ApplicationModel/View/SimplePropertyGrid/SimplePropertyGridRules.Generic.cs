using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    /// <summary>
    /// How the property grid shows and edits one property of type T: the view, the value's
    /// getter and setter, validation, the options offered, when it is visible and writable, and
    /// what changes make the view refresh. A member left null is taken from the rules combined
    /// with (Combine), else from the property itself.
    /// </summary>
    public class SimplePropertyGridRules<T> : SimplePropertyGridRules
    {
        public SimplePropertyView<T> View;
        public Action<object, T> Setter;
        public Func<object, T> Getter;
        public Func<object, T, Exception> Validation;
        public Func<object, IEnumerable<T>> OptionGenerator;
        public Func<object, bool> VisibilityPredicate;
        public Func<object, bool> WriteabilityPredicate;
        /// <summary>Subscribes to the target's changes that call for a refresh (the action); the result ends it.</summary>
        public Func<object, Action, IDisposable> Sensitivity;
        public SensitivityRefreshAction? SensitivityRefreshAction;

        public override bool HasView
        {
            get { return View != null; }
        }

        public override Type ValueType => typeof(T);

        public override SimplePropertyView GetView
        {
            get { return View; }
        }

        /// <summary>Gives the view these rules, as the view and its wrappers modify them.</summary>
        public override void ApplyToView(SimplePropertyView model)
        {
            model.SetRules(model.ModifyRules(this));
        }

        public override SimplePropertyGridRules ApplyOverrides(object target)
        {
            return this;
        }

        public override SimplePropertyGridRules CreateEmpty()
        {
            return new SimplePropertyGridRules<T> { Property = Property };
        }

        /// <summary>
        /// These rules with every member they leave unset taken from the other rules (of the same
        /// type; other rules give nothing).
        /// </summary>
        public SimplePropertyGridRules<T> Combine(SimplePropertyGridRules<T> other)
        {
            if (other == null)
                return this;

            return new SimplePropertyGridRules<T>
            {
                Property = Property ?? other.Property,
                Priority = Priority,
                OptionGeneratorResultsOperation = OptionGeneratorResultsOperation ?? other.OptionGeneratorResultsOperation,
                View = View ?? other.View,
                Setter = Setter ?? other.Setter,
                Getter = Getter ?? other.Getter,
                Validation = Validation ?? other.Validation,
                OptionGenerator = OptionGenerator ?? other.OptionGenerator,
                VisibilityPredicate = VisibilityPredicate ?? other.VisibilityPredicate,
                WriteabilityPredicate = WriteabilityPredicate ?? other.WriteabilityPredicate,
                Sensitivity = Sensitivity ?? other.Sensitivity,
                SensitivityRefreshAction = SensitivityRefreshAction ?? other.SensitivityRefreshAction,
            };
        }

        public override SimplePropertyGridRules Combine(SimplePropertyGridRules other)
        {
            return Combine(other as SimplePropertyGridRules<T>);
        }
    }
}
