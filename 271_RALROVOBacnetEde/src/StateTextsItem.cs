/*
 * Pairs a reference number with its state texts, copying them into an array so later changes to
 * the source don't show; null gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Bacnet.Ede
{
    public class StateTextsItem
    {
        public uint ReferenceNumber { get; set; }

        public IEnumerable<string> StateTexts { get; set; }

        public StateTextsItem(uint referenceNumber, IEnumerable<string> stateTexts)
        {
            this.ReferenceNumber = referenceNumber;
            this.StateTexts = stateTexts != null ? stateTexts.ToArray() : new string[0];
        }
    }
}
