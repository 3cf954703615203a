namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.Core.Utility;
    using System;

    /// <summary>
    /// Decorator for a simple property that provides its own modification logic.
    /// </summary>
    /// <typeparam name="T">
    /// Type of the property.
    /// </typeparam>
    public class CustomEditorPropertyViewWrapper<T> : SimplePropertyViewWrapper<T>
    {
        /// <summary>
        /// The custom editor.
        /// </summary>
        private Lazy<IViewModel> m_CustomEditor;

        /// <summary>
        /// The factory for the custom editor.
        /// </summary>
        private Func<object, SimplePropertyGridRules<T>, IViewModel> m_EditorFactory;

        /// <summary>
        /// Whether or not the simple editor should be enabled.
        /// </summary>
        private bool m_EnableSimpleEditor;

        /// <summary>
        /// Gets a value indicating whether not the simple editor should be enabled.
        /// </summary>
        public bool EnableSimpleEditor
        {
            get
            {
                return m_EnableSimpleEditor;
            }
        }

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <value>
        /// The name of the view.
        /// </value>
        public override string ViewName
        {
            get { return "custom"; }
        }

        /// <summary>
        /// Gets the underlying view model that provides modification logic.
        /// </summary>
        public IViewModel CustomEditor
        {
            get
            {
                return this.m_CustomEditor.Value;
            }
        }

        /// <summary>
        /// Updates the value of the view from the wrapped target.
        /// </summary>
        protected internal override void Refresh()
        {
            base.Refresh();
            // A new Lazy is created on every refresh, so the factory runs again only when
            // CustomEditor is next read, and it sees the current item and rules.
            this.m_CustomEditor = new Lazy<IViewModel>(() => m_EditorFactory(this.WrappedItem, this.Rules));
            this.RaisePropertyChanged("CustomEditor");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomEditorPropertyViewWrapper{T}"/> class that
        /// attaches to the specified wrapped view and utilizes the specified value modification factory.
        /// </summary>
        /// <param name="wrapped">
        /// The property view to wrap.
        /// </param>
        /// <param name="editorFactory">
        /// The factory for the custom editor.
        /// </param>
        /// <param name="enableSimpleEditor">
        /// Whether or not the simple editor should be enabled.
        /// </param>
        public CustomEditorPropertyViewWrapper(SimplePropertyView<T> wrapped, Func<object, SimplePropertyGridRules<T>, IViewModel> editorFactory, bool enableSimpleEditor = true)
            : base(wrapped)
        {
            this.m_EditorFactory = editorFactory;
            this.m_EnableSimpleEditor = enableSimpleEditor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomEditorPropertyViewWrapper{T}"/> class that
        /// attaches to the specified wrapped view and utilizes the specified value modification factory.
        /// </summary>
        /// <param name="wrapped">
        /// The property view to wrap.
        /// </param>
        /// <param name="editorFactory">
        /// The factory for the custom editor.
        /// </param>
        /// <param name="enableSimpleEditor">
        /// Whether or not the simple editor should be enabled.
        /// </param>
        /// <remarks>
        /// The factory will be toll by usage, which means using the property view as the
        /// view model will create a view model chain.
        /// </remarks>
        public CustomEditorPropertyViewWrapper(SimplePropertyView<T> wrapped, Func<SimplePropertyViewWrapper<T>, object, SimplePropertyGridRules<T>, IViewModel> editorFactory, bool enableSimpleEditor = true)
            : base(wrapped)
        {
            // The factory captures this wrapper, so the editor it builds can use the decorator
            // chain rather than the bare target as its model.
            this.m_EditorFactory = (x,rules) => editorFactory(this, x, rules);
            this.m_EnableSimpleEditor = enableSimpleEditor;
        }

        /// <summary>
        /// Modifies the specified rules.
        /// </summary>
        /// <param name="rules">
        /// The rules to modify. The rules parameter is the original set of rules
        /// </param>
        /// <returns>
        /// The replacement rules.
        /// </returns>
        protected internal override SimplePropertyGridRules<T> ModifyRulesInternal(SimplePropertyGridRules<T> rules)
        {
            rules = base.ModifyRulesInternal(rules);
            // The replacement rules run the inner setter first and then discard the cached editor.
            // The next read of CustomEditor therefore builds an editor around the value that was
            // just written.
            return new SimplePropertyGridRules<T>()
            {
                Setter = new Action<object, T>((w, oldValue) =>
                {
                    rules.Setter(w, oldValue);
                    this.m_CustomEditor = new Lazy<IViewModel>(() => m_EditorFactory(this.WrappedItem, this.Rules));
                    this.RaisePropertyChanged("CustomEditor");
                })
            }.Combine(rules);
        }
    }
}
