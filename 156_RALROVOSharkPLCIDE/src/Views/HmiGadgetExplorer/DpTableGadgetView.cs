/*
 * Presents a DpTableGadgetDefinition as an entry in the HMI gadget explorer, taking its name and
 * icon from the definition and falling back to BlackBoxImage when no icon is set. Selecting the
 * entry adds its lookup to the lookup of the enclosing HmiGadgetExplorerTool, and deselecting
 * removes it again, so the two calls are meant to come in pairs. Drag copy, drag move and copy are
 * allowed only while the default editing mode is current. A copy yields a new DpTableGadget built
 * from the definition's type id alone, and pasting onto this entry is never accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using RALROVO.ApplicationModel;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using System.Windows.Media.Imaging;
using RALROVO.Controls.Wpf.HmiDragAndDrop;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Views.HmiGadgetExplorer;
/// <summary>
/// View for a <see cref="DpTableGadgetDefinition"/>
/// </summary>
public class DpTableGadgetView : HmiGadgetViewBase, IHmiDragSource, ISelectable, ICopyPaste
{
	#region Public properties
	/// <inheritdoc />
	public override string Name => WrappedItem.Name;

	/// <inheritdoc />
	public override BitmapSource? Image => (WrappedItem.Icon != null) ? RALROVO.Controls.Wpf.BitmapCache.GetCreate(WrappedItem.Icon) : BlackBoxImage;

	/// <summary>
	/// Gets the wrapped dp table gadget definition
	/// </summary>
	public new DpTableGadgetDefinition WrappedItem => base.WrappedItem as DpTableGadgetDefinition;
	#endregion

	#region Constructors
	/// <summary>
	/// Initializes a new instance
	/// </summary>
	public DpTableGadgetView(DpTableGadgetDefinition wrappedItem)
		: base("HMIGADGETEXPLORER", wrappedItem)
	{
	}

	/// <inheritdoc />
	protected override void InitCommands()
	{
		base.InitCommands();
	}
	#endregion

	/// <inheritdoc />
	public override SolidColorBrush ColorOverlay => (SolidColorBrush)Application.Current.FindResource("DpTable_GadgetColor");

	#region HmiGadgetExplorerItem Membership
	/// <inheritdoc />
	protected override void OnSelected()
	{
		// If no HmiGadgetExplorerTool is found among the predecessors, selecting the entry leaves
		// every lookup unchanged.
		HmiGadgetExplorerTool? gadgetExplorer = this.GetPredecessor<HmiGadgetExplorerTool>();
		if (gadgetExplorer != null) GlobalContext.LookupManager.GetLookup(gadgetExplorer, true).AddChild(Lookup);
	}

	/// <inheritdoc />
	protected override void OnDeselected()
	{
		// Mirrors OnSelected: the same explorer lookup is found and this entry's lookup is removed
		// from it.
		HmiGadgetExplorerTool? gadgetExplorer = this.GetPredecessor<HmiGadgetExplorerTool>();
		if (gadgetExplorer != null) GlobalContext.LookupManager.GetLookup(gadgetExplorer, true).RemoveChild(Lookup);
	}
	#endregion

	#region Drag and Drop
	/// <inheritdoc />
	public bool IsDragDropPreview { get; private set; }

	/// <inheritdoc />
	public BitmapSource GadgetIcon
	{
		// Shares the Image fallback, so a definition without an icon drags with BlackBoxImage.
		get { return Image; }
	}

	/// <inheritdoc />
	public string GadgetType
	{
		get { return WrappedItem.Name; }
	}

	/// <inheritdoc />
	public object DragTarget
	{
		// The drop receives the wrapped definition, not this view.
		get { return WrappedItem; }
	}

	/// <inheritdoc />
	public bool TranslateDragStartMousePosition
	{
		get { return false; }
	}

	/// <inheritdoc />
	public bool CanDragCopy()
	{
		return EditingModes.Default.IsCurrent();
	}

	/// <inheritdoc />
	public bool CanDragMove()
	{
		// Moving follows the same editing-mode rule as copying.
		return CanDragCopy();
	}

	/// <inheritdoc />
	public IHmiDragSource[] CleanupDraggedItems(IHmiDragSource[] dirtyEntries)
	{
		// A mixed selection keeps only the dp table gadget entries; any other drag sources are
		// dropped.
		IHmiDragSource[] result = dirtyEntries.OfType<DpTableGadgetView>().ToArray();
		return result;
	}
	/// <inheritdoc />
	public IHmiDragSource[] GetExtraPreviewItems(IHmiDragSource[] draggedEntries)
	{
		IEnumerable<DpTableGadgetView> dpTableGadgetEntries = draggedEntries.OfType<DpTableGadgetView>();

		// Only dp table entries are flagged as previews; the full array, other entry types
		// included, is returned unchanged.
		foreach (DpTableGadgetView currentDpTableGadgetEntry in dpTableGadgetEntries)
		{
			currentDpTableGadgetEntry.IsDragDropPreview = true;
		}

		return draggedEntries;
	}
	#endregion

	#region ICopyPaste
	/// <inheritdoc />
	public bool CanCopy()
	{
		return EditingModes.Default.IsCurrent();
	}

	/// <inheritdoc />
	public IRalrovoSerializable Copy()
	{
		// The copy carries only the type id, not the name or the icon.
		return new DpTableGadget(WrappedItem.TypeId);
	}

	/// <inheritdoc />
	public bool CanPaste(IRalrovoSerializable o)
	{
		// Paste is never offered here, which is why Paste below throws.
		return false;
	}

	/// <inheritdoc />
	public void Paste(IRalrovoSerializable o)
	{
		throw new NotSupportedException();
	}
	#endregion
}
