/*
 * Manages the list of data point mappings shown in a text formatter editor. Each stored item is
 * wrapped in a TextFormatterMappingView that gets this view as its parent, and its name and error
 * changes are passed on to the parent editor so names are updated and results recomputed. Items
 * added later get the same wiring through the collection's change handler. Type selectors are
 * built once from the protocol of the enclosing template dialog and are shared by every mapping
 * view. Local commands add a data point with a name that does not collide, link one or all
 * selected data points, and delete a row only while it is new.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.JPath;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser; // VariableView, 419 keeps it there
using RALROVO.SharkPLC.ImageParser;

using CommandModel = RALROVO.ApplicationModel.Infrastructure.RoutedCommandModel<object>;
using VariableType = RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType;

namespace RALROVO.SharkPLC.IDE.Views.Dialog {
	using Collection = Collection<TextFormatterMappingView>;
	using ST = RALROVO.SharkPLC.Compiler.STLib;

	public class TextFormatterDataPointsView: ViewModelBase, ILocallyCommandable, IFocusable, System.IDisposable, IChild<TextFormatterEditorView>, RALROVO.ApplicationModel.IParentInfo<TextFormatterEditorView> {
		#region Data members
		private TextFormatterEditorView m_Parent;
		private ObservableCollectionEx<TextFormatterMappingView> m_DataPoints;
		/// <summary>
		/// A single dictionary, keyed by variable type, that is passed to every mapping view
		/// created here, so all rows share the same selectors.
		/// </summary>
		private Dictionary<VariableType, ISelectorView<LibraryElementView>> m_TypeSelectors;
		#endregion

		#region Interface
		public ObservableCollectionEx<TextFormatterMappingView> DataPoints => m_DataPoints;

		RALROVO.ApplicationModel.IParentInfo<TextFormatterEditorView> IChild<TextFormatterEditorView>.ParentInfo => this;
		TextFormatterEditorView RALROVO.ApplicationModel.IParentInfo<TextFormatterEditorView>.Parent => m_Parent;
		object RALROVO.ApplicationModel.IParentInfo<TextFormatterEditorView>.ParentSetter { set => m_Parent = (TextFormatterEditorView)value; }
		#endregion

		#region Initialization
		public TextFormatterDataPointsView(RALROVO.ApplicationModel.Infrastructure.Document.Item[] dataPoints, TextFormatterEditorView parent) {
			// Set before the selectors are built, because the dialog lookup that follows goes
			// through this view's IChild/IParentInfo members, which return m_Parent.
			m_Parent = parent;
			m_TypeSelectors = CreateSelectors(ProcessorTemplateEditorDialog.ResolveProtocol((this as IChild<object>).GetPredecessor<ProcessorTemplateEditorDialog>()));
			m_DataPoints = new ObservableCollectionEx<TextFormatterMappingView>();
			foreach (var dp in dataPoints) {
				var name = dp.GetName();
				var view = new TextFormatterMappingView(dp, m_TypeSelectors);
				((RALROVO.ApplicationModel.IParentInfo<RALROVO.ApplicationModel.IViewModel>)view).ParentSetter = this;
				view.PropertyChanged += OnDataPointViewPropertyChanged;
				m_DataPoints.Add(view);
			}
			// Attached after the initial items are added, so those items are given their parent
			// and PropertyChanged handler in the loop above.
			m_DataPoints.CollectionChanged += OnDataPointViewsCollecitonChanged;
			CommandList.AddRange(
				new CommandModel(
					ProcessorTemplateEditorCommands.AddDataPoint,
					arg => {
						// With no enclosing template dialog the command does nothing, since the
						// dialog is needed to choose the new name.
						if ((this as IChild<object>).GetPredecessor<ProcessorTemplateEditorDialog>() is not { } parent)
							return;

						// The name is derived from "IO" and avoids existing names, with null names
						// counted as empty; the new view is parented and subscribed by the
						// collection handler when it is added.
						var name = parent.DetermineNonCollidingNewName("IO", m_DataPoints.Select(v => v.Name ?? System.String.Empty));
						m_DataPoints.Add(new TextFormatterMappingView(name, m_TypeSelectors));
						m_Parent.InvalidateDataPointNames();
						m_Parent.RefreshResults();
					},
					arg => true
				),
				new CommandModel(
					ProcessorTemplateEditorCommands.LinkDatapoint,
					arg => {
						// An int argument targets one row and is ignored when out of range; any
						// other argument links every selected row. The command stays enabled for
						// any int, even one that is out of range.
						if (arg is int index) {
							if (index >= 0 && index < m_DataPoints.Count)
								m_Parent.LinkDataPoint(m_DataPoints[index]);
						}
						else
							foreach (var dp in m_DataPoints.Where(v => v.IsSelected))
								m_Parent.LinkDataPoint(dp);
					},
					arg => arg is int || m_DataPoints.Any(v => v.IsSelected)
				),
				new CommandModel(
					BaseCommands.Delete,
					arg => {
						// Only rows still marked IsNew can be deleted; for any other row the
						// command is disabled and does nothing.
						if (arg is int index && index >= 0 && index < m_DataPoints.Count) {
							var view = m_DataPoints[index];
							if (view.IsNew)
								m_DataPoints.Remove(view);
						}
					},
					arg => arg is int index && index >= 0 && index < m_DataPoints.Count && m_DataPoints[index].IsNew
				)
			);
		}

		private Dictionary<VariableType, ISelectorView<LibraryElementView>> CreateSelectors(Protocol protocol) {
			// Bit offers all bool types; BuiltIn offers only types the protocol reports as
			// supported.
			return new () {
				{ VariableType.Bit, SelectorViewFactory.CreateLibraryElement(el => el is ST.Type t && t.IsBoolVariableType(), LibraryElementTypePriorityNameComparer.Instance).ToViewSelector().Value },
				{ VariableType.BuiltIn, SelectorViewFactory.CreateLibraryElement(el => el is ST.Type t && protocol.IsSupportedDataType(t), LibraryElementTypePriorityNameComparer.Instance).ToViewSelector().Value },
			};
		}

		private void OnDataPointViewPropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Name changes update that data point's name in the parent, HasErrors changes
			// recompute results, and all other properties are ignored.
			switch (e.PropertyName) {
				case nameof(TextFormatterMappingView.Name):
					m_Parent.UpdateDataPointName(sender as TextFormatterMappingView);
					break;
				case nameof(TextFormatterMappingView.HasErrors):
					m_Parent.RefreshResults();
					break;
			}
		}

		private void OnDataPointViewsCollecitonChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// Only Add actions are handled; each added mapping view gets this view as its parent
			// and the property handler, just like the items wired in the constructor.
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null) {
				for (var i = 0; i < e.NewItems.Count; ++i) {
					if (e.NewItems[i] is TextFormatterMappingView el) {
						((RALROVO.ApplicationModel.IParentInfo<RALROVO.ApplicationModel.IViewModel>)el).ParentSetter = this;
						el.PropertyChanged += OnDataPointViewPropertyChanged;
					}
				}
			}
		}
		#endregion

		#region Cleanup
		/// <summary>
		/// Detaches the collection handler and the property handler of every current item, so the
		/// parent editor stops receiving updates from this list.
		/// </summary>
		public void Dispose() {
			m_DataPoints.CollectionChanged -= OnDataPointViewsCollecitonChanged;
			foreach (var dp in m_DataPoints)
				dp.PropertyChanged -= OnDataPointViewPropertyChanged;
		}
		#endregion
	}
}
