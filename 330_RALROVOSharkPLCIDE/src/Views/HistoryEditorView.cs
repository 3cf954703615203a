/*
 * Presents a history-log document as an editor view: its probes are shown through a
 * VariableProbeCollectionView and it offers a lookup to the UI context while focused. The
 * constructor obtains the lookup, OnFocused attaches it, and Dispose detaches it and clears the
 * field so later focus calls add nothing.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Views
{
	public class HistoryEditorView : ViewModelBase, IDisposable
	{
		#region > Fields <

		private volatile LookupBase m_Lookup;
		private HistoryLogDocument m_Document;

		#endregion
			
		#region > Properties <

		public VariableProbeCollectionView ProbeCollectionView { get; private set; }
		/// <summary>
		/// The name is read from the document's parent item on every access.
		/// </summary>
		public string Name => SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Get(m_Document.Parent);
		public BitmapSource Icon => BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.HistoryEngine;component/Resources/Images/historyLog_16_enabled.png", BitmapCachingOptions.None);

		#endregion

		#region > Constructors <

		public HistoryEditorView(HistoryLogDocument doc)
		{
			m_Document = doc;
			m_Lookup = GlobalContext.LookupManager.GetLookup(this, (me) => new StackLookup());
			ProbeCollectionView = new VariableProbeCollectionView(doc);
			ProbeCollectionView.ParentInfo.ParentSetter = this;
		}

		#endregion

		#region > Protected Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnFocused()
		{
			// The volatile field is read once into a local so the null check and AddChild see the
			// same value even if Dispose clears the field in between.
			var l = m_Lookup;

			if (l != null)
			{
				GlobalContext.LookupManager.UIContextLookup.AddChild(l);
			}
		}

		#endregion

		#region > IDisposable implementation <

		public void Dispose()
		{
			// The compare-exchange stores null and returns the previous lookup, so only the call
			// that cleared the field removes it; a repeated Dispose gets null and does nothing.
			var l = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);

			if (l != null)
			{
				GlobalContext.LookupManager.UIContextLookup.RemoveChild(l);
			}
		}
		#endregion
	}
}
