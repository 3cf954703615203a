/*
 * Keeps one shared, lazily created editor whose parameter rows are shown through a collection
 * view, grouped by input or output kind and sorted by kind and then by name. Create checks the
 * selection and replaces the shared rows in place with freshly generated ones. It then commits any
 * edit in progress and refreshes the view, returning the same instance on every successful call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using RALROVO.ApplicationModel;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Views.LibraryModel
{
    public class ParametersMetadataEditor : ViewModelBase
    {
        /// <summary>
        /// A single instance exists for the process; every successful Create call reuses and
        /// changes it.
        /// </summary>
        private static readonly Lazy<ParametersMetadataEditor> m_MetadataEditor = 
            new Lazy<ParametersMetadataEditor>(() => new ParametersMetadataEditor());

        public string Hint { get; private set; }

        private CollectionViewSource ViewSource { get; set; }

        public ICollectionView Parameters { get; private set; }
        private ObservableCollectionEx<ParameterMetadataEditor> InnerParameters { get; set; }

        public bool IsWritable { get => true; }

        private ParametersMetadataEditor()
        {
            InnerParameters = new ObservableCollectionEx<ParameterMetadataEditor>();
            ViewSource = new CollectionViewSource();

            ((ISupportInitialize)ViewSource).BeginInit();
            ViewSource.Source = InnerParameters;

            ViewSource.GroupDescriptions.Add(new PropertyGroupDescription
                {
                    PropertyName = nameof(ParameterMetadataEditor.VariableKind)
                });

            ViewSource.SortDescriptions.Add(new SortDescription(nameof(ParameterMetadataEditor.VariableKind),
                ListSortDirection.Ascending));
            ViewSource.SortDescriptions.Add(new SortDescription(nameof(ParameterMetadataEditor.Name),
                ListSortDirection.Ascending));

            ((ISupportInitialize)ViewSource).EndInit();

            Parameters = ViewSource.View;
        }

        public static ParametersMetadataEditor Create(object[] targets, Func<object, IEnumerable<Metadata>?> getter)
        {
            // Returns null for an empty selection or when any target is not a Metadata, so callers
            // must handle a missing editor.
            if (targets.Length == 0)
                return null;

            Metadata[] targetsEx = targets.OfType<Metadata>().ToArray();
            if (targets.Length != targetsEx.Length)
                return null;

            var innerParameters = m_MetadataEditor.Value.InnerParameters;
            using (innerParameters.DeferNotifications())
                innerParameters.UpdateList(ParameterMetadataEditor.Generate(targetsEx, getter), null);

            // A pending edit is committed first, because WPF does not allow Refresh on an editable
            // view while an item is being edited.
            if (m_MetadataEditor.Value.Parameters is IEditableCollectionView editable && editable.IsEditingItem)
                editable.CommitEdit();

            m_MetadataEditor.Value.Parameters.Refresh();

            return m_MetadataEditor.Value;
        }
    }
}
