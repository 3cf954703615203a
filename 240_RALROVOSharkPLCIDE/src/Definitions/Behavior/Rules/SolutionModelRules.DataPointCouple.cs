/*
 * Keeps each device's data point couples linked to the device's data points, matching them by the
 * read and write names stored on each couple. When a device is added outside undo/redo, a handler
 * watches the device's children and routes data point and couple additions and removals to the
 * On... methods. When a couple is added, handlers on its two name properties re-resolve its
 * targets whenever a name changes. Linking goes through MatchItems, which stores a back-reference
 * to the couple on the data point and marks the data point's overridable properties, and its
 * nested parameter objects, as overridden by the couple or clears them.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Factory = RALROVO.ApplicationModel.Infrastructure.Document.Factory;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Definitions.Events;

    /// <summary>
    /// Holds no instance state; all links live in item properties, and the subscriptions are
    /// created when the static fields initialise.
    /// </summary>
    static internal class SolutionModelRulesDataPointCouple
    {

        /// <summary>
        /// when  DataPoint is referenced by a property we need to set this proeprty on both - so called overriden one ( e.g. read from device) 
        /// and overriding one ( e.g. in group)
        /// </summary>
        static void OnDataPointAssigned(Item device, Item couple, GroupTypeEnum gtype)
        {
            // The state returned by resetting the old target is reused when setting the new one,
            // so the couple's group parameters are gathered only once.
            MatchItemState state = null;
            // ReadOnly selects the read name and reference; any other group type uses the write
            // pair.
            var newtarget = gtype == GroupTypeEnum.ReadOnly ? DataPointCoupleProperties.ReadDataPointName.Get(couple) : DataPointCoupleProperties.WriteDataPointName.Get(couple);
            var overriden = gtype == GroupTypeEnum.ReadOnly ? DataPointCoupleProperties.ReadDataPoint.Get(couple).Target : DataPointCoupleProperties.WriteDataPoint.Get(couple).Target;

            // The first data point child whose name equals the couple's name wins, and the result
            // is null when there is none.
            var nnewtarget = device.Children.OfType<Item>().WhereIsItem("datapoint").FirstOrDefault(x => ItemProperties.NameProperty.Get(x) == newtarget);

            // Nothing happens when the resolved target is unchanged, including when both are null,
            // so repeated calls for an already linked couple do nothing.
            if (overriden != nnewtarget)
            {
                if (overriden != null) state = MatchItems(overriden, couple, state, MatchType.Reset);
                if (nnewtarget != null)
                {
                    MatchItems(nnewtarget, couple, state, MatchType.Set);
                    if (gtype == GroupTypeEnum.ReadOnly) DataPointCoupleProperties.ReadDataPoint.Set(couple, DefferedExtensions.AsWeakKey(nnewtarget));
                    else DataPointCoupleProperties.WriteDataPoint.Set(couple, DefferedExtensions.AsWeakKey(nnewtarget));
                }
                else
                {
                    // With no data point of that name the reference is cleared; a data point added
                    // later under that name is then linked by OnDataPointAddRemove, which matches
                    // by name.
                    if (gtype == GroupTypeEnum.ReadOnly) DataPointCoupleProperties.ReadDataPoint.Set(couple, PropertyDefinitionBase.UnsetValue);
                    else DataPointCoupleProperties.WriteDataPoint.Set(couple, PropertyDefinitionBase.UnsetValue);
                }

            }
        }

        /// <summary>
        /// Adding a couple resolves both its read and write targets; removing it unlinks both.
        /// </summary>
        static void OnCoupleAddRemove(Item device, Item couple, bool added)
        {
            if (added)
            {
                OnDataPointAssigned(device, couple, GroupTypeEnum.ReadOnly);
                OnDataPointAssigned(device, couple, GroupTypeEnum.WriteOnly);
            }
            else
            {
                // The overrides are reset before the references are unset, because the targets can
                // only be reached through those references.
                MatchItems(DataPointCoupleProperties.ReadDataPoint.Get(couple).Target, couple, null, MatchType.Reset);
                MatchItems(DataPointCoupleProperties.WriteDataPoint.Get(couple).Target, couple, null, MatchType.Reset);

                DataPointCoupleProperties.ReadDataPoint.Set(couple, PropertyDefinitionBase.UnsetValue);
                DataPointCoupleProperties.WriteDataPoint.Set(couple, PropertyDefinitionBase.UnsetValue);
            }
        }

        /// <summary>
        /// With an empty or null name nothing is done.
        /// </summary>
        static void OnDataPointAddRemove(Item device, Item dp, bool rename, bool added)
        {
            var dpname = dp.GetName();
            if (!string.IsNullOrEmpty(dpname))
            {
                // A newly added data point can only be found through the names stored on couples;
                // a removed one is found through the references couples already hold.
                var matches = added ? device.Children.OfType<Item>().WhereIsItem("dpcouple").Where(x => DataPointCoupleProperties.ReadDataPointName.Get(x) == dpname || DataPointCoupleProperties.WriteDataPointName.Get(x) == dpname) :
                    device.Children.OfType<Item>().WhereIsItem("dpcouple").Where(x => DataPointCoupleProperties.ReadDataPoint.Get(x).Equals(dp) || DataPointCoupleProperties.WriteDataPoint.Get(x).Equals(dp));

                if (rename)
                {
                    if (dp.GetContext().IsPerformingUndoRedo()) return;
                    foreach(var c in matches)
                    {
                        if (DataPointCoupleProperties.ReadDataPoint.Get(c).Equals(dp))
                        {
                            DataPointCoupleProperties.ReadDataPointName.Set(c, dpname);
                        }
                        else
                        {
                            DataPointCoupleProperties.WriteDataPointName.Set(c, dpname);
                        }
                    }
                }
                else
                {
                    MatchItemState state = null;
                    // Each matching couple gets its own state.
                    foreach (var m in matches)
                    {
                        state = MatchItems(dp, m, null, added ? MatchType.Set : MatchType.Reset);
                        if (added)
                        {
                            // One data point can serve as both the read and write target of the
                            // same couple, so both names are checked on their own.
                            if (DataPointCoupleProperties.ReadDataPointName.Get(m) == dpname) DataPointCoupleProperties.ReadDataPoint.Set(m, DefferedExtensions.AsWeakKey(dp));
                            if (DataPointCoupleProperties.WriteDataPointName.Get(m) == dpname) DataPointCoupleProperties.WriteDataPoint.Set(m, DefferedExtensions.AsWeakKey(dp));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carries the group parameters of the top-level couple through the recursion in
        /// MatchItems.
        /// </summary>
        class MatchItemState
        {
            public IEnumerable<GroupParameters> Parameters;
        }

        /// <summary>
        /// Set links a data point to a couple; Reset clears that link.
        /// </summary>
        enum MatchType { Set, Reset }


        /// <summary>
        /// Returns the state passed in when overriden is null, so callers can pass the target of a
        /// reference that is not set.
        /// </summary>
        static MatchItemState MatchItems(object overriden, object overriding, MatchItemState state = null, MatchType matchtype = MatchType.Set)
        {
            if (overriden == null) return state;
            var pgprops = m_PropgridOverridableProperties.Value.Where(x => x.IsDefinedFor(overriden)).ToArray();

            // On Set the couple itself is the override value, and a weak key to it is the
            // back-reference; on Reset both are the unset value.
            var overriddenValue = matchtype == MatchType.Reset ? PropertyDefinitionBase.UnsetValue : overriding;
            var unsetCouple = matchtype == MatchType.Reset ? (object)PropertyDefinitionBase.UnsetValue : DefferedExtensions.AsWeakKey(overriding);
            
            // Built only on the first call of a chain: from the couple's writable, non-internal
            // properties whose value type is a GroupParameters.
            if (state == null) state = new MatchItemState() { Parameters = m_PropgridProperties.Value.Where(i => typeof(GroupParameters).IsAssignableFrom(i.PropertyValueType) && i.IsDefinedFor(overriding)).Select(i => (GroupParameters)i.Get(overriding)).ToArray() };
            // Gives the data point a back-reference to its couple, or clears it on Reset.
            DataPointPropertiesSimpleMode.CoupleReferenceProperty.Set(overriden, unsetCouple);
            
            

            foreach (var pd in pgprops)
            {
                if (pd.IsDefinedFor(overriding))  //it might not
                {
                    
                    // Records the override for this property of the data point, or clears it on
                    // Reset.
                    AttributePropertyDefinition.SourceOverrideAttribute.Set(pd, overriden, overriddenValue);
                }
            }

            // Pairs each non-null Parameters value on the overriden item with the group parameters
            // whose MatchParameterType equals its runtime type; for example, a value of type T is
            // paired with each group entry whose MatchParameterType is T, and each pair is matched
            // recursively.
            var accessors = (from c in m_PropgridProperties.Value.Where(i => typeof(Parameters).IsAssignableFrom(i.PropertyValueType) && i.IsDefinedFor(overriden)).Select(i => new { p = i, v = i.Get(overriden) }) where c.v != null select c).Join(state.Parameters, c => c.v.GetType(), groupParam => groupParam.MatchParameterType, (c, groupParam) => new { grp = groupParam, param = (Parameters)c.v });

            foreach (var a in accessors)
            {
                // Passing the state on keeps the recursion using the top couple's group parameters
                // instead of rebuilding them from the nested object.
                MatchItems(a.param, a.grp, state, matchtype);
            }

            return state;

        }

        #region Property definitions
        /// <summary>
        /// Stores the combined name-change handlers of a couple, so a couple that is added again is
        /// not subscribed twice.
        /// </summary>
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<IDisposable> CoupleReadWriteChangedSubscription = PropertyDefinitions.DefineSimple<IDisposable>("DataPointTargetChangedHandlerSubscription" + "DFA3D354-47D2-4597-A255-508B855248F9", null);

        /// <summary>
        /// Stores the children handler of a device, so a device is not subscribed twice.
        /// </summary>
        [ItemDefinition]
        private static readonly PropertyDefinitionBase<IDisposable> DeviceChildrenAddedRemovedSubscriptionProperty = PropertyDefinitions.DefineSimple<IDisposable>(nameof(DeviceChildrenAddedRemovedSubscriptionProperty) + "746D7615-4820-453C-9A07-5EA9B3EC6107", null);


        static Factory m_Factory = Factory.Current;
        #endregion

        #region PropertyGrid Access 

        #region Subscribe changes in UI
        /// <summary>
        /// Computed once on first use: every property that is neither internal nor read-only.
        /// </summary>
        static readonly Lazy<IEnumerable<PropertyDefinitionBase>> m_PropgridProperties = new Lazy<IEnumerable<PropertyDefinitionBase>>(() =>
        DefinitionManager.Current.Properties.Where(x => !x.IsInternalCategory && !x.IsReadonly).ToArray());

        /// <summary>
        /// The same set, limited to properties flagged Overridable.
        /// </summary>
        static readonly Lazy<IEnumerable<PropertyDefinitionBase>> m_PropgridOverridableProperties = new Lazy<IEnumerable<PropertyDefinitionBase>>(() =>
        DefinitionManager.Current.Properties.Where(x => !x.IsInternalCategory && !x.IsReadonly && x.Flags.HasFlag(PropertyFlags.Overridable)).ToArray());

        [EventSubscription]
        static readonly IDisposable CoupleAdded = SolutionEvents.ItemAddedEvent.Subscribe(x =>
        {
            // The null check skips couples that already have handlers.
            if (CoupleReadWriteChangedSubscription.Get(x) == null && x.IsItem("dpcouple"))
            {
                // The name-change handlers take the device from the couple's parent, so they
                // assume a couple sits directly under its device.
                CoupleReadWriteChangedSubscription.Set(x, new IDisposable[]
                    { x.AddPropertyChangedHandler(group => OnDataPointAssigned((Item)group.Parent, group, GroupTypeEnum.ReadOnly), DataPointCoupleProperties.ReadDataPointName.Name), x.AddPropertyChangedHandler(group => OnDataPointAssigned((Item)group.Parent, group, GroupTypeEnum.WriteOnly), DataPointCoupleProperties.WriteDataPointName.Name)}.ToDisposable());
            }
        }, ThreadOption.UIThread, x => x.IsItem("dpcouple") && !x.GetContext().IsPerformingUndoRedo());
            

        [EventSubscription]
        static readonly IDisposable DeviceAdded = SolutionEvents.ItemAddedEvent.Subscribe(x =>
        {
            // The child handlers reach the device through this key's Target rather than through x.
            var wx = DefferedExtensions.AsWeakKey(x);
            if (DeviceChildrenAddedRemovedSubscriptionProperty.Get(x) == null)
            {
                DeviceChildrenAddedRemovedSubscriptionProperty.Set(x, x.Children.AddCollectionChangedHandler(added =>
                {
                    if (added.IsItem("datapoint"))
                    {
                        OnDataPointAddRemove(wx.Target, (Item)added, false, true);
                    }
                    else if (added.IsItem("dpcouple")) OnCoupleAddRemove(wx.Target, (Item)added, true);
                }, removed =>
                {
                    if (removed.IsItem("datapoint"))
                    {
                        OnDataPointAddRemove(wx.Target, (Item)removed, false, false);
                    }
                    else if (removed.IsItem("dpcouple")) OnCoupleAddRemove(wx.Target, (Item)removed, false);
                }));
            }
            // Runs on every qualifying add, so couples already under the device are linked;
            // couples that are already linked are left as they are by the unchanged-target check.
            foreach (Item c in x.Children.WhereIsItem("dpcouple")) OnCoupleAddRemove(x, c, true);
        }, ThreadOption.UIThread, x => x.IsItem("device") && !x.GetContext().IsPerformingUndoRedo());

        #endregion

        #endregion

    }
}
