/*
 * Discovers every type implementing IDeviceTool in the *.dll files under the given folder, creates
 * one instance of each, and expands it into its dynamic tools. Each tool is wrapped in a
 * DeviceToolInfo and stored once at construction, and enumerating the object yields those wrappers
 * in load order.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using RALROVO.AlvoTix.HW.Interface.Editors;

namespace RALROVO.AlvoTix.IDE.HWAccess
{
	public class DeviceToolsManipulation : System.Collections.IEnumerable
	{
		private string m_dll_path;
		private ArrayList m_device_tools;
		public DeviceToolsManipulation(string dll_path)
		{
			m_device_tools = new ArrayList();
			m_dll_path = dll_path;

			PluginAssemblyInfo[] plugins = Plugins.LoadTypesImplementingTypes(typeof(IDeviceTool), m_dll_path, "*.dll");

			foreach (PluginAssemblyInfo plugin_info in plugins)
			{
				// Any exception while creating or expanding a plugin is swallowed, so that plugin
				// adds no tools and loading continues.
				try
				{
					IDeviceTool device_tool = Activator.CreateInstance(plugin_info.ImplementingType) as IDeviceTool;
					if (device_tool != null)
					{
						IDeviceTool[] dynamic_tools = device_tool.CreateDynamicTools();
						// A null result means the instance itself is the only tool, while an empty
						// array adds nothing.
						if (dynamic_tools == null)
							dynamic_tools = new IDeviceTool[] { device_tool };

						foreach (IDeviceTool dynamic_tool_item in dynamic_tools)
						{
							if (dynamic_tool_item != null)
							{
								DeviceToolInfo device_tool_info = new DeviceToolInfo();
								device_tool_info.DeviceTool = dynamic_tool_item;
								m_device_tools.Add(device_tool_info);
							}
						}
					}
				}
				catch (Exception VarException)
				{}
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_device_tools.GetEnumerator();
		}

		/// <summary>
		/// Enumeration yields this wrapper, not the IDeviceTool itself.
		/// </summary>
		public class DeviceToolInfo
		{
			public IDeviceTool DeviceTool;
		}
	}
}
