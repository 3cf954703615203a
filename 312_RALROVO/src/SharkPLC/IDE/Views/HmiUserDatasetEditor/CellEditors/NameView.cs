/*
 * Provides the name cell for a dataset entry. The shown value is read through a temporary property
 * that casts the entry to INamedEntry. The editor is a lazily built, editable string view. It
 * checks each candidate name with the entry's ValidateProperty and allows writing only while
 * IsNameEditable is true.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using System;
using System.Linq;

using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    internal sealed class NameView : CellEditorBase<IDatasetEntryView>
    {
        /// <summary>
        /// Both getter and setter cast the target to INamedEntry, so an entry not implementing it
        /// throws on access.
        /// </summary>
        internal static readonly TemporaryPropertyDefinition<string, IDatasetEntryView> NameProperty = new TemporaryPropertyDefinition<string, IDatasetEntryView>(
            "Temporary.Node.Name",
            target => ((INamedEntry)target).Name,
            (IDatasetEntryView target, string value) =>
            {
                ((INamedEntry)target).Name = value;
            });

        public NameView(IDatasetEntryView entry) : base(entry, nameof(entry.Name))
        {
            m_ValueEditor = new Lazy<IViewModel>(() => SimplePropertyGrid.GenerateSingle(Target, NameProperty,
                new SimplePropertyGridRules<string>
                {
                    View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(null, null)),
                    Validation = (obj, value) =>
                    {
                        // Each validation message becomes one line of a single exception; for
                        // example, messages "A" and "B" give "A\nB". An empty result returns null,
                        // which accepts the value.
                        var result = Target.ValidateProperty(nameof(Target.Name), value);
                        if (result.Count > 0)
                            return new Exception(string.Join("\n", result.Select(r => r.Message)));
                        else
                            return null;
                    },
                    WriteabilityPredicate = _ => Target.IsNameEditable,
                },
                new CommonWrappingRules<string>()));
        }

        public override string Value => NameProperty.Get(Target);
        public override IViewModel ValueEditor => m_ValueEditor?.Value;

        public override void Dispose()
        {
            base.Dispose();

            // IsValueCreated is checked first because reading ValueEditor would otherwise create
            // the editor only to reset it.
            if (m_ValueEditor?.IsValueCreated == true && ValueEditor is SimplePropertyView view)
                view.ResetRulesAndTarget();

            m_ValueEditor = null;
        }

        private Lazy<IViewModel> m_ValueEditor;

    }
}
