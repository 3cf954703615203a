/*
 * Routes the graphic template editor's copy, paste and delete commands to the page view that is
 * both active and selected. The copy, paste and delete checks refuse while the editor is locked.
 * Whole pages pasted as a GraphicPageSerializer are handled here instead: their resources are
 * recreated under the HMI project's resource root, the page is added to the editor, and the
 * matching page view is told about the paste.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Resources;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
	public class EditorMultiTool : ILocallyCommandable, ISelectable, ICopyPaste, IDeletable
	{
		public EditorMultiTool(HmiGraphicTemplateEditorView editor)
		{
			Editor = editor;
		}

		private HmiGraphicTemplateEditorView Editor { get; }

		public IEnumerable<System.Windows.Input.ICommand> Commands => null;

		bool ISelectable.IsSelected { get; set; }

		/// <summary>
		/// Null when no page view is both active and selected; the forwarding members then return
		/// false or null, or do nothing.
		/// </summary>
		private IGraphicEditorPageView ActivePage => Editor.Pages.OfType<IGraphicEditorPageView>().FirstOrDefault(p => p.IsActive && p.IsSelected);

		#region ICopyPaste

		public bool CanCopy()
		{
			if (Editor.IsLocked)
				return false;

			return ActivePage?.CanCopy() ?? false;
		}

		public IRalrovoSerializable Copy()
		{
			return ActivePage?.Copy();
		}

		public bool CanPaste(IRalrovoSerializable o)
		{
			if (Editor.IsLocked)
				return false;
			if (o is GraphicPageSerializer)
				return true;

			return ActivePage?.CanPaste(o) ?? false;
		}

		public void Paste(IRalrovoSerializable o)
		{
			if (o is GraphicPageSerializer serializer)
			{
				Item resourceRoot = Editor.WrappedItem.ParentItem.ParentsFirstOrDefault("hmi_project").Children.OfType<Item>()
					.FirstOrDefault(c => c.IsItem("hmi_resources_root_directory"));
				Dictionary<System.Guid, ItemReference> recreatedResources = HmiResourceInfo.RecreateResources(serializer.ResourceInfo, resourceRoot);
				// The page's Id is reset to unset before the page is added, so the pasted page
				// does not keep the copied page's Id.
				ItemProperties.IdProperty.Set(serializer.Page, ApplicationModel.Infrastructure.Document.PropertyDefinitionBase.UnsetValue);
				Editor.WrappedItem.EditorPages.Add(serializer.Page);
				// The new page view is found by its wrapped item and receives the map of recreated
				// resources.
				Editor.Pages.OfType<IGraphicEditorPageView>().FirstOrDefault(p => p.WrappedItem == serializer.Page)?.OnPasted(serializer, recreatedResources);
			}
			else
				ActivePage?.Paste(o);
		}

		#endregion

		#region IDeletable

		public bool CanDelete()
		{
			if (Editor.IsLocked)
				return false;

			return ActivePage?.CanDelete() ?? false;
		}

		public void Delete()
		{
			// Page.Delete might change which page is active, so we save it before calling the delete method
			var page = ActivePage;
			if (page == null)
				return;
			page.Delete();
			Editor.ReclaimFocus = page;
			var current = ActivePage;
			// If deletion moved the active page elsewhere, the old page is selected again and the
			// newly active one is deselected.
			if (current != page)
			{
				if (current != null)
					current.IsSelected = false;
				page.IsSelected = true;
			}
		}

		#endregion
	}
}
