/*
 * Shows a fixed, read-only kind label such as "Field" or "State". The lazily built editor is a
 * plain view over a temporary property that reads Value, and its writeability predicate always
 * returns false.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using System;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    internal sealed class SimpleKindDisplay : ViewModelBase, IDisposable
    {
        internal static readonly TemporaryPropertyDefinition<string, SimpleKindDisplay> KindValueProperty = new TemporaryPropertyDefinition<string, SimpleKindDisplay>(
            "Temporary.Part.Kind",
            x => x.Value,
            (x, _) => throw new InvalidOperationException());

        public SimpleKindDisplay(string value)
        {
            m_Value = value;
            m_ValueEditor = new Lazy<IViewModel>(() => SimplePropertyGrid.GenerateSingle(this, KindValueProperty,
                new SimplePropertyGridRules<string>
                {
                    View = new SimplePropertyView<string>(null, null),
                    WriteabilityPredicate = _ => false,
                }));
        }

        public string Value => m_Value;
        public IViewModel ValueEditor => m_ValueEditor?.Value;

        public void Dispose()
        {
            // The editor is reset only if it was created, so disposal never builds one.
            if (m_ValueEditor?.IsValueCreated == true && ValueEditor is SimplePropertyView view)
                view.ResetRulesAndTarget();

            m_ValueEditor = null;
        }

        private readonly string m_Value;
        private Lazy<IViewModel> m_ValueEditor;
    }
}
