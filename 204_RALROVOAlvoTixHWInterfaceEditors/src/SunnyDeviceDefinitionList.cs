/*
 * Holds device definitions that are loaded once, when the type is first used. They come from an
 * XML file next to the executing assembly, or from the embedded resource if that file can't be
 * opened or parsed. The static constructor fills one shared instance. GetDeviceDefinition,
 * GetWebBoxVariables and GetAvailablePlantDevices all read from that instance, so every caller
 * sees the same data. Load and Save use XmlSerializer over the public arrays of the three
 * serializable structs.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SunnyWebBox;

namespace RALROVO.AlvoTix.HW.Interface.Editors.SunnyWebBox
{
    [Serializable()]
    public struct DeviceDefinitions
    {
        /// <summary>
        /// The static constructor is the only code that assigns this. If both loads throw, no
        /// assignment completes, so its arrays stay at their default of null.
        /// </summary>
        static readonly DeviceDefinitions m_DeviceDefinitions;
        /// <summary>
        /// Set when the local file fails, even if the embedded resource then loads. The message
        /// holds that exception's text.
        /// </summary>
        internal static bool DefinitionFileError = false;
        internal static string DefinitionFileErrorMessage = null;

        public DeviceVariable[] WebBoxVariables;
        public DeviceDefinition[] Devices;

        static DeviceDefinitions()
        {
            try
            {
                try
                {
                    //try to find a local file
                    string local_directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    using (FileStream fs = new FileStream(Path.Combine(local_directory, "SmaDevices.xml"), FileMode.Open, FileAccess.Read))
                    {
                        m_DeviceDefinitions = DeviceDefinitions.Load(fs);
                    }
                }
                catch (Exception ex)
                {
                    DefinitionFileError = true;
                    DefinitionFileErrorMessage = ex.Message;
                    // resort to using the built-in resource
                    using (Stream stm = Assembly.GetExecutingAssembly().GetManifestResourceStream("RALROVO.AlvoTix.HW.Interface.Editors.SunnyWebBox.Resources.SmaDevices.xml"))
                    {
                        // If the resource name is not found the stream is null, XmlReader.Create
                        // throws, and the outer catch handles it.
                        m_DeviceDefinitions = DeviceDefinitions.Load(stm);
                    }
                }
            }
            catch
            {
                // Reached only when the embedded resource also fails. With Devices null,
                // GetDeviceDefinition reports every key as unknown.
                m_DeviceDefinitions.Devices = null;
            }
        }

        public static DeviceDefinition GetDeviceDefinition(string deviceKey, out bool isKnownDevice)
        {
            string deviceType;

            // Example: "SB3000:12" gives pos 6 and type "SB3000". A key with no colon, or one
            // starting with a colon such as ":12", is used whole.
            int pos = deviceKey.IndexOf(':');
            if (pos > 0)
            {
                deviceType = deviceKey.Substring(0, pos);
            }
            else
            {
                deviceType = deviceKey;
            }

            if (m_DeviceDefinitions.Devices != null)
            {
                // This is a linear search, so if the XML holds duplicate types, the first entry
                // wins.
                for (int i = 0; i < m_DeviceDefinitions.Devices.Length; i++)
                {
                    if (m_DeviceDefinitions.Devices[i].DeviceType == deviceType)
                    {
                        isKnownDevice = true;
                        return m_DeviceDefinitions.Devices[i];
                    }
                }
            }

            isKnownDevice = false;
            // For an unknown type this is a default struct with null DeviceType and Variables, so
            // callers must check isKnownDevice.
            return new DeviceDefinition();
        }

        public static DeviceDefinitions Load(Stream stream)
        {
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(DeviceDefinitions));
            XmlReaderSettings settings = new XmlReaderSettings();
            // A document containing a DTD throws XmlException instead of being processed. With a
            // null resolver, no external resources are fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                return (DeviceDefinitions)x.Deserialize(reader);
            }
        }

        public void Save(Stream stream)
        {
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(DeviceDefinitions));
            // Save uses the same serializer type as Load, so its output can be read back by Load.
            x.Serialize(stream, this);
        }

        internal static DeviceVariable[] GetWebBoxVariables()
        {
            // The shared array is returned itself, not copied, so edits by a caller change what
            // every later caller sees. It is null if loading failed.
            return m_DeviceDefinitions.WebBoxVariables;
        }

        internal static DeviceDefinition[] GetAvailablePlantDevices()
        {
            return m_DeviceDefinitions.Devices;
        }
    }

    [Serializable()]
    public struct DeviceDefinition
    {
        public string DeviceType;
        public Guid DeviceToolGuid;
        public DeviceVariable[] Variables;

        public override string ToString()
        {
            return DeviceType;
        }
    }

    [Serializable()]
    public struct DeviceVariable
    {
        public VariableType Type;
        public string Meta;
        public string UserFriendlyName;
        public NoValueAction NoValueAction;
        #region editing info
        public string Unit;
        public double KTransform;
        public double QTransform;
        #endregion

        public override string ToString()
        {
            // Example: Meta "Pac", Unit "W" and a Type of X give "Pac [W] [X]".
            return String.Format("{0} [{1}] [{2}]", 
                Meta, 
                Unit, 
                Type
                );
        }
    }
}
