/*
 * Holds one PlatformIO device's initialization settings, optional driver extension and register
 * presets; PlatformIOSection writes and reads these per device address, and PlatformIOGroupAddress
 * keeps one per group for its register presets.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PlatformIODeviceConfiguration
    {
        //////////////////////////////fields///////////////////////////////////
        //
        //
        private IImageDeviceExtension m_DriverExtension;
        /// <summary>
        /// Starts at zero; PlatformIOSection stores it as whole milliseconds in a UInt16.
        /// </summary>
        private TimeSpan m_InitializationDelay = TimeSpan.FromSeconds(0);
        private DeviceInitializationType m_InitializationMode;
        private bool m_NonRegisteredDevice;
        /// <summary>
        /// A list of pairs rather than a dictionary, so the same register may appear more than
        /// once, and entries keep the order they were added, which is the order they are written.
        /// </summary>
        private List<KeyValuePair<ushort, byte[]>> m_RegistersContent = new List<KeyValuePair<ushort, byte[]>>();


        /////////////////////////////////////////////////////////////////////
        //
        //
        public IImageDeviceExtension DriverExtension
        {
            // PlatformIOSection writes a null extension as a single zero byte.
            get
            {
                return m_DriverExtension;
            }
            set
            {
                m_DriverExtension = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public TimeSpan InitializationDelay
        {
            get
            {
                return m_InitializationDelay;
            }
            set
            {
                m_InitializationDelay = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public DeviceInitializationType InitializationMode
        {
            get
            {
                return m_InitializationMode;
            }
            set
            {
                m_InitializationMode = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public bool NonRegisteredDevice
        {
            get
            {
                return m_NonRegisteredDevice;
            }
            set
            {
                m_NonRegisteredDevice = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public List<KeyValuePair<ushort, byte[]>> RegistersContent
        {
            // Has no setter, and the list is created with the object, so it is never null; callers
            // add entries in place.
            get
            {
                return m_RegistersContent;
            }
        }
    }
}
