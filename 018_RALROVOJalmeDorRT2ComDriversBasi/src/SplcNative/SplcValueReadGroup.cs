/*
 * A read group of device values whose request telegram is built once, in Init, from the element
 * IDs in element order. Init also indexes the elements by ID, keeping every element that shares an
 * ID, and SplcNativeDriver passes the prebuilt telegram to the parser on each read.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
    [SerializationGuid("D404265E-8776-49E6-8A4A-05C2FE32EB54")]
    public class SplcValueReadGroup : SplcReadGroup
    {
        /// <summary>
        /// Each ID maps to all elements that carry it, in element order.
        /// </summary>
        internal Dictionary<Guid, SplcReadElement[]> m_GuidToReadElementMapping;
        byte[] m_PrecalculatedTelegram;
        internal byte[] PrecalculatedTelegram
        {
            get { return m_PrecalculatedTelegram; }
        }

        public SplcValueReadGroup()
            :
            base()
        {            
        }

        public SplcValueReadGroup(TimeSpan updatePeriod)
            :
            base(updatePeriod)
        {            
        }

        public override void Init<DT>(AsyncDriverBase baseDriver, DT parentDevice)
        {
            base.Init(baseDriver, parentDevice);
            
            m_GuidToReadElementMapping = new Dictionary<Guid, SplcReadElement[]>(m_ReadElements.Length);
            
            // Duplicate IDs are kept in this list, so the telegram lists an ID once for each
            // element that carries it.
            List<Guid> requestedElementGuids = new List<Guid>(50);

            foreach (SplcReadElement element in m_ReadElements)
            {
                requestedElementGuids.Add(element.Addr.Id); //needed for request telegram creation
                
                //If more than one read element have the same addr - try to create arrays to hold those readelements
                SplcReadElement[] arr;                
                if(!m_GuidToReadElementMapping.TryGetValue(element.Addr.Id, out arr))
                {
                    arr = new SplcReadElement[1];
                }
                else
                {
                    // Example: three elements with ID A produce arrays of length 1, 2 and then 3,
                    // holding the elements in order.
                    Array.Resize(ref arr, arr.Length + 1);
                }
                arr[arr.Length - 1] = element;
                m_GuidToReadElementMapping[element.Addr.Id] = arr;
            }

            // The telegram reflects the elements present when Init ran.
            m_PrecalculatedTelegram = Parser.CreateRequestDataRequest_CalledJustOnceDuringInitialization_AllocatesMemory(requestedElementGuids);
        }
    }
}
