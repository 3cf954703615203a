/*
 * Binds one zero-based Modbus index to a runtime variable. The constructor splits the variable id
 * into a connection name and GUID and, when a connections manager is given, resolves the live
 * connection that AddressArea later reads from and writes to.
 */
using System;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.CommServer.ModbusParser
{
    public class AssociatedVariableProperties
    {
        private Guid mGuid;
        
        private string mConnectionName;
        
        private int mAddress;

        private RuntimeConnection mAssociatedConnection;

        private ModbusTransformation mTransformation;

        public RuntimeConnection AssociatedConnection
        {
            get
            {
                return mAssociatedConnection;
            }
        }
        
        public int Address
        {
            get
            {
                return mAddress;
            }
        }

        public Guid VariableGuid
        {
            get
            {
                return mGuid;
            }
        }

        public string VariableConnectionName
        {
            get
            {
                return mConnectionName;
            }
        }

        public ModbusTransformation Tranformation
        {
            get
            {
                return mTransformation;
            }
        }

        /// <summary>
        /// address is stored as given; ModbusDevice has already made it zero-based. When
        /// connectionsManager is null the connection stays null, and AddressArea then skips this
        /// variable in both directions.
        /// </summary>
        public AssociatedVariableProperties(string vId, int address, ConnectionsManager connectionsManager, ModbusTransformation transformation)
        {
            mAddress = address;

            ConnectionsManager.ParseSVC(vId, out mConnectionName, out mGuid);

            if(connectionsManager != null)
            {
                // Overwrites the GUID just parsed by ParseSVC with the one returned alongside the
                // connection.
                mAssociatedConnection = connectionsManager.GetConnectionFromSVC(vId, out mGuid);
            }
            mTransformation = transformation;
        }
    }
}
