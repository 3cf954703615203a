/*
 * Carry the details of HMI property-inheritance changes to event handlers: which property changed
 * and its new inheritance state, or which inheritance entry was added or removed.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// The setters are private, so the values are fixed once the constructor has run.
    /// </summary>
    public class HmiPropertyInheritanceInfoChangedArgs : EventArgs
    {
        public RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase ChangedProperty { get; private set; }

        public HmiInheritance NewState { get; private set; }

        public HmiPropertyInheritanceInfoChangedArgs(RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase changedProperty, HmiInheritance newState)
        {
            ChangedProperty = changedProperty;
            NewState = newState;
        }
    }

    /// <summary>
    /// The added and removed variants pass the inheritance entry object itself rather than a
    /// property and a state.
    /// </summary>
    public class HmiPropertyInheritanceInfoRemovedArgs : EventArgs
    {
        public HmiPropertyInheritanceEntry RemovedEntry { get; private set; }

        public HmiPropertyInheritanceInfoRemovedArgs(HmiPropertyInheritanceEntry removedEntry)
        {
            RemovedEntry = removedEntry;
        }
    }

    public class HmiPropertyInheritanceInfoAddedArgs : EventArgs
    {
        public HmiPropertyInheritanceEntry AddedEntry { get; private set; }

        public HmiPropertyInheritanceInfoAddedArgs(HmiPropertyInheritanceEntry addedEntry)
        {
            AddedEntry = addedEntry;
        }
    }
}
