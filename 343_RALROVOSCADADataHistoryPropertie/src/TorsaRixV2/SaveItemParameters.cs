/*
 * Bundles what is needed to write one data-point value property into TorsaRix history: the
 * settings property, the association whose provider names the property to store, and the trigger
 * condition. The constructor resolves that property from the parent data point, and the sampling
 * and on-change save groups read every field when they build a ValueRecord.
 */
using System;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Db.Server.Shared;
using Microsoft.Extensions.Logging;
using System.Data.Common;


namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    internal struct SaveItemParameters
    {
        public TorsaRixSettingsValueProperty DbSettingsValueProperty;
        public DPValueProperty PropertyToSave;
        public TorsaRixProfileAssociation DbProfileAssociation;
        public TriggerCondition Condition;

        /// <summary>
        /// The null-conditional chain gives null when the association or its provider is null, so
        /// no forced type is then applied.
        /// </summary>
        public HistoryValueType? ForcedReadValueType => DbProfileAssociation?.ValueProvider?.ForcedReadValueType;

        public HistoryValueType? ForcedWriteValueType => DbProfileAssociation?.ValueProvider?.ForcedWriteValueType;

        public SaveItemParameters(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty, TorsaRixProfileAssociation profileAssociation, TriggerCondition condition)
        {
            this.DbSettingsValueProperty = torsaRixSettingsValueProperty;
            this.DbProfileAssociation = profileAssociation;
            this.Condition = condition;
            this.PropertyToSave = null;

            // A null provider also fails this test, because `is` is false for null, so only a
            // DpValuePropertyValueProvider gets through.
            if (!(profileAssociation.ValueProvider is DpValuePropertyValueProvider))
                throw new ApplicationException(string.Format("RcwDbV2: History value provider of DP: {0} is not of required type.", torsaRixSettingsValueProperty.ParentDataPoint.Id));

            string propertyName = (profileAssociation.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore;
            // An empty or null name leaves PropertyToSave null, and the record builders then
            // produce no record for this item.
            if (!string.IsNullOrEmpty(propertyName))
                this.PropertyToSave = torsaRixSettingsValueProperty.ParentDataPoint.ValueProperties[propertyName];
        }
    }

}
