/*
 * Plots history-log probes as series on one ChartModel and lists each probe as an entry in
 * FlatView. AddProbe adds both the list entry and the series. RemoveSeries drops series from the
 * chart, deletes their probes from the owning item's probe property and removes the matching
 * FlatView entries. The Delete, Clear and ZoomToExtents commands act on Chart.SeriesCollection.
 * Theme and solution-closed event subscriptions recolour or empty both collections until Dispose
 * releases them.
 */
using Bindable.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Controls.Wpf.Chart.DataSource.BusinessObjectDs;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.ChartSourceModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Extensions;
using RALROVO.SharkPLC.IDE.Properties;
using RALROVO.SharkPLC.IDE.Resources;

using Microsoft.Practices.Composite.Presentation.Events;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Views
{
	public class ChartToolBase : ViewModelBase, IToolView, IFlatListView<ChartVariableModelView>, IActivableItems<IPriorityDebugItem>, IDisposable
	{
		/// <summary>
		/// Subscription to the solution-closed event; released in Dispose together with
		/// m_ThemeSubscription.
		/// </summary>
		private IDisposable m_Subscription;
		private IDisposable m_ThemeSubscription;


		public ChartModel Chart
		{

			get => m_Chart;
			private set => DoPropertyChange(ref m_Chart, nameof(Chart), value);
		}

		public ChartType ChartType
		{
			get => m_ChartType;
			set => DoPropertyChange(ref m_ChartType, nameof(ChartType), value);
		}

		public string ChartTemplate
		{
			get => m_ChartTemplate;
			set => DoPropertyChange(ref m_ChartTemplate, nameof(ChartTemplate), value);
		}
		public ObservableCollection<Abt.Controls.SciChart.Visuals.RenderableSeries.IRenderableSeries> SelectedRenderableSeries { get; set; }

		public ChartToolBase()
		{
			// Registers a runtime license for the chart library with the XML text below; this runs
			// in each instance's constructor.
			Abt.Controls.SciChart.Visuals.SciChartSurface.SetRuntimeLicenseKey(@"
				<LicenseContract>
					<Customer>Sample Customer</Customer>
					<OrderId>YOUR_ORDER_ID</OrderId>
					<LicenseCount>1</LicenseCount>
					<IsTrialLicense>false</IsTrialLicense>
					<SupportExpires>01/23/2018 00:00:00</SupportExpires>
					<ProductCode>SC-WPF-2D-PRO</ProductCode>
					<KeyCode>YOUR_SCICHART_LICENSE_KEY</KeyCode>
				</LicenseContract>
			");

			// These names are the ones the theme handler assigns to ChartTemplate, so the two
			// places must use the same strings.
			Abt.Controls.SciChart.ThemeManager.AddTheme("SciChartDictionaryLight", new SciChartDictionaryLight());
			Abt.Controls.SciChart.ThemeManager.AddTheme("SciChartDictionaryDark", new SciChartDictionaryDark());

			// The chart starts vertically stacked with a one-minute initial visible range, and
			// InitVisibleRange is set alongside it.
			ChartType = ChartType.VerticallyStacked;
			Chart = new ChartModel()
			{
				VisibleRange = new Abt.Controls.SciChart.DateRange(new DateTime(1970, 1, 1), new DateTime(1970, 1, 1, 0, 1, 0)),
				InitVisibleRange = true
			};


			FlatView = new ObservableCollectionImpl<ChartVariableModelView>();

			CommandList.AddRange(new ICommand[]
			{
				new RoutedCommandModel<object>(BaseCommands.Delete, x =>
				{
					// ToArray takes a snapshot of the selected series so RemoveSeries can change
					// SeriesCollection without enumerating the same collection it is removing
					// from.
					var elements = Chart.SeriesCollection.Where(s => s.IsSelected).ToArray();
					RemoveSeries(elements);

				}, x => Chart.SeriesCollection != null && Chart.SeriesCollection.Where(s => s.IsSelected).Count() > 0),

				new RoutedCommandModel<object>(BaseCommands.Clear, x =>
				{
					// Clear empties only the data points of history-log series; the series, their
					// probes and the FlatView entries stay.
					ClearData();
				}, x => Chart.SeriesCollection != null),
				
				new RoutedCommandModel<object>(Definitions.Commands.ChartToolCommands.ZoomToExtents, x =>
				{
					// Fits the X axis to the data; the command is enabled only while at least one
					// series exists.
					Chart.ViewportManager.ZoomExtentsX();
				}, x => Chart.SeriesCollection != null && Chart.SeriesCollection.Count() > 0)
			});



			m_ThemeSubscription = SolutionEvents.ThemeChangedEvent.Subscribe(tc =>
			{
				// Any theme name other than "Dark", including null, selects the light dictionary.
				if (tc == "Dark")
				{
					ChartTemplate = "SciChartDictionaryDark";
				}
				else
				{
					ChartTemplate = "SciChartDictionaryLight";
				}

				// Series colours are read again after the switch because GetColorFromDictionary
				// looks them up in application resources, which may now resolve differently;
				// nothing is recoloured when FlatView is empty.
				if (FlatView.Any())
				{
					foreach (var v in Chart.SeriesCollection)
					{
						v.Color = GetColorFromDictionary(v.Index);
					}
				}
			}, ThreadOption.PublisherThread);


			m_Subscription = SolutionEvents.SolutionClosedEvent.Subscribe(sd =>
			{
				// Both the probe list and the series are emptied; the probe properties stored on
				// items are left unchanged.
				FlatView.Clear();
				Chart.SeriesCollection.Clear();
			}, ThreadOption.PublisherThread);

			ContextsList.Add(this);
		}
		/// <summary>
		/// Uses the application resource "SciChart_FunctionColor;&lt;index&gt;" when one exists.
		/// Otherwise it takes the palette entry at (index*5) mod palette count. For example, index
		/// 3 with a 10-colour palette gives 15 % 10 = 5.
		/// </summary>
		private Color GetColorFromDictionary(int index)
		{
			Color color;
			var key = "SciChart_FunctionColor;" + index;
			var val = System.Windows.Application.Current.TryFindResource(key);

			if (val != null)
			{
				// This is an unboxing cast, so a resource found under this key must be a Color.
				color = (Color)val;
			}
			else
			{
				color = ColorPalette.Base.ElementAt((index * 5) % ColorPalette.Base.Count()).Color;
			}

			return color;
		}

		/// <summary>
		/// The title and colour are set after the series is added, and the colour is derived from
		/// series.Index. The probe is not written to the item's probe property here.
		/// </summary>
		public void AddProbe(HistoryLogDocument historyLogDocument, VariableProbe variableProbe)
		{
			FlatView.Add(new ChartVariableModelView(variableProbe));
			var series = new HistoryLogSeries(historyLogDocument, variableProbe, Chart);
			Chart.SeriesCollection.Add(series);
			series.Title = GetTitle(variableProbe);
			series.Color = GetColorFromDictionary(series.Index);
		}

		/// <summary>
		/// The title is the last identifier of the variable's full path. It is the translated
		/// "Unresolved" when there is no variable reference or the path yields no identifier.
		/// </summary>
		private string GetTitle(VariableProbe probe)
		{
			var variableRef = probe.VariableRef;

			if (variableRef != null)
			{
				var ident = variableRef.GetFullPathIdent().AsCompound().LastOrDefault();

				if (ident != null)
				{
					return ident.Value;
				}
			}

			return _("Unresolved");
		}

		/// <summary>
		/// Non-history-log series are only removed from the chart. For each history-log series, the
		/// owning item's probe list is read, copied, stripped of that probe and stored back, and
		/// the first FlatView entry holding the same probe is removed.
		/// </summary>
		private void RemoveSeries(System.Collections.Generic.IEnumerable<SeriesModel> series)
		{
			Chart.SeriesCollection.RemoveRange(series);

			foreach (HistoryLogSeries s in series.OfType<HistoryLogSeries>())
			{
				var targetItem = s.HistoryLogDocument.Parent;
				var probes = HistoryLogProperties.Probes.Get(targetItem).ToList();
				probes.Remove(s.Probe);
				HistoryLogProperties.Probes.Set(targetItem, probes);
				var v = FlatView.OfType<ChartVariableModelView>().Where(x => x.Probe == s.Probe).FirstOrDefault();
				if (v != null)
				{
					FlatView.Remove(v);
				}
			}
		}

		private void ClearData()
		{
			foreach (var s in Chart.SeriesCollection.OfType<HistoryLogSeries>())
			{
				s.DataSeries.Clear();
			}
		}

		protected override void OnFocused()
		{
			GlobalContext.LookupManager.UIContextLookup.AddChild(GlobalContext.LookupManager.GetLookup(this));
		}

		public ToolViewDock DefaultDock => ToolViewDock.Bottom;

		public System.Collections.Generic.IEnumerable<ModeIdentity> Modes => GlobalContext.ModeManager.Modes;



		public string Name { get; protected set; }

		private BitmapSource m_Icon;
		public BitmapSource Icon
		{
			get
			{
				// The icon is loaded on first access and kept in m_Icon afterwards.
				if (m_Icon == null)
				{
					m_Icon = RALROVO.Controls.Wpf.BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.HistoryEngine;component/Resources/Images/chart_16_enabled.png", BitmapCachingOptions.None);
				}

				return m_Icon;
			}
		}

		public IObservableList<ChartVariableModelView> FlatView { get; private set; }

		/// <summary>
		/// ActivableItems is the same FlatView list, not a copy.
		/// </summary>
		public IObservableEnumerable<IPriorityDebugItem> ActivableItems => FlatView;
		private ChartModel m_Chart;
		private ChartType m_ChartType;
		private string m_ChartTemplate;

		/// <summary>
		/// Releases both event subscriptions so their handlers stop updating this instance.
		/// </summary>
		public void Dispose()
		{
			if (m_Subscription != null)
			{
				m_Subscription.Dispose();
			}

			if (m_ThemeSubscription != null)
			{
				m_ThemeSubscription.Dispose();
			}
		}

	}
}
