/*
 * Converts an old-model digital data point (m_CurrentOldDataPoint) into a new discrete input or
 * output core on m_CurrentNewDataPoint. Both fields must already be set before either import
 * method runs. Interface slot 0 becomes the Source value, and slots 1 to 13 supply state mappings
 * and, for outputs, button actions. Slot 15 becomes the Output text, and for inputs slot 14
 * becomes SourceNonZero. Each import ends by copying graph ordering visuals when the old core is
 * digital and carries them.
 */
namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.ServerFramework;
    using RALROVO.SCADA.Shared.Notifications;
    using RALROVO.SCADA.Schema.Client;
    using RALROVO.SCADA.ServerAccess;
    using RALROVO.SCADA.Shared.Communication;
    using RALROVO.SCADA.Data.BasicDPCores;
    using RALROVO.Vision.Proxy.Shared.VisionDataModel;
    using DatapointStore;
    using RALROVO.JalmeDor.SCADA.Runtime.Channels;
    using static RALROVO.Vision.Proxy.Shared.VisionDataModel.DpInterface;
    using System.Windows.Controls;
    using System.Data.Linq;
    using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
    using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
    using RALROVO.SCADA.Data.LegacyDPProperties.ValueProperties;
    using RALROVO.SCADA.Data.LegacyDPProperties;
    using RALROVO.Vision.Proxy.Shared.VisionDataModel.LegacyDataPoints;
    using RALROVO.SCADA.Data.LegacyDPProperties.ActionProperties;
    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix;

    public partial class ScadaDataConverter
    {
        private void ImportDigitalInput()
        {
            // The core is assigned first because the next call creates its default properties on
            // that core.
            m_CurrentNewDataPoint.Core = new DiscreteInput(m_CurrentNewDataPoint);
            
            m_CurrentNewDataPoint.Core.CreateDefaultProperties(RALROVO.SCADA.Shared.Data.PropertyTypeSelector.Basic);

            ImportDigitalValueProperty("Source", m_CurrentOldDataPoint.GetInterfaceNr(0));

            var maskInterfaces = new List<DpDigMaskInterface>();
            // Scans slots 1 through 13 inclusive and skips any slot that is not a
            // DpDigMaskInterface. List order follows slot order, so mapping indexes follow slot
            // numbers.
            for (int i = 1; i < 13+1; i++)
            {
                var digInterface = m_CurrentOldDataPoint.GetInterfaceNr(i) as DpDigMaskInterface;
                if (digInterface != null)
                {
                    maskInterfaces.Add(digInterface);
                }
            }
            // Called even when no mask interfaces were found, which gives inputs a Mappings
            // property holding a zero-length array.
            ImportStateMappings(maskInterfaces, m_CurrentNewDataPoint);
            ImportDigitalValueProperty("SourceNonZero", m_CurrentOldDataPoint.GetInterfaceNr(14));
            ImportTextValueProperty("Output", m_CurrentOldDataPoint.GetInterfaceNr(15));

            ImportGraphVisualProperties(m_CurrentOldDataPoint.Core);
        }



        private static void ImportStateMappings(List<DpDigMaskInterface> maskInterfaces, SCADA.Shared.Data.DataPoint newDp)
        {
            // The empty-named property is attached to the data point before its value is set at
            // the end.
            var newProp = new StateMappingValueProperty("Mappings", string.Empty, newDp);
            newDp.AddValueProperty(newProp);

          var stateMappings = new RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.StateMappings();
            // The array is sized to the interface count. Each element is then filled in place from
            // the interface at the same index, with both masks widened to ulong.
            stateMappings.Mappings = new RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.StateMapping[maskInterfaces.Count];

            for (int i = 0; i < maskInterfaces.Count; i++)
            {
                stateMappings.Mappings[i].AlarmState = maskInterfaces[i].AlrChk;
                stateMappings.Mappings[i].AndMask = (ulong)maskInterfaces[i].Mask.AndMask;
                stateMappings.Mappings[i].NopMask = (ulong)maskInterfaces[i].Mask.DontCareMask;
                stateMappings.Mappings[i].Text = maskInterfaces[i].AppropriateString;

            }

            // The value is marked NowAndGood.
            newProp.SetValue(stateMappings, SCADA.Shared.Data.ValuePropertyAttributes.NowAndGood, false);
        }

        internal void ImportGraphVisualProperties(RALROVO.Vision.Proxy.Shared.VisionDataModel.DPCore core)
        {
            // Anything other than a digital core with non-null GraphVisuals adds no StdVis_V1
            // property.
            if (core is DpDigitalCore CoreDigital && CoreDigital.GraphVisuals != null)
            {
                var newProp = new StandardVisualPropertiesValueProperty("StdVis_V1", m_CurrentNewDataPoint);
                var stdProps = default(StandardVisualPropertiesValue);
                var graphVisualMappings = new List<GraphOrderMapping>();
                // Each old mapping's Value becomes Text, its Order is kept, and list order follows
                // GraphVisuals.Mapping.
                foreach (var visualMapping in CoreDigital.GraphVisuals.Mapping)
                {
                    graphVisualMappings.Add(new GraphOrderMapping
                    {
                        Text = visualMapping.Value,
                        Order = visualMapping.Order,
                    });
                }
                var standardvisprops = new List<StandardProperties>();
                // Builds exactly one entry, targeting the Output property, that holds a single
                // GraphProperties with its own copy of the order list.
                var stdProp = new StandardProperties()
                {
                    PropertyName = "Output",
                    Properties = new List<IStandardVisualProperties>() { new GraphProperties {  OrderMapping = new List<GraphOrderMapping>(graphVisualMappings)} }.ToArray() 
                };
             
                standardvisprops.Add(stdProp);
                stdProps.Properties = standardvisprops.ToArray();
                // Unlike the state mappings, the value is set before the property is attached to
                // the data point.
                newProp.SetValue(stdProps, ValuePropertyAttributes.NowAndGood, false);
                m_CurrentNewDataPoint.AddValueProperty(newProp);


            }
        }

        private void ImportDigitalOutput()
        {
            m_CurrentNewDataPoint.Core = new DiscreteOutput(m_CurrentNewDataPoint);
            m_CurrentNewDataPoint.Core.CreateDefaultProperties(RALROVO.SCADA.Shared.Data.PropertyTypeSelector.Basic);
            ImportDigitalValueProperty("Source", m_CurrentOldDataPoint.GetInterfaceNr(0));

            var buttonMaskInterfaces = new List<DpButtonInterface>();


            // Keeps only button interfaces whose ButtonAction is non-null and classed DIGITAL.
            // Buttons with no action are dropped here.
            for (int i = 1; i < 13 + 1; i++)
            {
                var btn = m_CurrentOldDataPoint.GetInterfaceNr(i) as DpButtonInterface;
                if (btn != null)
                {
                    if (btn.ButtonAction != null && btn.ButtonAction.ButtonActionClass == DpButtonAction.BUTTON_ACTION.DIGITAL)
                    {
                        buttonMaskInterfaces.Add(btn);
                    }
                }
            }

            var maskInterfaces = new List<DpDigMaskInterface>();
            // Slots 1 to 13 are scanned a second time, now for mask interfaces.
            for (int i = 1; i < 13 + 1; i++)
            {
                var digInterface = m_CurrentOldDataPoint.GetInterfaceNr(i) as DpDigMaskInterface;
                if (digInterface != null)
                {
                    maskInterfaces.Add(digInterface);
                }
            }
            // Outputs get a Mappings property only when at least one mask interface exists, unlike
            // inputs.
            if (maskInterfaces.Count > 0)
            {
                ImportStateMappings(maskInterfaces, m_CurrentNewDataPoint);
            }
            // ImportMaskActions turns each kept button into a mask action on the new point.
            ImportMaskActions(buttonMaskInterfaces);

            // Outputs never read slot 14, so no SourceNonZero property is imported.
            ImportTextValueProperty("Output", m_CurrentOldDataPoint.GetInterfaceNr(15));

            ImportGraphVisualProperties(m_CurrentOldDataPoint.Core);
        }

        private void ImportMaskActions(List <DpButtonInterface> buttonMaskInterfaces)
        {
            foreach (var maskInterface in buttonMaskInterfaces)
            {
                // Even after the DIGITAL class filter, only DpDigitalButtonAction instances
                // produce an action, and other kinds are skipped silently.
                var action = maskInterface.ButtonAction as DpDigitalButtonAction;
                if (action != null)
                {
                    var newStateMapping = new StateMapping
                    {
                        AlarmState = action.AlrChk,
                        AndMask = (ulong)action.Mask.AndMask,
                        NopMask = (ulong)action.Mask.DontCareMask,
                        Text = maskInterface.Title,
                    };
                    // The action is named after the button title and targets Source.
                    // TimeFunctionDuration is read as seconds, so a value of 2 gives a 2-second
                    // TimeSpan.
                    var newAction = new MaskValueActionProperty(newStateMapping.Text, "Source", TimeSpan.FromSeconds(action.TimeFunctionDuration), newStateMapping, m_CurrentNewDataPoint);
                    // Records the link from the old point's interface number to the new action
                    // before the action is added to the point.
                    m_DpTracker.AddInterfaceMapping(m_CurrentOldDataPoint, maskInterface.Number, newAction);
                    m_CurrentNewDataPoint.AddActionProperty(newAction);
                }

            }
        }

    }
}
