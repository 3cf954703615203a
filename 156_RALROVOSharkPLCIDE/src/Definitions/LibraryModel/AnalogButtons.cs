/*
 * Persists an array of AnalogButton values as one list. ReadFrom asks the reader for a list of
 * buttons under the element names "b" and "s" and copies it into a new array. WriteTo hands the
 * array back to the writer under the same two names. Changing either name on one side only breaks
 * round-tripping.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Description of AnalogButtonCollection.
    /// </summary>
    [SerializationGuid("24329F05-512C-438A-8D34-0B1B7D096A3C")]
    public struct AnalogButtons : IRalrovoSerializable
    {
        private const string XmlNamespace = "http://dev.vendor.example/scada/basic-props";

         public AnalogButton[] Buttons;

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "abs"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            IList<AnalogButton> AnalogButtonArray =
                reader.ReadListOfObjects<AnalogButton>(
                XmlNamespace, "b", "s");

            // When the reader returns null, Buttons is not touched and keeps whatever it held
            // before the call.
            if (AnalogButtonArray != null)
            {
                this.Buttons = new AnalogButton[AnalogButtonArray.Count];
                AnalogButtonArray.CopyTo(this.Buttons, 0);
            }
        }

        public void WriteTo(IWriter writer)
        {
            // A null or an empty array writes no list at all.
            if (this.Buttons != null && this.Buttons.Length > 0)
            {
                writer.WriteListOfObjects<AnalogButton>(
                    XmlNamespace, "b", "s", this.Buttons);
            }
        }

        #endregion
    }
}
