/*
 * Data shared by the M-Bus meter creation dialogs: the address choice entered first, then the
 * identification data and variable list filled in after the meter is read.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class CreateMbusMeterResult : DriverCommandCommissioningResult
    {
        public MbusAddressType AddressType { get; set; }

        public byte Address { get; set; }

        public int IdentNr { get; set; }

        public string Manufacturer { get; set; }

        public byte Version { get; set; }

        public MbusMediumType Medium { get; set; }

        public IEnumerable<MbusVariableModel> AvailableVariables { get; set; }
    }
}
