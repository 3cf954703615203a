/*
 * Holds the static catalogue of Hogen variables used by the editor. Each HogenVariableItem names a
 * register by address and byte count. It is built by one of three constructors: plain, discrete
 * with one offset, or discrete with a table of named HogenDiscreteVariableItem offsets.
 * HogenVariableDefinition declares those offset tables first and then VarItems, whose entries hold
 * references to the same table arrays. ToString on both item types returns the name, so formatting
 * an item shows its label.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Hogen.Editor
{
    /// <summary>
    /// Describes one register. IsDiscrete and BinaryOffset are set by whichever constructor is
    /// called. The public setters allow later changes, so the three modes are not enforced after
    /// construction.
    /// </summary>
    class HogenVariableItem
    {
        private string m_VarNamae;
        private int m_Address;
        private int m_ByteCount;
        private bool m_IsDiscrete;
        private int m_BinaryOffset;
        /// <summary>
        /// This is null unless the table constructor was used, which stores the caller's array by
        /// reference rather than copying it.
        /// </summary>
        private HogenDiscreteVariableItem[] m_DiscreteSubItems;

        public string VarName
        {
            get { return m_VarNamae; }
            set { m_VarNamae = value; }
        }

        public int Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        public int ByteCount
        {
            get { return m_ByteCount; }
            set { m_ByteCount = value; }
        }

        public bool IsDiscrete
        {
            get { return m_IsDiscrete; }
            set { m_IsDiscrete = value; }
        }

        public int BinaryOffset
        {
            get { return m_BinaryOffset; }
            set { m_BinaryOffset = value; }
        }

        public HogenDiscreteVariableItem[] DiscreteSubItems
        {
            get { return m_DiscreteSubItems; }
            set { m_DiscreteSubItems = value; }
        }

        /// <summary>
        /// Returns VarName as given, which is null if a null name was passed.
        /// </summary>
        public override string ToString()
        {
            return VarName;
        }

        /// <summary>
        /// Builds a plain register with IsDiscrete false, BinaryOffset 0 and no sub-items. The
        /// pressure, voltage and current entries in VarItems use this form.
        /// </summary>
        public HogenVariableItem( string varName, int address, int byteCount)
        {
            VarName = varName;
            Address = address;
            ByteCount = byteCount;
            IsDiscrete = false;
            BinaryOffset = 0;
            DiscreteSubItems = null;
        }

        /// <summary>
        /// Builds a discrete register with one offset: IsDiscrete is true and BinaryOffset selects
        /// one position in the register. For example, the SV510 entry uses address 0x800010 with
        /// offset 3, the same address and offset that 'Inlet Valve SV510' has in DiscreteOutputs1.
        /// </summary>
        public HogenVariableItem(string varName, int address, int byteCount, int binaryOffset )
        {
            VarName = varName;
            Address = address;
            ByteCount = byteCount;
            IsDiscrete = true;
            BinaryOffset = binaryOffset;
            DiscreteSubItems = null;
        }

        /// <summary>
        /// Builds a discrete register with a table: IsDiscrete is true but BinaryOffset stays 0.
        /// Here the positions are carried by each sub-item's Offset instead.
        /// </summary>
        public HogenVariableItem(string varName, int address, int byteCount, HogenDiscreteVariableItem[] discreteSubItems)
        {
            VarName = varName;
            Address = address;
            ByteCount = byteCount;
            IsDiscrete = true;
            BinaryOffset = 0;
            DiscreteSubItems = discreteSubItems;
        }
    }

    /// <summary>
    /// Pairs a label with an Offset inside the register of the HogenVariableItem whose
    /// DiscreteSubItems array contains it.
    /// </summary>
    class HogenDiscreteVariableItem
    {
        private string m_Name;
        private int m_Offset;

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public int Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        public HogenDiscreteVariableItem(string name, int offset)
        {
            Name = name;
            Offset = offset;
        }
    }

    /// <summary>
    /// The instance constructor does nothing. All content sits in public static fields that are not
    /// readonly, so any code can replace an array or edit its items, and every user sees the
    /// change.
    /// </summary>
    class HogenVariableDefinition
    {
        public HogenVariableDefinition() { }

        /// <summary>
        /// Static initializers run in textual order, so these tables must stay above VarItems;
        /// placed below it, they would still be null when VarItems stores them. This table has 32
        /// entries, offsets 0 to 31, matching the 4 bytes given to 'ERROR Flags #1 Status' (4 × 8 =
        /// 32).
        /// </summary>
        public static HogenDiscreteVariableItem[] ErrorFlags1 = new HogenDiscreteVariableItem[]
        {
            new HogenDiscreteVariableItem("Manual Shutdown", 0),
            new HogenDiscreteVariableItem("Cell Voltage High", 1),
            new HogenDiscreteVariableItem("Cell Voltage Low", 2),
            new HogenDiscreteVariableItem("A200 Empty", 3),
            new HogenDiscreteVariableItem("A200 Flooded", 4),
            new HogenDiscreteVariableItem("A300 Empty", 5),
            new HogenDiscreteVariableItem("A300 Flooded", 6),
            new HogenDiscreteVariableItem("Poor Water Quality", 7),
            new HogenDiscreteVariableItem("Failed Water Quality Sensor", 8),
            new HogenDiscreteVariableItem("Low Recirculation Flow", 9),
            new HogenDiscreteVariableItem("System Pressure High", 10),
            new HogenDiscreteVariableItem("System Pressure Low", 11),
            new HogenDiscreteVariableItem("Product Pressure High", 12),
            new HogenDiscreteVariableItem("Hydrogen Leak Detected", 13),
            new HogenDiscreteVariableItem("System Temperature High", 14),
            new HogenDiscreteVariableItem("A200 Timeout", 15),
            new HogenDiscreteVariableItem("A300 Timeout", 16),
            new HogenDiscreteVariableItem("Rectifier Fault #3", 17),
            new HogenDiscreteVariableItem("Cabinet Purge Pressure Low", 18),
            new HogenDiscreteVariableItem("Rectifier Fault #1", 19),
            new HogenDiscreteVariableItem("Rectifier Fault #2", 20),
            new HogenDiscreteVariableItem("Processor Fault", 21),
            new HogenDiscreteVariableItem("FPGA Fault", 22),
            new HogenDiscreteVariableItem("Overcurrent Fault", 23),
            new HogenDiscreteVariableItem("A300 Flooded Restarts", 24),
            new HogenDiscreteVariableItem("Gas Calibration", 25),
            new HogenDiscreteVariableItem("Emergency Stop", 26),
            new HogenDiscreteVariableItem("CG Drift", 27),
            new HogenDiscreteVariableItem("CG Peak", 28),
            new HogenDiscreteVariableItem("CG Full Prod", 29),
            new HogenDiscreteVariableItem("System Temperature Low", 30),
            new HogenDiscreteVariableItem("State Fault", 31)
        };

        /// <summary>
        /// Has ten entries with offsets 0 to 9, used by 'ERROR Flags #2 Status', which is also
        /// given 4 bytes.
        /// </summary>
        public static HogenDiscreteVariableItem[] ErrorFlags2 = new HogenDiscreteVariableItem[]
        {
        new HogenDiscreteVariableItem("Flow On Power Up",  0),
        new HogenDiscreteVariableItem("Purge On Power Up", 1),
        new HogenDiscreteVariableItem("A200 Invalid", 2),
        new HogenDiscreteVariableItem("A300 Invalid", 3),
        new HogenDiscreteVariableItem("System Pressure Sensor Low", 4),
        new HogenDiscreteVariableItem("System Pressure Sensor High", 5),
        new HogenDiscreteVariableItem("Product Pressure Sensor Low", 6),
        new HogenDiscreteVariableItem("Product Pressure Sensor High", 7),
        new HogenDiscreteVariableItem("System Temperature Short", 8),
        new HogenDiscreteVariableItem("System Temperature Open", 9)
        };

        /// <summary>
        /// Has fifteen entries with offsets 0 to 14, all within the 2-byte 'Discrete inputs #1'
        /// register. Some labels also appear in ErrorFlags1 at different offsets, for example 'A300
        /// Flooded' (1 here, 6 there) and 'Emergency Stop' (11 here, 26 there).
        /// </summary>
        public static HogenDiscreteVariableItem[] DiscreteInputs1 = new HogenDiscreteVariableItem[]
        {
            new HogenDiscreteVariableItem("Cabinet Purge Pressure PSW121", 0),
            new HogenDiscreteVariableItem("A300 Flooded", 1),
            new HogenDiscreteVariableItem("A300 Empty", 2),
            new HogenDiscreteVariableItem("A200 Flooded", 3),
            new HogenDiscreteVariableItem("A200 High", 4),
            new HogenDiscreteVariableItem("A200 Low", 5),
            new HogenDiscreteVariableItem("A200 Empty", 6),
            new HogenDiscreteVariableItem("Rectifier #1 Fault", 7),
            new HogenDiscreteVariableItem("Rectifier #2 Fault", 8),
            new HogenDiscreteVariableItem("Reserved - Rectifier #3 Fault", 9),
            new HogenDiscreteVariableItem("Low A200 Pressure", 10),
            new HogenDiscreteVariableItem("Emergency Stop", 11),
            new HogenDiscreteVariableItem("Water Flow FSW207", 12),
            new HogenDiscreteVariableItem("A300 High", 13),
            new HogenDiscreteVariableItem("A300 Low", 14)
        };

        /// <summary>
        /// Has thirteen entries with offsets 0 to 12, for 'Discrete outputs #1' at 0x800010. Four
        /// of them, at offsets 2, 3, 9 and 10, also appear in VarItems as separate single-offset
        /// items.
        /// </summary>
        public static HogenDiscreteVariableItem[] DiscreteOutputs1 = new HogenDiscreteVariableItem[]
        {
            new HogenDiscreteVariableItem("Purge Valve SV511",  0),
            new HogenDiscreteVariableItem("Vent Valve SV329",  1),
            new HogenDiscreteVariableItem("Drain Valve SV211",  2),
            new HogenDiscreteVariableItem("Inlet Valve SV510",  3),
            new HogenDiscreteVariableItem("Circulation Pump CP205",  4),
            new HogenDiscreteVariableItem("Product Valve SV345",  5),
            new HogenDiscreteVariableItem("Remote Relay K132",  6),
            new HogenDiscreteVariableItem("Current Enable #1",  7),
            new HogenDiscreteVariableItem("Debug LED",  8),
            new HogenDiscreteVariableItem("A300 Low Flow Drain Valve SV303",  9),
            new HogenDiscreteVariableItem("A300 High Flow Drain Valve SV340",  10),
            new HogenDiscreteVariableItem("Current Enable #2",  11),
            new HogenDiscreteVariableItem("Reserved - Current Enable #3",  12)
        };

        /// <summary>
        /// Has six entries with offsets 0 to 5, for 'Discrete outputs #2' at 0x800012, the same
        /// address that 'Dryer Register' uses as a plain register.
        /// </summary>
        public static HogenDiscreteVariableItem[] DiscreteOutputs2 = new HogenDiscreteVariableItem[]
        {
            new HogenDiscreteVariableItem("Dryer Valve #1 SV341",  0),
            new HogenDiscreteVariableItem("Dryer Valve #2 SV342",  1),
            new HogenDiscreteVariableItem("Dryer Valve #3 SV343",  2),
            new HogenDiscreteVariableItem("Dryer Valve #4 SV344",  3),
            new HogenDiscreteVariableItem("Spare Output #1",  4),
            new HogenDiscreteVariableItem("SV #1 SV1",  5)
        };

        /// <summary>
        /// The table entries keep references to the arrays above. An edit to ErrorFlags1[0], for
        /// example, is seen through the 'ERROR Flags #1 Status' item.
        /// </summary>
        public static HogenVariableItem[] VarItems = new HogenVariableItem[] 
        {  
          new HogenVariableItem( "User defined", 0xffffff, 2 ),
          new HogenVariableItem( "System Pressure [psi] PT307", 0xffe134, 2 ), 
          new HogenVariableItem( "Product Pressure [psi] PT312", 0xffe132, 2 ), 
          new HogenVariableItem( "Stack Voltage [0.1 V]", 0xffe138, 2 ),
          new HogenVariableItem( "Stack Current [A]", 0xffe13A, 2 ),
          new HogenVariableItem( "A200 fill valve (open, closed) SV510", 0x800010, 2, 3 ), 
          new HogenVariableItem( "A200 drain valve (open, closed) SV211", 0x800010, 2, 2 ), 
          new HogenVariableItem( "A300 drain valve (open, closed) SV303", 0x800010, 2, 9 ),
          new HogenVariableItem( "A300 drain valve (open, closed) SV340", 0x800010, 2, 10 ),
       
          new HogenVariableItem( "Rectifier Current Control (0-100%)", 0xffe76c, 2 ),
          new HogenVariableItem( "System Temperature [°C] TE218", 0xffe13c, 2 ),
          new HogenVariableItem( "Combustible Gas (0-100% LEL) CG220", 0xffe130, 2 ),
          
          new HogenVariableItem( "ERROR Flags #1 Status", 0xFFE0C4, 4, ErrorFlags1 ),  //  Flag 1
          new HogenVariableItem( "ERROR Flags #2 Status", 0xffe508, 4, ErrorFlags2 ),  //  Flag 2

          new HogenVariableItem( "Discrete inputs #1", 0x800004, 2, DiscreteInputs1 ), //  DI1

          new HogenVariableItem( "Discrete outputs #1", 0x800010, 2, DiscreteOutputs1 ), // DO1
          new HogenVariableItem( "Discrete outputs #2", 0x800012, 2, DiscreteOutputs2 ),  //DO2

          new HogenVariableItem( "Dryer Register", 0x800012, 2 ),                        //  Dryer
        };
    }
}
