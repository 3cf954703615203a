/*
 * Registers view types, an object-array view key generator and network channel helper factories
 * when Initialize runs, and exposes a solution validator task and two themes as MEF exports.
 * Initialize first fills the serializer's abstract object identification table, then maps view
 * names and keys to view types, then adds one factory per channel section type to
 * SetupImageNetHelpers.ChannelGeneratorFactories. The exported fields are not touched by
 * Initialize; composition reads them.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.ModbusServerEditor;
using RALROVO.SharkPLC.IDE.Views.PortMonitor;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using RALROVO.Core.Extensions;
using Console = System.Console;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	class Module : IModule
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Initialize()
		{
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            // The editor and default views share one key built from the Modbus server protocol
            // key's name and differ only in view name.
            ViewsManager.RegisterView<Item, ModbusServerEditor>("editor", $"hw.server.device_{ModbusServerModel.ModbusServerProtocol.Key.Name}");
			ViewsManager.RegisterView<Item, SolutionServerDeviceView>("default", $"hw.server.device_{ModbusServerModel.ModbusServerProtocol.Key.Name}");
			ViewsManager.RegisterView<PortMonitorTabBase, PortMonitorModbus>(PortMonitorModbus.ViewKey);

			// Arrays are keyed by their first element: an array whose first element is an Item
			// with TypeId "device" yields "Array_device", while a null array yields
			// "System.Object[]" and a non-empty array not starting with an Item yields its runtime
			// type name.
			ViewsManager.RegisterKeyGenerator<object[]>(x => x == null || x.Length == 0 || x[0] is not Item item ? (x?.GetType() ?? typeof(object[])).ToString() : $"Array_{item.TypeId}");
			// These keys match only arrays whose first Item has TypeId device or datapoint, and
			// each key gets both a Modbus and a Piranha editor under separate view names.
			ViewsManager.RegisterView<object[], CaldelioModbusEditor>("AssignableProperties_Modbus", "Array_device");
			ViewsManager.RegisterView<object[], CaldelioModbusEditor>("AssignableProperties_Modbus", "Array_datapoint");
			ViewsManager.RegisterView<object[], CaldelioPiranhaEditor>("AssignableProperties_Piranha", "Array_device");
			ViewsManager.RegisterView<object[], CaldelioPiranhaEditor>("AssignableProperties_Piranha", "Array_datapoint");

            // Each factory is keyed by a section type and returns null when handed a section of
            // another type. The endpoints are projected twice in the same order, so
            // DriverSections[i] and DriversChannelId[i] describe the same endpoint; three
            // endpoints give two three-entry arrays.
            SetupImageNetHelpers.ChannelGeneratorFactories.Add(typeof(TcpChannelSection), integrationChannel =>
			{
				if (integrationChannel is TcpChannelSection tcpChannel)
				{
					return new NetChannelHelper()
					{
						ChannelId = integrationChannel.ChannelId,
						DriverSections = tcpChannel.EndPoints.Select(x => x.DriverSection).ToArray(),
						DriversChannelId = tcpChannel.EndPoints.Select(x => x.ChannelId).ToArray()
					};
				}
				return null;
			});

			// Same pairing as the TCP factory, applied to the UDP section's endpoints.
			SetupImageNetHelpers.ChannelGeneratorFactories.Add(typeof(UdpChannelSection), integrationChannel =>
			{
				if (integrationChannel is UdpChannelSection udpChannel)
				{
					return new NetChannelHelper()
					{
						ChannelId = integrationChannel.ChannelId,
						DriverSections = udpChannel.EndPoints.Select(x => x.DriverSection).ToArray(),
						DriversChannelId = udpChannel.EndPoints.Select(x => x.ChannelId).ToArray()
					};
				}
				return null;
			});
			// A serial section has no endpoint list, so the helper gets one-element arrays holding
			// the section's own DriverSection and ChannelId.
			SetupImageNetHelpers.ChannelGeneratorFactories.Add(typeof(SerialChannelSection), integrationChannel =>
			{
				if (integrationChannel is SerialChannelSection serialChannel)
				{
					return new NetChannelHelper()
					{
						ChannelId = integrationChannel.ChannelId,
						DriverSections = new[] { serialChannel.DriverSection },
						DriversChannelId = new[] { serialChannel.ChannelId }
					};
				}
				return null;
			});
        }

		#region Rule
		/// <summary>
		/// Built once by Create when the class is initialized and exported under the name given in
		/// the attribute.
		/// </summary>
		[SolutionValidatorExport("ModbusTelegramDurationRefactorFix")]
		private static SolutionValidatorTask ModbusTelegramDurationRefactorTask = ModbusTelegramDurationRefactorFix.Create();
		#endregion

		/// <summary>
		/// MEF exports the value of this instance field when the part is composed; each theme pairs
		/// a relative URI to its XAML resource with the name passed as the second argument.
		/// </summary>
		[Export]
		Infrastructure.Theme lightTheme = new Infrastructure.Theme(
			new Uri("Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative), "Light");

		[Export]
		Infrastructure.Theme darkTheme = new Infrastructure.Theme(
			new Uri("Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative), "Dark");

	}
}
