/*
 * Carries the target device reference and template for an HMI graphic template export, plus a
 * mutable variable source and current page. Static members look up the first such context among
 * the active activity contexts, so code reached during an export can read these values without
 * passing them along. Each static accessor returns null, or ignores an assignment, when no export
 * context is active.
 */
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public class HmiGraphicTemplateExportContext : ActivityContextBase
	{
		protected override void DisposeCore()
		{
		}

		ItemReference m_TargetDevice;
		HmiGraphicTemplate m_TargetTemplate;
		public RALROVO.ApplicationModel.Infrastructure.Document.Item TargetDevice
		{
			get
			{
				// Yields null both when no reference was given and when the reference is not
				// resolved, so callers cannot tell these cases apart.
				return m_TargetDevice != null && m_TargetDevice.IsResolved ? m_TargetDevice.Element : null;
			}
		}

		public HmiGraphicTemplate TargetTemplate { get { return m_TargetTemplate; } }

		public RALROVO.ApplicationModel.Infrastructure.Document.Item VariableSource
		{
			get;
			set;
		}

		public GraphicEditorPageBase CurrentPage
		{
			get;
			set;
		}

		public HmiGraphicTemplateExportContext(ItemReference targetDevice, HmiGraphicTemplate targetTemplate)
		{
			m_TargetDevice = targetDevice;
			m_TargetTemplate = targetTemplate;
		}

		public static HmiGraphicTemplateExportContext Current
		{
			// If several export contexts are active, only the first one found is used.
			get { return ActivityContext.Current.OfType<HmiGraphicTemplateExportContext>().FirstOrDefault(); }
		}

		public static RALROVO.ApplicationModel.Infrastructure.Document.Item CurrentItem
		{
			get
			{
				var ctx = Current;
				return ctx != null ? ctx.TargetDevice : null;
			}
		}

		public static RALROVO.ApplicationModel.Infrastructure.Document.Item CurrentVariableSource
		{
			get
			{
				var ctx = Current;
				return ctx != null ? ctx.VariableSource : null;
			}
			set
			{
				var ctx = Current;
				// With no active export context, the assigned value is dropped without any error.
				if (ctx != null)
				{
					ctx.VariableSource = value;
				}
			}
		}

		public static HmiGraphicTemplate CurrentTemplate
		{
			get
			{
				var ctx = Current;
				return ctx != null ? ctx.TargetTemplate : null;
			}
		}

		public override bool ExtendsLifetime { get { return false; } }
	}
}
