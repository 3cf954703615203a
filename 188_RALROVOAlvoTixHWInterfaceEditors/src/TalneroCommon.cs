/*
 * Builds the runtime communication variables for a Talnero device from its variable definitions,
 * then binds them to a node and device. AddVariables fetches the definition items for a device
 * type and, for each item, picks the string, double or 64-bit integer factory from the item's
 * declared variable type. Each factory creates a variable with read access, an empty or zero
 * starting value, a new Guid and a TalneroAddress built from the definition. Node and device ids
 * are not set when a variable is created; SetDeviceVariableAddress fills them in afterwards.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Talnero
{
    internal delegate void ActionOnTextBox(TextBox tb, CommunicationVariable comm_var);

    class TalneroCommon
    {
        public static CommunicationVariable CreateDoubleVariable(TalneroVariableDefinitionItem varDef)
        {
            DoubleCommunicationVariable dcv = new DoubleCommunicationVariable(varDef.Name, varDef.Unit, ValueAccess.Read, 0.0, Guid.NewGuid());
            dcv.KTransform = 1.0;
            dcv.CommunicationParameters = CreateVariableAddress(varDef);

            return dcv;
        }

        public static CommunicationVariable CreateStringVariable(TalneroVariableDefinitionItem varDef)
        {
            StringCommunicationVariable scv = new StringCommunicationVariable(varDef.Name, varDef.Unit, ValueAccess.Read, string.Empty, Guid.NewGuid());
            scv.CommunicationParameters = CreateVariableAddress(varDef);

            return scv;
        }

        public static CommunicationVariable CreateInt64Variable(TalneroVariableDefinitionItem varDef)
        {
            Int64CommunicationVariable llcv = new Int64CommunicationVariable(varDef.Name, varDef.Unit, ValueAccess.Read, 0, Guid.NewGuid());
            llcv.CommunicationParameters = CreateVariableAddress(varDef);

            return llcv;
        }

        /// <summary>
        /// Six fields are taken from the definition; DeviceId and NodeId keep their defaults until
        /// SetDeviceVariableAddress sets them.
        /// </summary>
        public static TalneroAddress CreateVariableAddress(TalneroVariableDefinitionItem varDef)
        {
            TalneroAddress address = new TalneroAddress();
            address.DeviceType = varDef.DeviceType;
            address.K = varDef.K;
            address.RequestType = varDef.RequestType;
            address.ValueParameters = varDef.ValueParameters;
            address.ValueType = varDef.ValueType;
            address.VariableType = varDef.VariableType;

            return address;
        }

        public static void AddVariables(List<CommunicationVariable> communicationVariables, DeviceType deviceType)
        {
            TalneroVariableDefinitionItem[] variables = TalneroVariableDefinition.GetDeviceVariables(deviceType);

            // The output order follows the definition array. An item whose type matches none of
            // the three checks adds nothing, and since the checks compare against three distinct
            // types, an item adds at most one variable.
            for (int i = 0; i < variables.Length; i++)
            {
                if (variables[i].SplcVariableType == typeof(StringCommunicationVariable))
                    communicationVariables.Add(CreateStringVariable(variables[i]));

                if (variables[i].SplcVariableType == typeof(DoubleCommunicationVariable))
                    communicationVariables.Add(CreateDoubleVariable(variables[i]));

                if (variables[i].SplcVariableType == typeof(Int64CommunicationVariable))
                    communicationVariables.Add(CreateInt64Variable(variables[i]));
            }
        }

        public static void SetDeviceVariableAddress(CommunicationVariable commVar, int nodeId, int deviceId)
        {
            // Variables whose parameters are null or not a TalneroAddress are left unchanged, so
            // calling this on a mixed or unconfigured list is harmless.
            if (commVar != null && commVar.CommunicationParameters != null && commVar.CommunicationParameters is TalneroAddress)
            {
                // The address is the object the variable holds, so changing it updates the
                // variable in place and nothing is reassigned.
                TalneroAddress address = commVar.CommunicationParameters as TalneroAddress;
                address.DeviceId = deviceId;
                address.NodeId = nodeId;
            }
        }
    }
}
