/*
 * Holds how a custom-value action finds its target value: by ValueName, or by ValueId when the
 * name is null or empty. Each constructor sets only one of the two. Copy returns a memberwise
 * clone; for these two fields that copy is enough, because a string and a Guid? cannot be changed
 * in place.
 */
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using System;

namespace RALROVO.NotificationLibrary.Base.Action.CustomValue.Data
{
    public abstract class ActionCustomValueBaseData : IJsonType
    {
        // Computing paramters
        public String                               ValueName                           { get; set; }     // Findable by name, if ValueId is empty
        public Guid?                                ValueId                             { get; set; }     // Findable by id, if valueName is empty


        #region Constructors

        public ActionCustomValueBaseData()
        {

        }

        public ActionCustomValueBaseData(String valueName)
        {
            ValueName                                       = valueName;
        }

        public ActionCustomValueBaseData(Guid valueId)
        {
            ValueId                                         = valueId;
        }

        #endregion // Constructors
    
        
        #region Public methods

        public virtual ActionCustomValueBaseData Copy()
        {
            return (ActionCustomValueBaseData) this.MemberwiseClone();
        }

        #endregion 
    }
}
