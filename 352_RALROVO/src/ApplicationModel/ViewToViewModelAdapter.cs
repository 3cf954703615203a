/*
 * Describes one named way of connecting a view to a view model: a delegate that wires the two
 * together and returns an Action that undoes the wiring. Attach wraps that Action in a disposable
 * that runs it. For adapters marked JustOncePerViewModel, disposing also frees a per-view-model
 * slot, so such an adapter attaches at most once to each view model until it is disposed. Each
 * adapter name maps to a fixed slot number drawn from a static counter, and every adapter with
 * that name shares the slot.
 */
using System.Collections;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.Collections.Generic;
using RALROVO.Core.Logging;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel
{
    public class ViewToViewModelAdapter
    {
        internal IDisposable Attach(DependencyObject view, object viewmodel)
        {
            // A null view model, or an adapter without JustOncePerViewModel, bypasses the slot
            // check and attaches every time.
            if (viewmodel == null || ((Options & AdapterOptions.JustOncePerViewModel) == 0))
            {
                return AttachInternal(view, viewmodel, null);
            }
            else
            {
                var allocations = AdapterAllocations.Get(viewmodel);
                // The slot is marked only when the delegate actually attached something; a slot
                // that is already taken, or a null result, returns null.
                if (!allocations.Get(AllocationSlot))
                {
                    var input = AttachInternal(view, viewmodel, allocations);
                    if (input != null)
                    {
                        allocations.Set(AllocationSlot, true);
                        return input;
                    }
                }

                return null;
            }
        }

        private IDisposable AttachInternal(DependencyObject view, object viewmodel, IAdapterAllocations allocations)
        {
            var dispose = AttachDelegate(view, viewmodel);
            // A null Action from the delegate means nothing was attached, so no disposable is
            // made.
            if (dispose != null)
            {
                return new AdapterDispose(this, dispose, allocations);
            } else {
                return null;
            }
        }

        private class AdapterDispose : IDisposable
        {
            private readonly Action m_Dispose;
            private readonly IAdapterAllocations m_Allocations;
            private readonly ViewToViewModelAdapter m_Originator;

            public AdapterDispose(ViewToViewModelAdapter originator, Action dispose, IAdapterAllocations allocations)
            {
                m_Dispose = dispose;
                m_Allocations = allocations;
                m_Originator = originator;
            }

            public void Dispose()
            {
                // The wiring is undone before the slot is freed.
                if (m_Dispose != null)
                    m_Dispose();

                // Null allocations mean the adapter was attached without slot tracking.
                if (m_Allocations != null)
                {
                    m_Allocations.Set(m_Originator.AllocationSlot, false);
                }
            }

            public override string ToString()
            {
                return m_Originator.Name;
            }
        }

        /// <summary>
        /// Each view model gets 32 slots (AdapterAllocations) on first use; a slot of 32 or higher would fall
        /// outside them. A view model that answers this property itself gives its own (IAdapterAllocations).
        /// </summary>
        public static readonly PropertyDefinitionBase<IAdapterAllocations> AdapterAllocations = 
            PropertyDefinitions.DefineSimple("adapter_allocations4110E847-C163-4AC6-9F67-FC612EB67DEA", default(IAdapterAllocations), _ => new AdapterAllocations(), PropertyFlags.CategoryInternal);

        private static int m_AllocationSlotCounter;
        private static readonly Dictionary<string, int> m_Name2SlotMap = new Dictionary<string, int>(100);
        private static readonly Dictionary<int, string> m_Slot2NameMap = new Dictionary<int, string>(100);

        public readonly Func<DependencyObject, object, Action> AttachDelegate;
        public readonly int AllocationSlot;
        public readonly string Name;
        public readonly AdapterOptions Options;

        public ViewToViewModelAdapter(string name, AdapterOptions options, Func<DependencyObject, object, Action> attachDelegate)
        {
            // Both constructors take the two locks in the same order.
            lock (m_Name2SlotMap)
            lock (m_Slot2NameMap)
            {
                Name = name;
                AttachDelegate = attachDelegate;
                Options = options;
                // Names get slots in the order they are first seen: "A" gets 0, "B" gets 1, and a
                // later "A" reuses 0, so each slot bit stays tied to one name.
                AllocationSlot = m_Name2SlotMap.GetCreate(name, () => m_AllocationSlotCounter++);
                // Reverse map from a slot to the name that first claimed it.
                m_Slot2NameMap.GetCreate(AllocationSlot, () => name);
            }
        }

        /// <summary>
        /// Options keeps the enum's default of zero, so no option flags are set.
        /// </summary>
        public ViewToViewModelAdapter(string name, Func<DependencyObject, object, Action> attachDelegate)
        {
            lock (m_Name2SlotMap)
            lock (m_Slot2NameMap)
            {
                Name = name;
                AttachDelegate = attachDelegate;
                AllocationSlot = m_Name2SlotMap.GetCreate(name, () => m_AllocationSlotCounter++);
                m_Slot2NameMap.GetCreate(AllocationSlot, () => name);
            }
        }
    }
}
