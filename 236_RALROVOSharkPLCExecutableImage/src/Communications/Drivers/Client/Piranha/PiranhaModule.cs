/*
 * Holds one Piranha slave module's settings as public fields and plain properties, with no checks
 * and no serialization of their own.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PiranhaModule
    {
        /// <summary>
        /// The Type property reads and writes this same field, so setting either one changes both.
        /// </summary>
        public ushort m_Type;
        private Security m_Security;
        /// <summary>
        /// An int, so it can hold a negative number; nothing here limits it.
        /// </summary>
        public int FixedAddress;
        public bool EtxWaitForSynchro;
        public bool EtxAcknowledge;
        public bool CmaGroupRequest;
        public bool CmaRedLedsDebug;
        public byte CmdBaudrate;
        public uint Timed;
        public ushort Timel;
        /// <summary>
        /// May be null; nothing here allocates it.
        /// </summary>
        public byte[] InitialConfiguration;
        private uint m_TimerMask;


        /////////////////////////////////////////////////////////////////////
        //
        //
        public Security Security
        {
            get
            {
                return m_Security;
            }
            set
            {
                this.m_Security = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public uint TimerMask
        {
            // TimerMask, Security and Type store and return values unchanged, with no validation.
            get
            {
                return m_TimerMask;
            }
            set
            {
                m_TimerMask = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public ushort Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }
    }
}
