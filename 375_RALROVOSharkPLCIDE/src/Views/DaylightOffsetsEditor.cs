/*
 * Builds property-grid editors for daylight-saving intervals across one or more selected objects.
 * CreateEditors lines up every target's intervals by position and gives each position one editor
 * whose Targets array holds those intervals. The Start, End and Offset view models are then built
 * lazily over that array, so one edit reaches every interval in the group.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
	using System.Linq;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
	using RALROVO.ApplicationModel.View;
	using RALROVO.ApplicationModel.View.SimplePropertyGrid;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;

	/// <summary>
	///  Mod de afișare a intervalelor de schimbare a orei (DST).
	/// </summary>
	public class DaylightOffsetsEditor : ModelViewModel<DaylightOffsets>
	{
		/// <summary>
		///  Interval-uri editate. 
		/// </summary>
		public DaylightOffsets[] Targets
		{
			get;
			set;
		}

		#region Lazy editors

		/// <summary>
		/// Each Lazy is created in the constructor, but its factory runs only on the first read of
		/// the matching property, so Targets, set by the object initializer after construction, is
		/// already in place when the grid is generated.
		/// </summary>
		private System.Lazy<RALROVO.ApplicationModel.IViewModel> m_StartEditor;
		private System.Lazy<RALROVO.ApplicationModel.IViewModel> m_EndEditor;
		private System.Lazy<RALROVO.ApplicationModel.IViewModel> m_OffsetEditor;

		/// <summary>
		///  Editorul de dată pentru proprietatea <see cref="DaylightOffsets.Start"/>
		/// </summary>
		public RALROVO.ApplicationModel.IViewModel Start
		{
			get { return m_StartEditor.Value; }
		}

		/// <summary>
		///  Editorul de dată pentru proprietatea <see cref="DaylightOffsets.End"/>
		/// </summary>
		public RALROVO.ApplicationModel.IViewModel End
		{
			get { return m_EndEditor.Value; }
		}

		/// <summary>
		///  Editor pentru proprietatea <see cref="DaylightOffsets.Offset"/>
		/// </summary>
		public RALROVO.ApplicationModel.IViewModel Offset
		{
			get { return m_OffsetEditor.Value; }
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Iniţializez clasa <see cref="DaylightOffsetsEditor"/>
		/// </summary>
		private DaylightOffsetsEditor()
			: base("", default(DaylightOffsets))
		{
			// The constructor is private, so instances come only from CreateEditors. The base gets
			// an empty name and no wrapped item, because the edited values live in Targets. Start
			// and End are read through DateTimeValue wrappers and written back from
			// value.DateTime.Value.
			this.m_StartEditor = new System.Lazy<RALROVO.ApplicationModel.IViewModel>(() =>
				SimplePropertyGrid.GenerateSingle(default(object), this.Targets, "value", o => new DateTimeValue(o.Start), (o, value) =>
					o.Start = value.DateTime.Value,
					new DateTimeValue(null), PropertyFlags.Hidden | PropertyFlags.NotLocalizable | PropertyFlags.StrictlyMandatory,
					new CommonWrappingRules<object>(),
					new SimplePropertyGridRules<DateTimeValue>
								{
									View = new EditablePropertyViewWrapper<DateTimeValue>(new SimplePropertyView<DateTimeValue>(), null),
								}
					)
				);

			this.m_EndEditor = new System.Lazy<RALROVO.ApplicationModel.IViewModel>(() =>
				SimplePropertyGrid.GenerateSingle(default(object), this.Targets, "value", o => new DateTimeValue(o.End), (o, value) =>
					o.End = value.DateTime.Value,
					new DateTimeValue(null), PropertyFlags.Hidden | PropertyFlags.NotLocalizable | PropertyFlags.StrictlyMandatory,
					new CommonWrappingRules<object>(),
					new SimplePropertyGridRules<DateTimeValue>
					{
						View = new EditablePropertyViewWrapper<DateTimeValue>(new SimplePropertyView<DateTimeValue>(), null),
					}
					)
				);

			// Offset is edited as a plain double, with 0 passed to the grid as the default value.
			this.m_OffsetEditor = new System.Lazy<RALROVO.ApplicationModel.IViewModel>(() =>
				SimplePropertyGrid.GenerateSingle(default(object), this.Targets, "value", o => o.Offset, (o, value) =>
					o.Offset = value,
					0, PropertyFlags.Hidden | PropertyFlags.NotLocalizable | PropertyFlags.StrictlyMandatory,
					new CommonWrappingRules<object>(),
					new SimplePropertyGridRules<double>
					{
						View = new EditablePropertyViewWrapper<double>(new SimplePropertyView<double>(), null),
					}
					)
				);
		}

		#endregion

		/// <inheritdoc />
		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			// Change notices from the wrapped item are passed on under the same property name.
			this.RaisePropertyChanged(propertyName);
		}

		/// <summary>
		///  Grupează intervalele obiectelor după poziție și creează câte un editor pentru fiecare grup.
		/// </summary>
		public static DaylightOffsetsEditor[] CreateEditors(object[] targets)
		{
			// Example: target A with intervals a0, a1 and target B with b0, b1, b2 give three
			// editors, whose Targets are [a0, b0], [a1, b1] and [b2]. Groups follow the order in
			// which each index first appears, and an empty targets array gives an empty result.
			return targets
					.SelectMany(
						t => DateTimeParameters.DaylightOffsetsProperty.Get(t).Select((o, i) => new {o, i})
					)
					.GroupBy(a => a.i, a => a.o)
					.Select(s => s.ToArray())
					.Select(
						ofs => new DaylightOffsetsEditor
						{
							Targets = ofs,
						}
					)
					.ToArray();
		}


	}

}
