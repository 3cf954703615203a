/*
 * Holds one sensor transformation read from XML: a name, a sensor id, a device-specific range
 * number and a resistance-to-temperature table stored in a LinearInterpolation. The XML
 * constructor reads the name and id attributes, derives the range number from the device type and
 * sensor id, and then loads points from the first resistanceDependencyTable child. The second
 * constructor takes all four values ready-made. Fields are assigned only in the constructors and
 * are exposed through get-only properties.
 */
using System.Windows.Forms;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    /// <summary>
    /// Trieda obaluje interfejs na prevodny vztah a large & bulky
    /// data enkapuluje IO zariadenie.
    /// </summary>
    class TransformationNodeWrapper
    {
        /// <summary>
        /// Display name taken from the "name" attribute; ToString returns it.
        /// </summary>
        string m_name;
        // zariadenie pre ktore je platny prevodny vztah
        // MXIO, MCIO atp
        int m_device_box_range_id;
        // identifikator senzora pre ktory je transformacny vztah platny
        string m_sensor_id;
        // data samotneho pre prevodny vztah
        LinearInterpolation m_linear_interpolation;
        #region Public interface
        public string Name
        {
            get { return m_name; }
        }
        public string SensorID
        {
            get { return m_sensor_id; }
        }
        /// <summary>
        /// Exposes the range number derived in the XML constructor, or the one passed to the other
        /// constructor.
        /// </summary>
        public int MeasurementRange
        {
            get { return m_device_box_range_id; }
        }
        public LinearInterpolation LinearInterpolationTransform
        {
            get { return m_linear_interpolation; }
        }
		#endregion
        public TransformationNodeWrapper(XmlNode node, DeviceType device_type)
        {
            // The node must carry both "name" and "id" attributes; a missing one gives a null
            // attribute, and reading its Value throws.
            m_name = (string)node.Attributes["name"].Value;
            m_sensor_id = (string)node.Attributes["id"].Value;
            // This default covers device types that none of the blocks below handle.
            m_device_box_range_id = 0;
            // The device-type checks exclude each other, so at most one switch runs. For example,
            // "Pt100_3850" gives 1 on MCIO but 3 on MCIO2.
            if (device_type == DeviceType.MCIO)
            {
                switch (m_sensor_id)  
                {
                    case "Pt100_3850":
                        m_device_box_range_id = 1;
                        break;
                    case "Pt1000_3850":
                    case "Pt500_3850":
                    case "Ni1000_5000":
                    case "Ni1000_6180":
                        m_device_box_range_id = 3;
                        break;
                    case "Pt1000_3850_ht":
                    case "Ni1000_5000_ht":
                    case "Ni1000_6180_ht":
                    case "Staefa_T1":
                        m_device_box_range_id = 4;
                        break;
                    default:
                        m_device_box_range_id = 0;
                        break;
                }
            }
            // Differs from MCIO only in the first and third groups: 3 instead of 1, and 5 instead
            // of 4.
            if (device_type == DeviceType.MCIO2)
            {
                switch (m_sensor_id)
                {
                    case "Pt100_3850":
                        m_device_box_range_id = 3;
                        break;
                    case "Pt1000_3850":
                    case "Pt500_3850":
                    case "Ni1000_5000":
                    case "Ni1000_6180":
                        m_device_box_range_id = 3;
                        break;
                    case "Pt1000_3850_ht":
                    case "Ni1000_5000_ht":
                    case "Ni1000_6180_ht":
                    case "Staefa_T1":
                        m_device_box_range_id = 5;
                        break;
                    default:
                        m_device_box_range_id = 0;
                        break;
                }
            }
            // The same mapping as MCIO2, except that an unlisted sensor id gets 2 instead of 0.
            if (device_type == DeviceType.MMIO || device_type == DeviceType.MXIO)
            {
                switch (m_sensor_id)
                {
                    case "Pt100_3850":
                        m_device_box_range_id = 3;
                        break;
                    case "Pt1000_3850":
                    case "Pt500_3850":
                    case "Ni1000_5000":
                    case "Ni1000_6180":
                        m_device_box_range_id = 3;
                        break;
                    case "Pt1000_3850_ht":
                    case "Ni1000_5000_ht":
                    case "Ni1000_6180_ht":
                    case "Staefa_T1":
                        m_device_box_range_id = 5;
                        break;
                    default:
                        m_device_box_range_id = 2;
                        break;
                }
            }
            // There is no default case, so an unlisted sensor id keeps the 0 set above.
            if (device_type == DeviceType.M560)
            {
                switch (m_sensor_id)
                {
                    case "Pt100_3850":
                        m_device_box_range_id = 3;
                        break;
                    case "Pt1000_3850":
                    case "Pt500_3850":
                    case "Ni1000_5000":
                    case "Ni1000_6180":
                        m_device_box_range_id = 3;
                        break;
                    case "Pt1000_3850_ht":
                    case "Ni1000_5000_ht":
                    case "Ni1000_6180_ht":
                    case "Staefa_T1":
                        m_device_box_range_id = 5;
                        break;
                }
            }
            // Every listed sensor id maps to 3, and an unlisted one keeps 0.
            if (device_type == DeviceType.MLIO)
            {
                switch (m_sensor_id)
                {
                    case "Pt100_3850": 
                    case "Pt1000_3850": 
                    case "Pt500_3850": 
                    case "Ni1000_5000": 
                    case "Ni1000_6180": 
                        m_device_box_range_id = 3;
                        break;
                    case "Pt1000_3850_ht":
                    case "Ni1000_5000_ht":
                    case "Ni1000_6180_ht":
                    case "Staefa_T1":
                        m_device_box_range_id = 3;
                        break;
                }
            }
            // The object is created even when no table follows, so this constructor never leaves
            // the property null.
            m_linear_interpolation = new LinearInterpolation();
            foreach (XmlNode child in node.ChildNodes)
            {
                // The match uses LocalName, so a namespace prefix on the element does not matter.
                if (child.LocalName == "resistanceDependencyTable")
                {
                    foreach (XmlNode table_item in child.ChildNodes)
                    {
                        // Each item is parsed on its own. An item missing an attribute or holding
                        // an unparsable number is skipped, and the remaining items still load.
                        try
                        {
                            // XmlConvert uses the XML number format, so "100.5" parses and "100,5"
                            // fails. Resistance is passed as the first value of the point and
                            // temperature as the second.
                            double resistance = XmlConvert.ToDouble(table_item.Attributes["resistance"].Value);
                            double temperature = XmlConvert.ToDouble(table_item.Attributes["temperature"].Value);
                            m_linear_interpolation.AddPoint(new InterpolationPoint(resistance, temperature));
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                    // Only the first table is read; any later resistanceDependencyTable children
                    // are ignored.
                    break;
                }
            }
        }
        /// <summary>
        /// No sensor-to-range mapping runs here, and the range id is stored exactly as given.
        /// </summary>
        public TransformationNodeWrapper(string name, string sensor_id, int device_box_range_id, LinearInterpolation linear_interpolation_transform)
        {
            m_name = name;
            m_sensor_id = sensor_id;
            m_device_box_range_id = device_box_range_id;
            m_linear_interpolation = linear_interpolation_transform;
        }
        /// <summary>
        /// Returns the name, so the object shows its name wherever its ToString is used as text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

    } // TransformationNodeWrapper
}
