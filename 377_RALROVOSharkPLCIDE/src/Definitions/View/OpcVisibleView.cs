/*
 * Cell view model that tells whether one variable is included in the OPC export of one controller,
 * and raises IsOpcVisible when that can change. While the variable has metadata, it listens to the
 * metadata's included-controllers property. Until then, it listens to the visibility manager's
 * updater for the controller and, on each notice, tries again to move to the metadata listener.
 * Reading IsOpcVisible also moves the listener onto the metadata it finds.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Controls.VariableControls;
using System;
using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Backend.LibraryManagement;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public class OpcVisibleView : ViewModelBase<VariableModel>, IDisposable
    {
        private ItemReference m_Controller;
        private IDisposable m_Subscription;
        /// <summary>
        /// True while m_Subscription is the manager's updater rather than a metadata handler.
        /// </summary>
        private bool m_GenericUpdater;

        public OpcVisibleView(VariableModel wrappedItem, ItemReference controller) : base(wrappedItem)
        {
            m_Controller = controller;
            UpdateSubscription();
        }

        private void UpdateSubscription(Metadata meta = null)
        {
            if (meta == null && WrappedItem.TryGetExistingRef(out var variableRef)) 
                meta = variableRef.GetMetadata();

            if (meta != null)
            {
                // A metadata handler already in place is kept, so repeated reads of IsOpcVisible
                // do not resubscribe.
                if (m_GenericUpdater || m_Subscription == null)
                {
                    m_Subscription?.Dispose();
                    m_Subscription = meta.AddPropertyChangedHandler(Refresh2, MetadataPropertiesExportImportOpc.IncludePlcInOpcExport.Name);
                    m_GenericUpdater = false;
                }
            }
            else if (!m_GenericUpdater)
            {
                m_Subscription?.Dispose();
                m_Subscription = OpcVisibleManager.Current.CreateUpdater(m_Controller, Refresh, any: true);
                m_GenericUpdater = true;
            }
        }

        private void Refresh2(Metadata obj)
        {
            RaisePropertyChanged("IsOpcVisible");
        }

        private void Refresh()
        {
            UpdateSubscription();
            // While still on the generic updater, no change is raised; the value stays false until
            // metadata exists.
            if (!m_GenericUpdater)
                RaisePropertyChanged("IsOpcVisible");
        }

        public bool IsOpcVisible
        {
            get
            {
                if (!WrappedItem.TryGetExistingRef(out var variableRef))
                    return false;

                var variableMeta = variableRef.GetMetadata();
                if (variableMeta == null)
                    return false;

                UpdateSubscription(variableMeta);

                return Array.IndexOf(MetadataPropertiesExportImportOpc.IncludePlcInOpcExport.Get(variableMeta), m_Controller) > -1;
            }
        }

        internal static IViewModel Create(VariableModel t, ItemReference x)
        {
            // Only variables whose base type is elementary get a cell; other rows get null.
            var elementaryType = t.Type.GetTypeBaseType();
            return elementaryType is ElementaryType ? new OpcVisibleView(t, x) as IViewModel : null;
        }

        /// <summary>
        /// Drops whichever listener is active; a later read of IsOpcVisible can subscribe again.
        /// </summary>
        public void Dispose()
        {
            m_Subscription?.Dispose();
            m_Subscription = null;
        }
    }
}
