/*
 * Supplies the HMI user dataset editor for a device whose CommissioningDataset property refers to
 * an HmiUserDataset document. CreateSensitivity watches that property and the dataset's IsDeleted
 * flag, so the caller is told when the editor's conditions may have changed. GetIdentityKey yields
 * the dataset's ItemId only while the dataset exists and is not deleted. CreateView resolves the
 * reference and builds the view.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.Lookup;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor;
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.DeviceEditorFactory
{
    [Export(typeof (IDeviceEditorFactory))]
    [DeviceEditorFactory(10, nameof(HmiUserDatasetEditorView))]
    public sealed class DeviceHmiUserDatasetEditorFactory:IDeviceEditorFactory
    {
        #region IDeviceEditorFactory Members

        /// <summary>
        /// Hands DependentSubscription three pieces: a subscription to the device's
        /// CommissioningDataset changes, a getter for the current dataset document, and a
        /// subscription to that dataset's IsDeleted changes. When there is no dataset, the
        /// null-conditional call adds no inner handler.
        /// </summary>
        public IDisposable CreateSensitivity(Item device, Action onConditionsChanged)
        {
            return
                new DependentSubscription<HmiUserDataset>(
                    callback => device.AddPropertyChangedHandler(_ => callback(),
                        DevicePrototypePropertiesHmi.CommissioningDataset.Name),
                    () =>
                        device.Get(DevicePrototypePropertiesHmi.CommissioningDataset)?.Element?.GetDocument() as
                            HmiUserDataset,
                    (inner, callback) => inner?.AddPropertyChangedHandler(_ => callback(), nameof(inner.IsDeleted)),
                    onConditionsChanged);
        }

        public IEditorView CreateView(Item device)
        {
            var datasetRef = DevicePrototypePropertiesHmi.CommissioningDataset.Get(device);

            if (datasetRef == null)
                throw new ArgumentException($"Device '{device.GetName()}' has no assigned dataset!", nameof(device));

            // An unresolved reference is resolved on demand here so that Element can be read
            // below.
            if (!datasetRef.IsResolved)
            {
                ReferencesManager.UpdateSpecific<ItemReference, WeakReferenceKey<Item>>(new[] { datasetRef });
            }

            var dataSet = datasetRef.Element?.GetDocument() as HmiUserDataset;
            // Reaching this point means the reference points at nothing or at a document that is
            // not an HmiUserDataset.
            if (dataSet == null)
            {
                throw new Exception($"Failed to resolve dataset: '{datasetRef}' for device '{device.GetName()}'");
            }

            return new HmiUserDatasetEditorView(device, dataSet, UIContextLookupPropagator.Instance);
        }

        public object GetIdentityKey(Item device)
        {
            var datasetRef = DevicePrototypePropertiesHmi.CommissioningDataset.Get(device);
            var dataSet = datasetRef?.Element?.GetDocument() as HmiUserDataset;
            // A missing or deleted dataset gives a null key, while every live dataset is keyed by
            // the reference's ItemId.
            return dataSet is { IsDeleted: false } ? datasetRef.ItemId : (object)null;
        }

        #endregion
    }
}
