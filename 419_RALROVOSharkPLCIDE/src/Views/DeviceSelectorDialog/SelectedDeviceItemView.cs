/*
 * Holds a device's name, version prototype and wrapped device object for display in the device
 * selector. Every instance shows the same icon, which is loaded once through BitmapCache.
 */
using System.Windows.Media.Imaging;

using RALROVO.Controls.Wpf;

using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Views.DeviceSelectorDialog
{
	public class SelectedDeviceItemView
	{
		public string Name
		{
			get;
			set;
		}

		public CodeVersion VersionPrototype
		{
			get;
			set;
		}

		public object WrappedDevice
		{
			get;
			set;
		}

		public BitmapSource Image
		{
			get
			{
				return m_DeviceImage;
			}
		}

		/// <summary>
		/// This field is static, so Image returns one shared bitmap for all items. It is fetched
		/// from a pack URI when the type is first initialized.
		/// </summary>
		private static BitmapSource m_DeviceImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/device_16_enabled.png");

		public SelectedDeviceItemView(string name, CodeVersion versionPrototype, object wrappedDevice)
		{
			Name = name;
			VersionPrototype = versionPrototype;
			WrappedDevice = wrappedDevice;
		}
	}
}
