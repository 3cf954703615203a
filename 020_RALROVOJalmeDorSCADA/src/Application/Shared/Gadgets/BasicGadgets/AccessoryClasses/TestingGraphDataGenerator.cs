using System;
using System.ComponentModel;

using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("Expand to change test data generator settings.")]
	public class TestingGraphDataGenerator
	{
		public enum DataType
		{
			Sinus,
			Random,
		}

		private TestingGraphDataGenerator.DataType m_dataType;
		public TestingGraphDataGenerator.DataType DataTypeToGenerate
		{
			get { return m_dataType;  }
            set 
			{
                m_dataType = value;
				// Every setter raises TestingDataChanged with null event args, so handlers must
				// not rely on the args.
				if (TestingDataChanged != null) { TestingDataChanged(this, null); }
			}
		}

		private double m_amplitude;
		public double Amplitude
		{
			get { return m_amplitude; }
            set
			{
                m_amplitude = value;
				if (TestingDataChanged != null) { TestingDataChanged(this, null); }
			}
		}

		private double m_timeScale;
		public double TimeScale
		{
			get { return m_timeScale; }
            set
			{
                m_timeScale = value;
				if (TestingDataChanged != null) { TestingDataChanged(this, null); }
			}
		}

		private int m_timeShiftInSec;
		public int TimeShiftInSec
		{
            get { return m_timeShiftInSec; }
            set
			{
                m_timeShiftInSec = value;
				if (TestingDataChanged != null) { TestingDataChanged(this, null); }
			}
		}

        public event EventHandler TestingDataChanged;

		/// <summary>
		/// The constructor assigns fields directly, so no change event is raised during
		/// construction.
		/// </summary>
		public TestingGraphDataGenerator(TestingGraphDataGenerator.DataType dataType, double amplitude, double timeScale, int timeShiftInSec)
		{
			m_dataType = dataType;
			m_amplitude = amplitude;
			m_timeScale = timeScale;
			m_timeShiftInSec = timeShiftInSec;
		}

        public double GetDataValue(double time)
		{
            switch (m_dataType)
            {
                // Only Sinus produces data; any other type, including Random, yields 0.
                // TimeShiftInSec is added to the scaled time, so it acts as a phase in radians.
                case DataType.Sinus: return (double)(m_amplitude * Math.Sin(time * this.TimeScale + m_timeShiftInSec));
                default: return 0;
            }
		}

		public TestingGraphDataGenerator VirtualClone()
		{
			TestingGraphDataGenerator newdg = new TestingGraphDataGenerator(this.DataTypeToGenerate, this.Amplitude, this.TimeScale, this.TimeShiftInSec);
			
			return newdg;
		}

        public static TestingGraphDataGenerator GetDefaultInstance()
		{
			// Default preview: sine of amplitude 100, time scale 10, no shift.
			return new TestingGraphDataGenerator(DataType.Sinus, 100, 10, 0);
		}
	}
}
