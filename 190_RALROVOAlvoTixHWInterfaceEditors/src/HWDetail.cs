/*
 * Holds one row of hardware detail: an I/O label, its range text and a usage example. All three
 * are set by the constructor and cannot be changed.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	internal class HWDetail
	{
		private string mIO;
		private string mRange;
		private string mExamples;
		public string IO
		{
			get
			{
				return mIO;
			}
		}
		public string Range
		{
			get
			{
				return mRange;
			}
		}
		public string Examples
		{
			get
			{
				return mExamples;
			}
		}

		/// <summary>
		/// Values are stored as given, with no null check.
		/// </summary>
		public HWDetail( string io, string range, string examples )
		{
			mIO = io;
			mRange = range;
			mExamples = examples;
		}
	}
}
