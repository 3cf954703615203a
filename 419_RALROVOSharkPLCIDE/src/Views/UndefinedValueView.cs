/*
 * Provides a shared placeholder that displays "-", ignores writes and acts as its own editor, used
 * where no value applies.
 */
using System;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class UndefinedValueView : ViewModelBase
    {
        public static UndefinedValueView Instance => m_Instance.Value;
        private static readonly Lazy<UndefinedValueView> m_Instance = new Lazy<UndefinedValueView>(() => new UndefinedValueView(), isThreadSafe: true);

        public Object Value
        {
            get => "-";
            set { }
        }
        public IViewModel ValueEditor => this;
    }
}
