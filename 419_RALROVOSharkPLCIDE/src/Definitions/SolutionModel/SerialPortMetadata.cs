/*
 * Builds display-label tables for four serial-port enums: Parity, StopBits, SerialPortMode and
 * SerialPortFlowControl. Each table is a MetadataDefinition that maps enum values to the string
 * GT._ returns for a label, stored under MetadataBaseProperties.LocalizationDictionary. The fields
 * are private static readonly, are not read in this code, and each carries ItemDefinition and
 * Definition(typeof(System.Type)). All four are built once, when the class is first initialized.
 */
using System.Collections.Generic;

using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Gettext;

using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Holds only tagged static fields filled by collection initializers, so a duplicate key in any
    /// dictionary makes Add throw ArgumentException and the whole class fails to initialize.
    /// </summary>
    internal static class SerialPortMetadata
    {
        #region Parity

        /// <summary>
        /// Keys are boxed Parity values, which is why the dictionary is typed Dictionary&lt;object,
        /// string&gt;; an enum value left out of it simply has no entry in this table.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition SerialLineLinkProtocol_ParityEnum_Meatadata =
                        MetadataDefinition.Create(
                typeof(Parity),
                MetadataBaseProperties.LocalizationDictionary,
                new Dictionary<object, string> {
                    { Parity.Even,  GT._("Even") },
                    { Parity.Mark,  GT._("Mark") },
                    { Parity.None,  GT._("None") },
                    { Parity.Odd,   GT._("Odd") },
                    { Parity.Space, GT._("Space") }
                });

        #endregion

        #region StopBits

        /// <summary>
        /// StopBits.None gets the same "None" label text as Parity.None; the tables are separate
        /// dictionaries, so the shared text causes no key clash.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition SerialLineLinkProtocol_StopBitsEnum_Meatadata =
                        MetadataDefinition.Create(
                typeof(StopBits),
                MetadataBaseProperties.LocalizationDictionary,
                new Dictionary<object, string> {
                    { StopBits.None,          GT._("None") },
                    { StopBits.One,           GT._("One") },
                    { StopBits.OnePointFive,  GT._("OnePointFive") },
                    { StopBits.Two,           GT._("Two") }
                });

        #endregion

        #region SerialPortMode

        /// <summary>
        /// Mode422 is shown to the user as "RS422", so the label and the member name differ
        /// on purpose; keep the label if the member is renamed.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition SerialLineLinkProtocol_ModeEnum_Meatadata =
                        MetadataDefinition.Create(
                typeof(SerialPortMode),
                MetadataBaseProperties.LocalizationDictionary,
                new Dictionary<object, string> {
                    { SerialPortMode.DontChange,     GT._("Not specified") },
                    { SerialPortMode.Mode232,         GT._("RS232C") },
                    { SerialPortMode.Mode485,          GT._("RS485") },
                    { SerialPortMode.Mode485_4w,       GT._("RS485 (4 wire)") },
                    { SerialPortMode.Mode422,GT._("RS422") }
                });

        #endregion

        #region SerialPortFlowControl

        /// <summary>
        /// Every label here differs from its member name, for example RtsCtsWithSW is labelled
        /// "RTS/CTS with SW", so look labels up by text, not by member name.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition SerialLineLinkProtocol_HandShakeEnum_Meatadata =
                        MetadataDefinition.Create(
                typeof(SerialPortFlowControl),
                MetadataBaseProperties.LocalizationDictionary,
                new Dictionary<object, string> {
                    { SerialPortFlowControl.None,           GT._("No flow control") },
                    { SerialPortFlowControl.RtsCts,         GT._("RTS/CTS") },
                    { SerialPortFlowControl.RtsCtsWithSW,   GT._("RTS/CTS with SW") },
                    { SerialPortFlowControl.XOnXOff,        GT._("XOn/XOff") }
                });
        #endregion

    }
}
