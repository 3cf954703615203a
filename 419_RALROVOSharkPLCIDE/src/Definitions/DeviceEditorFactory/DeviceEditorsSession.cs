using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions.DeviceEditorFactory;

/// <summary>
/// Holds one slot per editor factory for a device. A factory has a view in
/// Editors while its identity key for the device is not null. Each slot keeps
/// a subscription to the factory's conditions and re-checks the key on any
/// change: a new key replaces the view, a null key removes it.
/// </summary>
public sealed class DeviceEditorsSession : IDisposable
{
    private sealed class Slot
    {
        public IDeviceEditorFactory Factory;
        public IDisposable Subscription;
        public IEditorView Editor;
        public object IdentityKey;
        // 0/1, set while a refresh sits in the UI queue, so a burst of
        // changes queues only one Refresh.
        public int RefreshQueued;
    }

    private readonly Item m_Device;
    private readonly List<Slot> m_Slots;
    private readonly ObservableCollectionImpl<IEditorView> m_Editors;
    private bool m_IsDisposed;

    internal DeviceEditorsSession(
        IEnumerable<Lazy<IDeviceEditorFactory, IDeviceEditorFactoryMetadata>> factories,
        Item device)
    {
        m_Device = device;

        // Slots are sorted by ascending priority, then by descending Id with ordinal comparison,
        // so equal priorities still get a fixed order that does not depend on culture.
        m_Slots = factories
            .OrderBy(f => f.Metadata.Priority)
            .ThenByDescending(f => f.Metadata.Id, StringComparer.Ordinal)
            .Select(f => new Slot { Factory = f.Value })
            .ToList();

        m_Editors = new ObservableCollectionImpl<IEditorView>();

        foreach (var slot in m_Slots)
        {
            // The key is read before subscribing, so a change between this read and the
            // subscription is not seen until the next notification.
            slot.IdentityKey = slot.Factory.GetIdentityKey(device);

            if (slot.IdentityKey != null)
                Activate(slot);

            var captured = slot;
            // The lambda captures a per-iteration copy, so each callback refreshes its own slot.
            slot.Subscription = slot.Factory.CreateSensitivity(device, () => OnConditionsChanged(captured));
        }
    }

    /// <summary>
    /// Active factories' views for this device, in priority order.
    /// </summary>
    
    public IObservableList<IEditorView> Editors => m_Editors;

    private void OnConditionsChanged(Slot slot)
    {
        // Only the caller that moves the flag from 0 to 1 queues a refresh. Later changes are
        // dropped until Refresh resets the flag.
        if (Interlocked.CompareExchange(ref slot.RefreshQueued, 1, 0) != 0)
            return;

        GlobalContext.UIContext.Send(_ => Refresh(slot), null);
    }

    private void Refresh(Slot slot)
    {
        // The flag is reset before the key is read, so a change that arrives during this refresh
        // queues another pass instead of being lost.
        Interlocked.Exchange(ref slot.RefreshQueued, 0);

        if (m_IsDisposed)
            return;  // Disposed while the refresh was queued.

        object key = slot.Factory.GetIdentityKey(m_Device);
        // Keys are compared with object.Equals, so a factory returning an equal but new key each
        // time causes no rebuild.
        if (Equals(key, slot.IdentityKey))
            return;

        // With no view yet, a differing key is never null here, since both null would be equal.
        if (slot.Editor == null)
        {
            slot.IdentityKey = key;
            Activate(slot);
        }
        else if (key == null)
        {
            slot.IdentityKey = null;
            Deactivate(slot);
        }
        else
        {
            Replace(slot, key);
        }
    }

    private void Activate(Slot slot)
    {
        var editor = slot.Factory.CreateView(m_Device);
        slot.Editor = editor;
        // The index is computed after setting Editor, but the loop stops at this slot, so its own
        // view is not counted.
        int index = GetInsertIndex(slot);
        m_Editors.Insert(index, editor);
    }

    // Where to insert: match the factory order. Priors' view count.
    private int GetInsertIndex(Slot slot)
    {
        int index = 0;

        foreach (var existing in m_Slots)
        {
            if (existing == slot) return index;
            if (existing.Editor != null) index++;
        }

        // Only reached if the slot is not in the list, which append to the end.
        return m_Editors.Count;
    }

    private void Deactivate(Slot slot)
    {
        var editor = slot.Editor;
        slot.Editor = null;
        // The view is removed before it is disposed, so the list never holds a disposed view.
        m_Editors.Remove(editor);
        editor.Dispose();
    }

    private void Replace(Slot slot, object newKey)
    {
        var editor = slot.Editor;
        // The new view takes the old one's index through a single set, not a remove and an insert.
        int index = m_Editors.IndexOf(editor);  // Keep position.
        var newEditor = slot.Factory.CreateView(m_Device);
        slot.IdentityKey = newKey;
        slot.Editor = newEditor;
        m_Editors[index] = newEditor;
        editor.Dispose();
    }

    // Worst case, if an UI context hop already captured this slot, is one
    // wasted Refresh, (m_IsDisposed). Fine.
    public void Dispose()
    {
        if (m_IsDisposed) return;
        m_IsDisposed = true;

        foreach (var slot in m_Slots)
            DisposeHelpers.Cleanup(ref slot.Subscription, ref slot.Editor);

        m_Editors.Clear();
    }
}
