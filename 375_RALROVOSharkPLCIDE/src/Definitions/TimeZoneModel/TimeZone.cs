/*
 * Wraps system time zones for display and exposes them through a composition-exported manager. The
 * first manager that the global container exports becomes Current. Its zone list is built once, on
 * first access, from TimeZoneInfo.GetSystemTimeZones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.ViewModel;
using RALROVO.ApplicationModel.ViewModel.Binding;
using RALROVO.ApplicationModel.ViewModel.Commands;
using RALROVO.ApplicationModel.Infrastructure.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.TimeZoneModel
{
	public class Timezone
	{
		public TimeZoneInfo ZoneInfo { get; set; }

		internal Timezone(TimeZoneInfo zoneInfo)
		{
			this.ZoneInfo = zoneInfo;
		}

		public override string ToString()
		{
			return this.ZoneInfo.DisplayName;
		}
	}

	[Export]
	public class TimeZoneManager
	{
		/// <summary>
		/// Resolved once when the class is first used; if the container exports no TimeZoneManager,
		/// reading Current throws IndexOutOfRangeException.
		/// </summary>
		private static TimeZoneManager[] m_DefinedManagers = GlobalContext.Container.GetExportedValues<TimeZoneManager>().ToArray();

		public static TimeZoneManager Current
		{
			get
			{
				return m_DefinedManagers[0];
			}
		}

		#region Zones
		/// <summary>
		/// The thread-safe Lazy lets concurrent first readers share one array instead of each
		/// enumerating the system zones.
		/// </summary>
		private Lazy<IEnumerable<Timezone>> m_TimeZones = new Lazy<IEnumerable<Timezone>>(() =>
		{
			return (from tz in TimeZoneInfo.GetSystemTimeZones() select new Timezone(tz)).ToArray();
		}, isThreadSafe: true);

		public IEnumerable<Timezone> TimeZones => this.m_TimeZones.Value;
		#endregion

		protected TimeZoneManager()
		{

		}
	}
}
