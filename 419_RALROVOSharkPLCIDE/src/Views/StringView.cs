/*
 * Wraps a model object as an editable string. The name is computed from the model once, at
 * construction. Assigning Name converts the text back into a model, replaces the wrapped item and
 * then runs the commit action. The static helpers either build one view or return a factory
 * delegate that binds the same converters and commit action to each model.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using System;

namespace RALROVO.SharkPLC.IDE.Views
{
    public static class StringView
    {
        public static StringView<T> Create<T>(T model, Func<T, string> nameConverter, Func<string, T> modelConverter, Action commitChange = null) where T : class
        {
            return new StringView<T>(model, nameConverter, modelConverter, commitChange);
        }

        public static Func<T, StringView<T>> CreateFactory<T>(Func<T, string> nameConverter, Func<string, T> modelConverter, Action commitChange = null) where T : class
        {
            // Each call of the returned delegate creates a separate view; all of them share the
            // converters and the commit action captured here.
            return t => Create(t, nameConverter, modelConverter, commitChange);
        }
    }

    public class StringView<T> : ModelViewModel<T>, IChild<object> where T : class
    {
        private string m_Name;
        private Func<T, string> m_NameConverter;
        private Func<string, T> m_ModelConverter;
        private Action m_CommitChange;

        public string Name
        {
            get => m_Name;
            set
            {
                // The change notification is raised before WrappedItem is replaced. The commit
                // runs last, so it sees the model already converted from the new text.
                DoPropertyChange(ref m_Name, nameof(Name), value);
                WrappedItem = m_ModelConverter(m_Name);
                m_CommitChange();
            }
        }

        public StringView(T model, Func<T, string> nameConverter, Func<string, T> modelConverter, Action commitChange = null)
            : base("", model)
        {
            // A null commit becomes a no-op, so the Name setter can call it unconditionally.
            this.m_CommitChange = commitChange ?? (() => { });
            ParentInfo = new ParentInfo();

            m_NameConverter = nameConverter;
            m_ModelConverter = modelConverter;

            // The field is set directly rather than through Name, so construction neither converts
            // the text back nor commits.
            m_Name = m_NameConverter(WrappedItem);
        }

        public IParentInfo<object> ParentInfo { get; private set; }
    }
}
