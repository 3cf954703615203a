/*
 * Attaches localization dictionaries to the .NET serial-port enums Parity and StopBits, pairing
 * each value with an English label wrapped in the gettext call. Each dictionary is metadata keyed
 * by the enum type, marked as an item definition like the processor metadata.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    internal static class PortsMetadata
    {
        /// <summary>
        /// Covers all five Parity values. Entries are listed alphabetically rather than by numeric
        /// value, which does not affect lookup by key.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition System_ParityEnum_Metadata = MetadataDefinition.Create(
            typeof(Parity),
            MetadataBaseProperties.LocalizationDictionary,
            new Dictionary<object, string>()
            {
                { Parity.Even,      GT._("Even") },
                { Parity.Mark,      GT._("Mark") },
                { Parity.None,      GT._("None") },
                { Parity.Odd,       GT._("Odd") },
                { Parity.Space,     GT._("Space") },
            }
        );

        /// <summary>
        /// Covers all four StopBits values, including None. The OnePointFive label keeps the member
        /// name's spelling as its text.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition System_StopBitsEnum_Metadata = MetadataDefinition.Create(
            typeof(StopBits),
            MetadataBaseProperties.LocalizationDictionary,
            new Dictionary<object, string>()
            {
                { StopBits.None, GT._("None") },
                { StopBits.One, GT._("One") },
                { StopBits.OnePointFive, GT._("OnePointFive") },
                { StopBits.Two, GT._("Two") },
            }
        ); 
    }
}
