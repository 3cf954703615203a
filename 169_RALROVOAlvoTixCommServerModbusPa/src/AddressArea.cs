/*
 * Holds one block of 16-bit Modbus values, indexed from zero, and ties selected indexes to runtime
 * variables. Values written from the Modbus side go through SetShortValue, which stores each one
 * and pushes a changed value, after an optional transformation, to the variable's connection.
 * Values flowing the other way are pulled in bulk by RefreshAddressBuffers, which overwrites the
 * slot of every associated variable. Both paths and GetShortValue share one lock over the array,
 * so a read waits while a refresh pass is running.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;

namespace RALROVO.AlvoTix.CommServer.ModbusParser
{
    public class AddressArea
    {
        /// <summary>
        /// Slot storage; its length is fixed at construction and copied into mArrayLength, which
        /// every bounds check uses.
        /// </summary>
        private short[] mAddressSpace;
       
        /// <summary>
        /// Same length as mAddressSpace; slot i holds the variable mapped to index i, or null, so
        /// SetShortValue finds its target without a search. With two variables on one index, the
        /// one added later wins here.
        /// </summary>
        private AssociatedVariableProperties[] mIndexedProperitiesAccess;

        private int mArrayLength;

        /// <summary>
        /// Every accepted mapping in insertion order, duplicates by address included;
        /// RefreshAddressBuffers walks this list, not the indexed array, so with duplicates the
        /// later entry's value ends up in the slot.
        /// </summary>
        private List<AssociatedVariableProperties> mAssociatedVariables;

        public List<AssociatedVariableProperties> AssociatedVariables
        {
            get
            {
                return mAssociatedVariables;
            }
            set
            {
                mAssociatedVariables = value;
            }
        }

        /// <summary>
        /// Guards mAddressSpace only; the push to the connection in SetShortValue runs outside it.
        /// </summary>
        private object mAccessLock = new object();

        public AddressArea(int range)
        {
            mAssociatedVariables = new List<AssociatedVariableProperties>();
            mAddressSpace = new short[mArrayLength = range];
            mIndexedProperitiesAccess = new AssociatedVariableProperties[range];            
        }

        /// <summary>
        /// Mappings with an address outside 0..length-1 are dropped without notice, so a configured
        /// Modbus address of 0 (index -1 after ModbusDevice shifts it) never binds.
        /// </summary>
        public void AddAssociatedVariableProperties(AssociatedVariableProperties properties)
        {
            if (properties.Address >= 0 && properties.Address < mArrayLength)
            {
                mAssociatedVariables.Add(properties);
                mIndexedProperitiesAccess[properties.Address] = properties;
            }
        }

        /// <summary>
        /// Out-of-range indexes read as 0 instead of throwing.
        /// </summary>
        public short GetShortValue(int index)
        {
            lock (mAccessLock)
            {
                if (index >= 0 && index < mArrayLength)
                {
                    return mAddressSpace[index];
                }
                return 0;
            }
        }

        /// <summary>
        /// Out-of-range indexes are ignored. A value equal to the stored one returns before
        /// notifying anyone, so rewriting an unchanged register produces no update on the
        /// connection.
        /// </summary>
        public void SetShortValue(int index, short val)
        {
            if (index >= 0 && index < mArrayLength)
            {                
                lock (mAccessLock)
                {
                    if (mAddressSpace[index] != val)
                    {
                        mAddressSpace[index] = val;
                    }
                    else
                    {
                        return;
                    }
                }  
                   
                // The lock has been released by now, so a slow SetValue does not block readers or
                // the refresh pass.
                AssociatedVariableProperties properties = mIndexedProperitiesAccess[index];

                if (properties != null && properties.AssociatedConnection != null)
                {
                    double transformedVal;
                    if (properties.Tranformation == null)
                    {
                        transformedVal = val;
                    }
                    else
                    {
                        // Example with a linear transformation k=10, q=0: a received 235 becomes
                        // (235-0)/10 = 23.5.
                        transformedVal = properties.Tranformation.TransferFromModbusToAlvoTix(val);
                    }

                    VariableImageList varImLst = new VariableImageList();

                    VariableImage varIm = new VariableImage(properties.VariableGuid, (Object)(Double)transformedVal, VariableType.Analogue, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGoodManual);
                    varImLst.AddVariable(varIm);

                    // Any failure from SetValue is swallowed; the new value stays in the slot even
                    // though it was not delivered.
                    try
                    {
                        properties.AssociatedConnection.SetValue(varImLst, false);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Holds the lock for the whole pass, so GetShortValue callers wait until every mapping has
        /// been refreshed. Does nothing when connectionsManager is null; otherwise the argument is
        /// not used, since each mapping carries its own connection.
        /// </summary>
        public void RefreshAddressBuffers(ConnectionsManager connectionsManager)
        {
            if (connectionsManager != null)
            {
                lock (mAccessLock)
                {
                    for (int i = 0; i < mAssociatedVariables.Count; ++i)
                    {
                        AssociatedVariableProperties properties = mAssociatedVariables[i];
                        if (properties != null)
                        {
                            int index = properties.Address;

                            RuntimeConnection con = properties.AssociatedConnection;

                            if (con != null && index >= 0 && index < mArrayLength)
                            {
                                try
                                {
                                    // A failure fetching or converting one variable is caught
                                    // below, leaving its slot unchanged while the loop moves on.
                                    ValueSample value = con.GetValue(properties.VariableGuid);

                                    if (value != null && value.mVariableImage != null)
                                    {
                                        ModbusTransformation transformation = properties.Tranformation;

                                        if (transformation == null)
                                        {
                                            // Convert.ToInt64 rounds to the nearest integer
                                            // (halves to even), then the cast keeps the low 16
                                            // bits in the default unchecked context: 70000 becomes
                                            // 4464 and 40000 becomes -25536.
                                            mAddressSpace[index] = (Int16)Convert.ToInt64(value.mVariableImage.Value);
                                        }
                                        else
                                        {
                                            // Forward direction of the transformation: with k=10,
                                            // q=0 a variable value of 23.5 is written as 235.
                                            mAddressSpace[index] = (Int16)Convert.ToInt64(transformation.TransferFromAlvoTixToModbus(Convert.ToDouble(value.mVariableImage.Value)));
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
