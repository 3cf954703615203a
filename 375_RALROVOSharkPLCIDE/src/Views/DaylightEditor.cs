/*
 * View model for editing the time zone and daylight-saving offsets of one or more property-grid
 * targets. The constructor creates offset editors for the targets and registers the apply command.
 * Running that command stores the selected zone on every target. FillDaylightOffsets then writes
 * yearly start, end and offset values and the base UTC offset, and the Offsets change is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext; 
using RALROVO.Core.Time;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.TimeZoneModel;

namespace RALROVO.SharkPLC.IDE.Views
{
	public class DaylightEditor : ViewModelBase, ILocallyCommandable
	{
		

		public DaylightOffsetsEditor[] Offsets { get; private set; }

		private string m_HintMessage;
		public string HintMessage
		{
			get
			{
				return m_HintMessage;
			}
			set
			{
				DoPropertyChange(ref m_HintMessage, "HintMessage", value);
			}
		}

		public IEnumerable<Timezone> ZonesAvailable
		{
			get
			{
				return TimeZoneManager.Current.TimeZones;
			}
		}

		public Timezone SelectedZone { get; set; }

		public DaylightOffsetsEditor[] FillDaylightOffsets(System.TimeZoneInfo zoneInfo, object[] targets, DaylightOffsetsEditor[] offsets)
		{
			if (zoneInfo.SupportsDaylightSavingTime)
			{
				var tzAdj = zoneInfo.GetAdjustmentRules().ToArray();
				// Generate Adjustments for next 20 years
				var now = DateTime.Now;
				// The 20-year window starts one year back: if the current year is Y, it covers Y-1
				// through Y+18, and index year maps to offsets[year].
				var nowYear = now.Year - 1;
				HintMessage = "";
				for (var year = 0; year < 20; year++)
				{
					var adjRule = DaylightOffsets.GetAdjustment(tzAdj, nowYear + year);
					if (adjRule != null)
					{
						var daylightYearStart = DaylightOffsets.ConvertTransitionToDateTime(adjRule.DaylightTransitionStart, nowYear + year);
						// End is moved back by the daylight delta, so with a one-hour delta a 3:00
						// transition gives an End of 2:00 and an Offset of 1.
						var daylightYearEnd = DaylightOffsets.ConvertTransitionToDateTime(adjRule.DaylightTransitionEnd, nowYear + year) - adjRule.DaylightDelta;

						// Years past the end of offsets are computed but not stored.
						if (year < offsets.Length)
						{
							for (var target = 0; target < offsets[year].Targets.Length; target++)
							{
								offsets[year].Targets[target].Start = daylightYearStart;
								offsets[year].Targets[target].End = daylightYearEnd;
								offsets[year].Targets[target].Offset = adjRule.DaylightDelta.TotalHours;
							}
						}
					}
					else
					{
						// The hint is cleared before the loop, so it stays set if any single year
						// lacks a rule.
						HintMessage = GT._("DST not defined for some years");
						if (year < offsets.Length)
						foreach (var off in offsets[year].Targets)
						{
							// A year without a rule gets an empty range at the start of that year
							// in UTC and a zero offset.
							now = new DateTime(nowYear + year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
							off.End = now;
							off.Start = now;
							off.Offset = 0;
						}
					}
				}
				offsets = DaylightOffsetsEditor.CreateEditors(targets);

				tzAdj = null;
			}
			else
			{
				HintMessage = GT._("Selected zone does not use DST");
				var now = DateTime.Now;
				var nowYear = now.Year - 1;
				for (var year = 0; year < 20 && year < offsets.Length; year++)
				{
					foreach (var off in offsets[year].Targets)
					{
						now = new DateTime(nowYear + year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
						off.End = now;
						off.Start = now;
						off.Offset = 0;
					}
				}
			}

			foreach (var d in targets)
			{
				// Each target gets the zone's base offset in hours, for example 1.0 for a zone one
				// hour ahead of UTC.
				DateTimeParameters.UtcOffsetProperty.Set(d, zoneInfo.BaseUtcOffset.TotalHours);
			}

			return offsets;
		}


		private DaylightEditor(object[] targets)
		{
			Offsets = DaylightOffsetsEditor.CreateEditors(targets);

			// A zone is preselected only when there is a single target; with several targets,
			// SelectedZone starts as null.
			if (targets.Length == 1)
			{
				TimeZoneInfo targetTimeZone;
				if (TimeZoneHub.TryFindZone(DateTimeParameters.TimeZoneProperty.Get(targets[0]), out targetTimeZone))
				{
					SelectedZone = TimeZoneManager.Current.TimeZones.FirstOrDefault(x => { return x.ZoneInfo.Id == targetTimeZone.Id; });
				}
			}

			CommandList.AddRange(new ICommand[]
			{
				new RoutedCommandModel<object>(ControllerCommands.DaylightApplyTimezone, x =>
				{
					// The command is always enabled, but it does nothing until a zone with zone
					// info is selected.
					if (this.SelectedZone != null && this.SelectedZone.ZoneInfo != null)
					{
						foreach (var d in targets)
						{
							DateTimeParameters.TimeZoneProperty.Set(d, TimeZoneHub.GetTimeZoneIdByWindowsZone(SelectedZone.ZoneInfo));
						}

						var zoneInfo = SelectedZone.ZoneInfo;
						this.Offsets = FillDaylightOffsets(zoneInfo, targets, this.Offsets);

						// Offsets is an auto-property, so the change is raised here by name to
						// make bindings pick up the new array.
						RaisePropertyChanged("Offsets");
					}
				}, x => true)
			});
		}

		public static DaylightEditor BuildEditor(object possibleMultiTarget)
		{
			// The result of UnwrapTarget is cast to object[], so any other type throws
			// InvalidCastException.
			return new DaylightEditor((object[])SimplePropertyGrid.UnwrapTarget(possibleMultiTarget));
		}
	}
}   
