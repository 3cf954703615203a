/*
 * Read-only holder pairing a device tool with its connected variables. Both are stored once by the
 * constructor and exposed only through getters. They are typed as Object, so callers must cast
 * them to use them.
 */
using System;

namespace RALROVO.EvaluationEngine.FBD.Platforms
{
    public class DeviceToolAndConnectedVariables
    {
        private Object m_device_tool;
        private Object m_connected_variables; //in hash table

        public Object DeviceTool
        {
            get
            {
                return m_device_tool;
            }
        }
        public Object ConnectedVariables
        {
            get
            {
                return m_connected_variables;
            }
        }

        /// <summary>
        /// Stores both references exactly as given, with no checks.
        /// </summary>
        public DeviceToolAndConnectedVariables(Object device_tool, Object connected_variables)
        {
            m_device_tool = device_tool;
            m_connected_variables = connected_variables;
        }
    }
}
