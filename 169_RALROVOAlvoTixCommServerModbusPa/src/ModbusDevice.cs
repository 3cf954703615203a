/*
 * Represents one Modbus server on one channel with two fixed-size address areas: coils and
 * discrete inputs share one area, while holding and input registers share the other. Configuration
 * arrives one variableMapping XML node at a time through AddMappingBlock. It picks the area from
 * the type attribute, turns the one-based address into an index, registers the variable with the
 * connections manager and attaches an optional linear transformation read from the node's
 * children.
 */
using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;

namespace RALROVO.AlvoTix.CommServer.ModbusParser
{
    public class ModbusDevice
    {
        /// <summary>
        /// Slot count of each area, so valid indexes run 0..2047.
        /// </summary>
        internal const int ELEMENTS_COUNT = 2048;
        
        private int m_Channel;
        private int m_ServerAddress;

        private AddressArea m_InputsAndCoils;
        private AddressArea m_Registers;

        public int Channel
        {
            get
            {
                return m_Channel;
            }
        }
        public int ServerAddress
        {
            get
            {
                return m_ServerAddress;
            }
        }
        public AddressArea InputsAndCoils
        {
            get
            {
                return m_InputsAndCoils;
            }
            set
            {
                m_InputsAndCoils = value;
            }
        }
        public AddressArea Registers
        {
            get
            {
                return m_Registers;
            }
            set
            {
                m_Registers = value;
            }
        }

        /// <summary>
        /// Both areas are allocated here, so they are non-null unless replaced through the setters.
        /// </summary>
        public ModbusDevice(int channel, int serverAddress)
        {
            m_Channel = channel;
            m_ServerAddress = serverAddress;
            m_InputsAndCoils = new AddressArea(ELEMENTS_COUNT);
            m_Registers = new AddressArea(ELEMENTS_COUNT);
        }

        public void AddMappingBlock(XmlNode variableMappingNode, ConnectionsManager connectionsManager)
        {
            string type = Auxiliary.StringFromXMLAttribute(variableMappingNode.Attributes["type"]);
            string vId  = Auxiliary.StringFromXMLAttribute(variableMappingNode.Attributes["vId", "http://dev.jalmedor.net/xml/esgid"]);
            // Address text that is not an integer makes XmlConvert.ToInt32 throw, and the
            // exception propagates out of AddMappingBlock.
            int address = XmlConvert.ToInt32(Auxiliary.StringFromXMLAttribute(variableMappingNode.Attributes["address"]));
           
            address--; //MODBUS objects are indexed from one => So we shall shift them to indexing from 0

            // Any type other than Input or Coil, including an empty or unknown one, maps into the
            // register area; a coil and an input at the same address share one slot.
            AddressArea area = (type == "Input" || type == "Coil") ? m_InputsAndCoils : m_Registers;


            //create a variable properties object and register the variable
            ValueProperties valueProperties = new ValueProperties(vId, TimeSpan.FromSeconds(60));
            // Without a manager the variable is not registered, and the mapping built below also
            // gets no connection.
            if (connectionsManager != null)
            {
                connectionsManager.RegisterVariable(valueProperties);
            }

            // null when no linear transformation is configured, in which case values pass through
            // unchanged.
            ModbusTransformation transformation = LoadValueTransformation(variableMappingNode);           
            //create associatedVariableProperties
            AssociatedVariableProperties properties = new AssociatedVariableProperties(vId, address, connectionsManager, transformation);
            area.AddAssociatedVariableProperties(properties);
        }

        /// <summary>
        /// Returns on the first transformation child whose type is linear; transformation children
        /// of other types are skipped and the search continues. k defaults to 1 and q to 0, a k or
        /// q whose text does not parse keeps its default, and if several k nodes parse, the last
        /// one wins. Example: a k child with text 10 and no q child gives k=10, q=0.
        /// </summary>
        static ModbusTransformation LoadValueTransformation(XmlNode variableNode)
        {
            foreach (XmlNode node in variableNode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "transformation":
                        {
                            string transformationType = Auxiliary.StringFromXMLAttribute(node.Attributes["type"]);

                            if (transformationType == "linear")
                            {
                                double k = 1, q = 0;

                                //find k and q values
                                foreach (XmlNode kvNode in node.ChildNodes)
                                {
                                    if (kvNode.LocalName == "k")
                                    {
                                        try
                                        {
                                            k = XmlConvert.ToDouble(kvNode.InnerText);

                                        }
                                        catch
                                        {
                                        }
                                    }
                                    if (kvNode.LocalName == "q")
                                    {
                                        try
                                        {
                                            q = XmlConvert.ToDouble(kvNode.InnerText);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }

                                return new ModbusLinearTransformation(k, q);
                            }

                            break;
                        }
                }
            }

            // No usable transformation; AddressArea treats null as passing the value through
            // unchanged.
            return null;
        }
    }
}
