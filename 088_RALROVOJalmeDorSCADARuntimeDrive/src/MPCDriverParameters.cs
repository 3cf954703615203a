/*
 * Driver-wide settings of the MPC driver: weather and database parameter objects, a prediction
 * horizon, a period and the time-series export format. Both persistence routes go through
 * LegacyXmlSerialization: LoadFromXML and SaveToXML hand it this object together with an
 * MPCDriverImplementation, and ReadFrom and WriteTo pass those two methods to it as callbacks.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC
{
    public class MPCDriverParameters : IDriverParameters
    {
        /// <summary>
        /// A separate MPCDriverImplementation is constructed on every load and on every save call.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new MPCDriverImplementation(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new MPCDriverImplementation(), this, writer);
        public string DefaultName => "mPCDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// GUID of the runtime type, so a derived class reports its own rather than this one's.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private RcWeatherParameters m_WeatherParameters;
        public RcWeatherParameters WeatherParameters
        {
            get { return m_WeatherParameters; }
            set { m_WeatherParameters = value; }
        }

        private MPCDriverOutputFile.TimeSeriesExportType m_TSeriesExportType;
        public MPCDriverOutputFile.TimeSeriesExportType TSeriesExportType
        {
            get { return m_TSeriesExportType; }
            set { m_TSeriesExportType = value; }
        }

        private TorsaRixParameters m_DbParameters;
        public TorsaRixParameters DbParameters
        {
            get { return m_DbParameters; }
            set { m_DbParameters = value; }
        }

        private double m_PredictionHorizon;
        public double PredictionHorizon
        {
            get { return m_PredictionHorizon; }
            set { m_PredictionHorizon = value; }
        }

        private double m_Period;
        public double Period
        {
            get { return m_Period; }
            set { m_Period = value; }
        }

        /// <summary>
        /// Both parameter objects are created here, so they are non-null until a caller assigns
        /// null through a setter.
        /// </summary>
        public MPCDriverParameters()
        {
            m_WeatherParameters = new RcWeatherParameters();
            m_DbParameters = new TorsaRixParameters();            
            m_Period = 10;
            m_PredictionHorizon = 24.0;
            m_TSeriesExportType = MPCDriverOutputFile.TimeSeriesExportType.YAML;
        }
    }
}
