using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO.Editor
{
    /// <summary> 
    /// <para>Class contains variable and device definitions that will be used by other functions.</para> 
    /// </summary>
    public class KACOConstantsDefinition
    {
        /// <summary>
        /// <para>define new type that represents bitlist of Powador 00xx, 01xx, 02xx, 000xx and 100k/XP </para>
        /// </summary>
        private static KACODeviceType SupportedByPowadorXiXPTypes = KACODeviceType.Powador001XX_02XX | KACODeviceType.Powador000XX | KACODeviceType.Powador100KXP;
        /// <summary>
        /// <para>define new type that represents bitlist of Argus16 and Argus24 </para>
        /// </summary>
        private static KACODeviceType SupportedByBothArgusBoxes = KACODeviceType.PowadorArgus16 | KACODeviceType.PowadorArgus24;

        /// <summary>
        /// <para>Default devices that defined for KTP Protocol, We use this array to store information about our Powador/Argus Devices, each KACO 
        ///  device type was assigned with a number.</para>
        /// <para>Used by Editor only.</para> 
        /// </summary>
        public static KACODevice[] KacoDeviceArray = {
                    new KACODevice(KACODeviceType.Powador001XX_02XX, "KACO Powador 00xi/01xi/02"),          //  1
                    new KACODevice(KACODeviceType.Powador000XX, "KACO Powador 000xi"),                      //  2
                    new KACODevice(KACODeviceType.Powador100KXP, "KACO Powador 100k/XP"),                   //  4
                    new KACODevice(KACODeviceType.PowadorTL3, "KACO Powador 39.0 TL3"),                     // 32
                    new KACODevice(KACODeviceType.PowadorArgus16, "Powador Argus 16S"),                     //  8
                    new KACODevice(KACODeviceType.PowadorArgus24, "Powador Argus 24S"),                     // 16
                                                                    };

        /// <summary>
        /// <para>Default variables that defined for KTP Protocol, We use this array to store information about our Powador/Argus Devices, each variable
        ///  was assigned with a number, this is the index that we use to access our driver's value array (per device). user can then choose those
        ///  variables' that he wishes to display, data updating and monitoring.
        /// </para>
        /// <para>Used by Editor only.</para> 
        /// </summary>
        public static KACOValue[] VariableArray = {
                    new KACOValue("(S) Status", 1, SupportedByPowadorXiXPTypes, false, ""),                                     //  1
                    new KACOValue("(U) Generator Voltage", 2, SupportedByPowadorXiXPTypes, false, "V"),                         //  2
                    new KACOValue("(I) Generator Current", 3, SupportedByPowadorXiXPTypes, false, "A"),                         //  3
                    new KACOValue("(P) Generator Power", 4, SupportedByPowadorXiXPTypes, false, "W"),                           //  4
                    new KACOValue("(UN) Grid Voltage", 5, SupportedByPowadorXiXPTypes, false, "V"),                             //  5
                    new KACOValue("(IN) Grid Current", 6, SupportedByPowadorXiXPTypes, false, "A"),                             //  6
                    new KACOValue("(PN) Delivered (fed-in) Power", 7, SupportedByPowadorXiXPTypes, false, "W"),                 //  7
                    new KACOValue("(T) Device Temperature", 8, SupportedByPowadorXiXPTypes, false, "°C"),                       //  8
                    new KACOValue("(E) Daily Energy", 9, SupportedByPowadorXiXPTypes, false, "Wh"),                             //  9
                    new KACOValue("(G) Total Yield", 11, KACODeviceType.Powador100KXP, false, "Wh"),                            // 11

                    
                    
                    new KACOValue("Status", 3, KACODeviceType.PowadorTL3, false, ""),                                           //  3
                    new KACOValue("Generator Voltage L1", 4, KACODeviceType.PowadorTL3, false, "V"),                            //  4
                    new KACOValue("Generator Current L1", 5, KACODeviceType.PowadorTL3, false, "A"),                            //  5
                    new KACOValue("Generator Power L1", 6, KACODeviceType.PowadorTL3, false, "W"),                              //  6
                    new KACOValue("Generator Voltage L2", 7, KACODeviceType.PowadorTL3, false, "V"),                            //  7
                    new KACOValue("Generator Current L2", 8, KACODeviceType.PowadorTL3, false, "A"),                            //  8
                    new KACOValue("Generator Power L2", 9, KACODeviceType.PowadorTL3, false, "W"),                              //  9
                    new KACOValue("Generator Voltage L3", 10, KACODeviceType.PowadorTL3, false, "V"),                           // 10
                    new KACOValue("Generator Current L3", 11, KACODeviceType.PowadorTL3, false, "A"),                           // 11
                    new KACOValue("Generator Power L3", 12, KACODeviceType.PowadorTL3, false, "W"),                             // 12
                    new KACOValue("Grid Voltage L1", 13, KACODeviceType.PowadorTL3, false, "V"),                                // 13
                    new KACOValue("Grid Current L1", 14, KACODeviceType.PowadorTL3, false, "A"),                                // 14
                    new KACOValue("Grid Voltage L2", 15, KACODeviceType.PowadorTL3, false, "V"),                                // 15
                    new KACOValue("Grid Current L2", 16, KACODeviceType.PowadorTL3, false, "A"),                                // 16
                    new KACOValue("Grid Voltage L3", 17, KACODeviceType.PowadorTL3, false, "V"),                                // 17
                    new KACOValue("Grid Current L3", 18, KACODeviceType.PowadorTL3, false, "A"),                                // 18
                    new KACOValue("Generator Power (L1+L2+L3)", 19, KACODeviceType.PowadorTL3, false, "W"),                     // 19
                    new KACOValue("Delivered Power (L1+L2+L3)", 20, KACODeviceType.PowadorTL3, false, "W"),                     // 20
                    new KACOValue("Cosphi", 21, KACODeviceType.PowadorTL3, false, ""),                                          // 21
                    new KACOValue("Device Temperature", 22, KACODeviceType.PowadorTL3, false, "°C"),                            // 22
                    new KACOValue("Daily Energy (L1+L2+L3)", 23, KACODeviceType.PowadorTL3, false, "Wh"),                       // 23
                    new KACOValue("Power Limit - Write", 1, SupportedByPowadorXiXPTypes | KACODeviceType.PowadorTL3,            // for writing into device
                                                                                true, "%"),
                    new KACOValue("Power Factor [IND] - Write", 2, KACODeviceType.Powador100KXP |                               // for writing into device
                                                                    KACODeviceType.PowadorTL3, true, ""),
                    new KACOValue("Power Factor [CAP] - Write", 3, KACODeviceType.Powador100KXP |                               // for writing into device
                                                                    KACODeviceType.PowadorTL3, true, ""),

                    
                    

                    new KACOValue("String Input 01", 1, SupportedByBothArgusBoxes, false, "A"),                                 //  1
                    new KACOValue("String Input 02", 2, SupportedByBothArgusBoxes, false, "A"),                                 //  2
                    new KACOValue("String Input 03", 3, SupportedByBothArgusBoxes, false, "A"),                                 //  3
                    new KACOValue("String Input 04", 4, SupportedByBothArgusBoxes, false, "A"),                                 //  4
                    new KACOValue("String Input 05", 5, SupportedByBothArgusBoxes, false, "A"),                                 //  5
                    new KACOValue("String Input 06", 6, SupportedByBothArgusBoxes, false, "A"),                                 //  6
                    new KACOValue("String Input 07", 7, SupportedByBothArgusBoxes, false, "A"),                                 //  7
                    new KACOValue("String Input 08", 8, SupportedByBothArgusBoxes, false, "A"),                                 //  8
                    new KACOValue("String Input 09", 9, SupportedByBothArgusBoxes, false, "A"),                                 //  9
                    new KACOValue("String Input 10", 10, SupportedByBothArgusBoxes, false, "A"),                                // 10
                    new KACOValue("String Input 11", 11, SupportedByBothArgusBoxes, false, "A"),                                // 11
                    new KACOValue("String Input 12", 12, SupportedByBothArgusBoxes, false, "A"),                                // 12
                    new KACOValue("String Input 13", 13, SupportedByBothArgusBoxes, false, "A"),                                // 13
                    new KACOValue("String Input 14", 14, SupportedByBothArgusBoxes, false, "A"),                                // 14
                    new KACOValue("String Input 15", 15, SupportedByBothArgusBoxes, false, "A"),                                // 15
                    new KACOValue("String Input 16", 16, SupportedByBothArgusBoxes, false, "A"),                                // 16
                    new KACOValue("String Input 17", 17, KACODeviceType.PowadorArgus24, false, "A"),                            // 17
                    new KACOValue("String Input 18", 18, KACODeviceType.PowadorArgus24, false, "A"),                            // 18
                    new KACOValue("String Input 19", 19, KACODeviceType.PowadorArgus24, false, "A"),                            // 19
                    new KACOValue("String Input 20", 20, KACODeviceType.PowadorArgus24, false, "A"),                            // 20
                    new KACOValue("String Input 21", 21, KACODeviceType.PowadorArgus24, false, "A"),                            // 21
                    new KACOValue("String Input 22", 22, KACODeviceType.PowadorArgus24, false, "A"),                            // 22
                    new KACOValue("String Input 23", 23, KACODeviceType.PowadorArgus24, false, "A"),                            // 23
                    new KACOValue("String Input 24", 24, KACODeviceType.PowadorArgus24, false, "A"),                            // 24
                    new KACOValue("Sensor 1 (Analog)", 1, SupportedByBothArgusBoxes, false, ""),                                //  1
                    new KACOValue("Sensor 2 (Analog)", 2, SupportedByBothArgusBoxes, false, ""),                                //  2
                    new KACOValue("Sensor 3 (Analog)", 3, SupportedByBothArgusBoxes, false, ""),                                //  3
                    new KACOValue("Sensor 4 (Analog)", 4, SupportedByBothArgusBoxes, false, ""),                                //  4
                    new KACOValue("Sensor 5 (Bit)", 5, SupportedByBothArgusBoxes, false, ""),                                   //  5
                    new KACOValue("Sensor 6 (Bit)", 6, SupportedByBothArgusBoxes, false, ""),                                   //  6
                                  };
    }
}
