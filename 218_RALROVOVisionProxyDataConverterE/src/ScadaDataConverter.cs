/*
 * Converts one Vision data point (m_CurrentOldDataPoint) into a SCADA data point
 * (m_CurrentNewDataPoint), and also builds a chart configuration from chart template files. For
 * analog inputs and outputs it picks a simple or a linear core, creates the core's default
 * properties, and then copies the old point's interfaces, found by fixed interface numbers, into
 * named value properties. It also adds alarm-check flags, Min/Max checks, visual settings and
 * button actions. Both current-point fields must be set before any Import method runs.
 * ImportAnalogVisualProperties and AddAlarmProperties both append entries to the same "StdVis_V1"
 * property, so their results build up over successive calls.
 */
using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Configuration;
using RALROVO.Core.Container;
using RALROVO.Core.Drivers;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Channels.BasicTransport;
using RALROVO.JalmeDor.RT2Com.Drivers.Zalrator;
using RALROVO.JalmeDor.RT2Com.Drivers.ZalratorParser;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.AlvoTixChannel;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Zalrator;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.RcLink;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP;
using RALROVO.SCADA.Data.BasicDPCores;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.LegacyDPCores;
using RALROVO.SCADA.Data.LegacyDPProperties;
using RALROVO.SCADA.Data.CymerexAnalyticsDPCores;
using RALROVO.SCADA.Data.AlvoTixDPCores;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Modules.Notifications;
using RALROVO.SCADA.Modules.Notifications.Shared;
using RALROVO.SCADA.Modules.Schemas;
using RALROVO.SCADA.Modules.Schemas.Client;
using RALROVO.SCADA.Server;
using RALROVO.SCADA.ServerAccess;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.Tetra.Db.Server.Shared.Repository;
using RALROVO.Vision.Proxy.Shared;
using RALROVO.Vision.Proxy.Shared.VisionDataModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;

namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
	public partial class ScadaDataConverter
	{
		#region Constants
		public static TraceSource ScadaDataConverterTraceSource;

		public const int RC_MAX_DATA_POINT_GROUPS_COUNT = 8;

		public const int MaxServerDataSize = 2048;

		private const int TPG_OUTPUT_VALUE_INTERFACE = 13;
		private const int TPG_DEFAULT_VALUE_INTERFACE = 11;
		private const int TPG_REAL_FLAG_INTERFACE = 12;
		private const int TPG_HAS_EXCEPTIONS_INTERFACE = 10;
		private const string TPG_REAL_FLAG = "real";
		private const string TPG_HAS_NO_EXCEPTIONS_FLAG = "no_exc";

		public static readonly DateTime EpochTime;

		public static readonly Guid[] DiagnosticVariables;

		#endregion

		#region Members

		/// <summary>
		/// Zoznam phyzicka na pamet.
		/// </summary>
		private DataPointTrackers m_DpTrackers;

		/// <summary>
		/// Pre zistenie id-jeck interfejsov
		/// </summary>
		private DataPointTracker m_DpTracker;
		/// <summary>
		/// Klient pre spopjenie s vision
		/// </summary>
		private VisionProxyClient m_Client;

		/// <summary>
		/// kniznica schem
		/// </summary>
		private NameGuidTracker m_SchemaTracker;

		private NameGuidTracker m_ChartTracker;

		/// <summary>
		/// Aktualny data point zo Vision-u.
		/// </summary>
		private DataPoint m_CurrentOldDataPoint;
		/// <summary>
		/// Aktualny data point v pripade, ze je potrebny.
		/// </summary>
		private RALROVO.SCADA.Shared.Data.DataPoint m_CurrentNewDataPoint;

		/// <summary>
		/// Indikuje ci sa import ma robit do v2 drivera.
		/// </summary>
		private bool m_UseV2Drivers;

		/// <summary>
		/// Database configuration.
		/// </summary>
		private ProjectTorsaRixConfiguration m_ProjectTorsaRixConfig;

		/// <summary>
		/// Two dictionary levels map a pair of types to a ConverterEngineDelegate; the field is
		/// static, so every converter instance shares it.
		/// </summary>
		private static Dictionary<Type, Dictionary<Type, ConverterEngineDelegate>> m_DriverRt2Support;

		#endregion

		#region Methods


		public static Comparison<Tuple<int, Schema>> SchemaOrderComparison2;

		public static Comparison<Tuple<int, TaggableSchemaItem>> SchemaOrderComparison;

		/// <summary>
		/// Importuje objekt analog input
		/// </summary>
		/// <param name="forceNoTransformation"></param>
		private void ImportAnalogInput(bool forceNoTransformation)
		{
			// When forceNoTransformation is true, the || skips HasNoInputTransformation, so the
			// scaling interfaces are not inspected at all.
			bool noNeedForTransformation = forceNoTransformation || HasNoInputTransformation(m_CurrentOldDataPoint);

			// Scaling of LMeas=0, HMeas=100, LReal=0, HReal=100 is an identity, so a
			// SimpleAnalogInput is used; with HReal=200 the values differ and a LinearAnalogInput
			// is used instead.
			if (noNeedForTransformation == true)
			{
				m_CurrentNewDataPoint.Core = new SimpleAnalogInput(m_CurrentNewDataPoint);
			}
			else
			{
				m_CurrentNewDataPoint.Core = new LinearAnalogInput(m_CurrentNewDataPoint);
			}

			// Default properties are created on the new core before any interface values are
			// imported into the point.
			m_CurrentNewDataPoint.Core.CreateDefaultProperties(PropertyTypeSelector.AllProperties);

			// Import value property
			ImportAnalogValueProperty(@"Source", m_CurrentOldDataPoint.GetInterfaceNr(0));
			// Interfaces 1 to 4 hold the measured and real scaling points, so only the linear core
			// receives them.
			if (noNeedForTransformation == false)
			{
				ImportAnalogValueProperty(@"LMeas", m_CurrentOldDataPoint.GetInterfaceNr(1));
				ImportAnalogValueProperty(@"HMeas", m_CurrentOldDataPoint.GetInterfaceNr(2));
				ImportAnalogValueProperty(@"LReal", m_CurrentOldDataPoint.GetInterfaceNr(3));
				ImportAnalogValueProperty(@"HReal", m_CurrentOldDataPoint.GetInterfaceNr(4));
			}
			ImportAnalogValueProperty(@"LAlr", m_CurrentOldDataPoint.GetInterfaceNr(5));
			// The last argument forces the alarm check when limit interfaces 5 and 6 both exist
			// and have the same AlrChk flag; if either is missing it is false.
			AddAlrCheck(@"LAlrAct", m_CurrentOldDataPoint.GetInterfaceNr(5), m_CurrentOldDataPoint.GetInterfaceNr(15),
				m_CurrentOldDataPoint.GetInterfaceNr(5) != null && m_CurrentOldDataPoint.GetInterfaceNr(6) != null && m_CurrentOldDataPoint.GetInterfaceNr(5).AlrChk == m_CurrentOldDataPoint.GetInterfaceNr(6).AlrChk);
			ImportAnalogValueProperty(@"HAlr", m_CurrentOldDataPoint.GetInterfaceNr(6));
			AddAlrCheck(@"HAlrAct", m_CurrentOldDataPoint.GetInterfaceNr(6), m_CurrentOldDataPoint.GetInterfaceNr(15),
				m_CurrentOldDataPoint.GetInterfaceNr(5) != null && m_CurrentOldDataPoint.GetInterfaceNr(6) != null && m_CurrentOldDataPoint.GetInterfaceNr(5).AlrChk == m_CurrentOldDataPoint.GetInterfaceNr(6).AlrChk);
			ImportAnalogValueProperty(@"HystParam", m_CurrentOldDataPoint.GetInterfaceNr(7));

			DpInterface ivalue = null;
			// Interfaces 8 to 14 have no fixed meaning, so each one that exists is copied under
			// its own number as the property name; XmlConvert gives the invariant decimal text,
			// for example "9".
			for (int i = 8; i < 15; ++i)
			{
				if ((ivalue = m_CurrentOldDataPoint.GetInterfaceNr(i)) != null)
				{
					ImportAnyValueProperty(XmlConvert.ToString(ivalue.Number), ivalue);
					ImportAnalogVisualProperties(ivalue, XmlConvert.ToString(ivalue.Number));
				}
			}

			// Interface 15 holds the output value, and its display settings are recorded under the
			// name "Output".
			ImportAnalogValueProperty(@"Output", m_CurrentOldDataPoint.GetInterfaceNr(15));
			ImportAnalogVisualProperties(m_CurrentOldDataPoint.GetInterfaceNr(15), @"Output");
		}

		/// <summary>
		/// Only analog interfaces carry a decimal count, so the as-cast turns a null or non-analog
		/// interface into a no-op. Each call appends one entry, made of the property name and an
		/// AnalogVisualProperties with the interface's Decimals, to the point's "StdVis_V1"
		/// property, and creates that property on the first call.
		/// </summary>
		internal void ImportAnalogVisualProperties(DpInterface dpInterface, string propertyName)
		{
			DpAnalogInterface member = dpInterface as DpAnalogInterface;
			if (member != null)
			{
				StandardVisualPropertiesValueProperty visualValue;
				// On the first call for the point, a new property holding a single entry is
				// created and added to the point.
				if (m_CurrentNewDataPoint.GetValueProperty(@"StdVis_V1") == null)
				{
					visualValue = new StandardVisualPropertiesValueProperty("StdVis_V1", m_CurrentNewDataPoint);
					StandardVisualPropertiesValue writer = new StandardVisualPropertiesValue()
					{
						Properties = new List<StandardProperties>()
						{
							new StandardProperties()
							{
								PropertyName = propertyName,
								Properties = new List<IStandardVisualProperties>()
								{
									new AnalogVisualProperties(member.Decimals)
								}.ToArray()
							}
						}.ToArray()
					};
					visualValue.SetValue(writer);
					this.m_CurrentNewDataPoint.AddValueProperty(visualValue);
				}
				else
				{
					// Later calls reuse the existing property and either start its entry list or
					// extend it.
					visualValue = m_CurrentNewDataPoint.GetValueProperty(@"StdVis_V1") as StandardVisualPropertiesValueProperty;
					StandardVisualPropertiesValue value = visualValue.GetValue();
					if (value.Properties == null)
					{
						List<StandardProperties> standardProperties = new List<StandardProperties>();
						StandardProperties standardProperty = new StandardProperties()
						{
							PropertyName = propertyName
						};
						standardProperty.Properties = new List<IStandardVisualProperties>()
						{
							new AnalogVisualProperties(member.Decimals)
						}.ToArray();
						standardProperties.Add(standardProperty);
						value.Properties = standardProperties.ToArray();
					}
					else
					{
						// The stored array has a fixed size, so it is copied into a list, the new
						// entry is appended, and a new array is written back.
						List<StandardProperties> standardProperties = new List<StandardProperties>((IEnumerable<StandardProperties>)value.Properties);
						standardProperties.Add(new StandardProperties()
						{
							PropertyName = propertyName,
							Properties = new List<IStandardVisualProperties>()
							{
								new AnalogVisualProperties(member.Decimals)
							}.ToArray()
						});
						value.Properties = standardProperties.ToArray();
					}
					// The changed value is stored back through SetValue so the property keeps the
					// extended entry list.
					visualValue.SetValue(value);
				}
			}
		}

		/// <summary>
		/// Runs only when alarms are enabled and an Alarm object exists. It appends to the same
		/// "StdVis_V1" property used for analog visuals an entry that has no PropertyName and
		/// carries only the alarm's SMS-on flag.
		/// </summary>
		internal void AddAlarmProperties()
		{
			if (this.m_CurrentOldDataPoint.AlarmEnabled && this.m_CurrentOldDataPoint.Alarm != null)
			{
				StandardVisualPropertiesValueProperty visualValue;
				if (this.m_CurrentNewDataPoint.GetValueProperty(@"StdVis_V1") == null)
				{
					visualValue = new StandardVisualPropertiesValueProperty(@"StdVis_V1", this.m_CurrentNewDataPoint);
					StandardVisualPropertiesValue writer = new StandardVisualPropertiesValue()
					{
						Properties = new List<StandardProperties>()
						{
							new StandardProperties()
							{
								Properties = new List<IStandardVisualProperties>()
								{
									new AlarmProperties(this.m_CurrentOldDataPoint.Alarm.SmsMessageOn)
								}.ToArray()
							}
						}.ToArray()
					};
					visualValue.SetValue(writer);
					this.m_CurrentNewDataPoint.AddValueProperty(visualValue);
				}
				else
				{
					visualValue = this.m_CurrentNewDataPoint.GetValueProperty(@"StdVis_V1") as StandardVisualPropertiesValueProperty;
					StandardVisualPropertiesValue value = visualValue.GetValue();
					if (value.Properties == null)
					{
						List<StandardProperties> standardProperties = new List<StandardProperties>();
						StandardProperties standardProperty = new StandardProperties();
						standardProperty.Properties = new List<IStandardVisualProperties>()
						{
							new AlarmProperties(this.m_CurrentOldDataPoint.Alarm.SmsMessageOn)
						}.ToArray();
						standardProperties.Add(standardProperty);
						value.Properties = standardProperties.ToArray();
					}
					else
					{
						List<StandardProperties> standardProperties = new List<StandardProperties>((IEnumerable<StandardProperties>)value.Properties);
						standardProperties.Add(new StandardProperties()
						{
							Properties = new List<IStandardVisualProperties>()
							{
								new AlarmProperties(this.m_CurrentOldDataPoint.Alarm.SmsMessageOn)
							}.ToArray()
						});
						value.Properties = standardProperties.ToArray();
					}
					visualValue.SetValue(value);
				}
			}
		}

		/// <summary>
		/// When the limit interface is null, no property is created. Otherwise the bool property is
		/// set from the limit's own check flag, and also gated by the output's flag when an output
		/// interface exists.
		/// </summary>
		private void AddAlrCheck(string propertyName, DpInterface interf, DpInterface outputInterf, bool forceAlarmCheck)
		{
			if (interf != null)
			{
				BoolValueProperty valueProperty = new BoolValueProperty(propertyName, string.Empty, this.m_CurrentNewDataPoint);
				if (outputInterf != null)
				{
					// Because | binds tighter than &&, this is output.AlrChk && (interf.AlrChk |
					// force). For example, output true, limit false and force true give true,
					// while output false always gives false.
					valueProperty.SetValue(outputInterf.AlrChk && interf.AlrChk | forceAlarmCheck, ValuePropertyAttributes.NowAndGood, false);
				}
				else
				{
					valueProperty.SetValue(interf.AlrChk | forceAlarmCheck, ValuePropertyAttributes.NowAndGood, false);
				}
				this.m_CurrentNewDataPoint.AddValueProperty(valueProperty);
			}
		}

		/// <summary>
		/// Returns true only when interfaces 1 to 4 are all analog and the low and high measured
		/// values equal the low and high real values, which means no scaling is needed. A missing
		/// or non-analog interface, or any exception, gives false, and that selects the linear
		/// core.
		/// </summary>
		private static bool HasNoInputTransformation(DataPoint dp)
		{
			bool noTransformation;
			try
			{
				DpAnalogInterface lowMeasured = dp.GetInterfaceNr(1) as DpAnalogInterface;
				DpAnalogInterface highMeasured = dp.GetInterfaceNr(2) as DpAnalogInterface;
				DpAnalogInterface lowReal = dp.GetInterfaceNr(3) as DpAnalogInterface;
				DpAnalogInterface highReal = dp.GetInterfaceNr(4) as DpAnalogInterface;
				noTransformation = (lowMeasured == null || highMeasured == null || lowReal == null || highReal == null ? false : lowMeasured.Value == lowReal.Value && highMeasured.Value == highReal.Value);
			}
			catch
			{
				noTransformation = false;
			}
			return noTransformation;
		}

		/// <summary>
		/// HasEnergisNodeIdDefined is the left operand, so it always runs once the point has export
		/// history and fills empty through its out parameter. When onlyWithEnergisNodeId is false,
		/// the tag is added even if no node id was found.
		/// </summary>
		private void CheckAndSetEnergisExport(bool onlyWithEnergisNodeId)
		{
			string empty = string.Empty;
			if (this.m_CurrentOldDataPoint.HasExportHistory && (ScadaDataConverter.HasEnergisNodeIdDefined(this.m_CurrentOldDataPoint, out empty) || !onlyWithEnergisNodeId))
			{
				// The single string tag "energis_node_id" carries the value returned through the
				// out parameter and is stored in the "Tags_V1" property.
				TagValueProperty property = new TagValueProperty(@"Tags_V1", "", this.m_CurrentNewDataPoint);
				property.SetValue(new TagTupleCollection()
				{
					TagTuples = new List<TagTuple>()
					{
						new TagTuple(TagValueType.StringTag, @"energis_node_id", empty)
					}.ToArray()
				}, ValuePropertyAttributes.NowAndGood, false);
				this.m_CurrentNewDataPoint.AddValueProperty(property);
			}
		}

		/// <summary>
		/// Importuje data point analog output
		/// </summary>
		/// <param name="forceNoTransformation"></param>
		/// <param name="forceCymerexDbDriver"></param>
		private void ImportAnalogOutput(bool forceNoTransformation, bool forceCymerexDbDriver)
		{
			// The simple or linear core is chosen the same way as for analog inputs.
			bool noNeedForTransformation = forceNoTransformation || HasNoInputTransformation(m_CurrentOldDataPoint);
			Nullable<double> minValue = null;
			Nullable<double> maxValue = null;

			if (noNeedForTransformation == true)
			{
				m_CurrentNewDataPoint.Core = new SimpleAnalogOutput(m_CurrentNewDataPoint);
			}
			else
			{
				m_CurrentNewDataPoint.Core = new LinearAnalogOutput(m_CurrentNewDataPoint);
			}

			m_CurrentNewDataPoint.Core.CreateDefaultProperties(PropertyTypeSelector.AllProperties);

			// Import value property
			ImportAnalogValueProperty(@"Source", m_CurrentOldDataPoint.GetInterfaceNr(0));
			if (noNeedForTransformation == false)
			{
				ImportAnalogValueProperty(@"LMeas", m_CurrentOldDataPoint.GetInterfaceNr(1));
				ImportAnalogValueProperty(@"HMeas", m_CurrentOldDataPoint.GetInterfaceNr(2));
				ImportAnalogValueProperty(@"LReal", m_CurrentOldDataPoint.GetInterfaceNr(3));
				ImportAnalogValueProperty(@"HReal", m_CurrentOldDataPoint.GetInterfaceNr(4));
			}
			ImportAnalogValueProperty(@"Output", m_CurrentOldDataPoint.GetInterfaceNr(15));
			ImportAnalogVisualProperties(m_CurrentOldDataPoint.GetInterfaceNr(15), @"Output");

			List<DpButtonInterface> actions = new List<DpButtonInterface>();
			DpInterface innerInterface = null;
			DpButtonInterface buttonInterface;
			DpAnalogInterface analogInterface;

			// Interfaces 1 to 14 are scanned in order. A button with an action is queued for
			// ImportActions, and an analog interface described as "min" or "max"
			// (case-insensitive) becomes Min or Max. Any other interface is copied by number only
			// when its index is above 8, so an unmatched interface 1 to 8 is skipped.
			for (int i = 1; i <= 14; ++i)
			{
				if ((buttonInterface = m_CurrentOldDataPoint.GetInterfaceNr(i) as DpButtonInterface) != null && buttonInterface.ButtonAction != null)
				{
					actions.Add(buttonInterface);
					continue;
				}
				else
				{
					if ((analogInterface = m_CurrentOldDataPoint.GetInterfaceNr(i) as DpAnalogInterface) != null)
					{
						if (analogInterface.Description.ToLower() == @"min")
						{
							minValue = analogInterface.Value;
							ImportAnalogValueProperty(@"Min", analogInterface);
							continue;
						}
						else if (analogInterface.Description.ToLower() == @"max")
						{
							maxValue = analogInterface.Value;
							ImportAnalogValueProperty(@"Max", analogInterface);
							continue;
						}
					}

					if (i > 8)
					{
						if ((innerInterface = m_CurrentOldDataPoint.GetInterfaceNr(i)) != null)
						{
							ImportAnyValueProperty(XmlConvert.ToString(innerInterface.Number), innerInterface);
							ImportAnalogVisualProperties(innerInterface, XmlConvert.ToString(innerInterface.Number));
						}
					}
				}
			}

			// The nullable comparison treats a missing bound as different. Min=0 and Max=100 give
			// CheckMin true, Min=5 with no Max gives true, and Min=Max=5 gives false for both
			// checks.
			if (minValue.HasValue == true)
			{
				BoolValueProperty checkMinVp = new BoolValueProperty(@"CheckMin", string.Empty, m_CurrentNewDataPoint);
				checkMinVp.SetValue(minValue != maxValue, ValuePropertyAttributes.NowAndGood, false);
				m_CurrentNewDataPoint.AddValueProperty(checkMinVp);
			}

			if (maxValue.HasValue == true)
			{
				BoolValueProperty checkMaxVp = new BoolValueProperty(@"CheckMax", string.Empty, m_CurrentNewDataPoint);
				checkMaxVp.SetValue(maxValue != minValue, ValuePropertyAttributes.NowAndGood, false);
				m_CurrentNewDataPoint.AddValueProperty(checkMaxVp);
			}

			// Actions are added after all value properties, because the Inc/Dec actions reference
			// the "Output" property and create their own step properties.
			ImportActions(actions);
		}

		/// <summary>
		/// Each queued button becomes an action property according to its action class. A button
		/// whose class is not handled, or an INC_DEC button numbered other than 9 or 10, produces
		/// none and is skipped.
		/// </summary>
		private void ImportActions(List<DpButtonInterface> buttonInterfaces)
		{
			foreach (DpButtonInterface dpButtonInterface in buttonInterfaces)
			{
				DPActionProperty actionProperty = null;
				switch (dpButtonInterface.ButtonAction.ButtonActionClass)
				{
					case DpButtonAction.BUTTON_ACTION.INC_DEC:
						// Button 9 decrements using the step in interface 5, and button 10
						// increments using the step in interface 6; both act on "Output".
						if (dpButtonInterface.Number == 9)
						{
							this.ImportAnalogValueProperty("Dec", this.m_CurrentOldDataPoint.GetInterfaceNr(5));
							actionProperty = new IncDecActionProperty(dpButtonInterface.Title, "Dec", "Output", this.m_CurrentNewDataPoint);
						}
						if (dpButtonInterface.Number == 10)
						{
							this.ImportAnalogValueProperty("Inc", this.m_CurrentOldDataPoint.GetInterfaceNr(6));
							actionProperty = new IncDecActionProperty(dpButtonInterface.Title, "Inc", "Output", this.m_CurrentNewDataPoint);
						}
						break;
					case DpButtonAction.BUTTON_ACTION.INIT:
						{
							DpInitButtonAction action = dpButtonInterface.ButtonAction as DpInitButtonAction;
							// Only a title that is exactly "INIT" (case-sensitive) makes the
							// action use the default value as its initial value.
							bool useDefValToInitValue = dpButtonInterface.Title == "INIT";
							actionProperty = new AnalogValueInitActionProperty(dpButtonInterface.Title, "Output", useDefValToInitValue, action.Value, this.m_CurrentNewDataPoint);
							break;
						}
					case DpButtonAction.BUTTON_ACTION.USER:
						{
							DpUserButtonAction userAction = dpButtonInterface.ButtonAction as DpUserButtonAction;
							actionProperty = new UserScriptActionProperty(dpButtonInterface.Title, userAction.Source, this.m_CurrentNewDataPoint);
							break;
						}
				}
				if (actionProperty != null)
				{
					// The old point's button number is mapped to the new action property before
					// the property is added to the point.
					this.m_DpTracker.AddInterfaceMapping(this.m_CurrentOldDataPoint, dpButtonInterface.Number, actionProperty);
					this.m_CurrentNewDataPoint.AddActionProperty(actionProperty);
				}
			}
		}

		#endregion


		/// <summary>
		/// Creates only the tracker collection; m_Client stays null on this path.
		/// </summary>
		internal ScadaDataConverter()
		{
			this.m_DpTrackers = new DataPointTrackers();
		}

		/// <summary>
		/// Chains to the internal constructor for the trackers, then creates the Vision proxy
		/// client for the given host and port.
		/// </summary>
		public ScadaDataConverter(string host, int port) : this()
		{
			this.m_Client = new VisionProxyClient(host, port);
		}

		/// <summary>
		/// Deserializes each *.chart file in a fixed folder as a ChartTemplate root element and
		/// creates a Chart with the template's id and name. It adds each chart to the project and
		/// to one group, then writes the whole set as a chart configuration file in the same
		/// folder.
		/// </summary>
		public void ChartTemplateDemo()
		{
			ProjectCharts projectChart = new ProjectCharts();
			projectChart.AddChartGroup(new TaggableGroup<TaggableChartItem>("chartTemplate_group"));
			string[] files = Directory.GetFiles(@"c:\help\rc_export\", @"*.chart");
			for (int i = 0; i < files.Length; i++)
			{
				string file = files[i];
				ChartTemplate chartTemplate = new RalrovoXmlSerializer(file, null).ReadRoot<ChartTemplate>("http://dev.jalmedor.eu/scada/charts", "chartTemplate", null);
				SerializationParameters serializationParameter = new SerializationParameters();
				serializationParameter.SetData("SerializeSchemaGadgets", true);
				RALROVO.SCADA.Shared.History.Chart.Chart chart = new RALROVO.SCADA.Shared.History.Chart.Chart(chartTemplate.Id, chartTemplate.Name);
				projectChart.AddChart(chart);
				// Index 0 is the "chartTemplate_group" added above, the only group in this
				// ProjectCharts.
				projectChart.ChartGroups[0].Add(new TaggableChartItem(chart));
			}
			(new RalrovoXmlSerializer("c:\\help\\rc_export\\charts.config", null)).WriteRoot("http://dev.jalmedor.eu/scada/charts", "chartConfig", projectChart);
		}

		public void ImportFromFiles(ScadaConverterParameters parameters)
		{
		}
	}
}
