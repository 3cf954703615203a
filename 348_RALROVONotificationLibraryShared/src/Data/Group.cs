using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using RALROVO.NotificationLibrary.Shared.Persistence;
using Newtonsoft.Json;

namespace RALROVO.NotificationLibrary.Shared.Data {
    /// <summary>
    /// Base group class
    /// </summary>
    public abstract class Group : IJsonType, IDataWithId {

        /// <summary>
        /// Selects how much of the group Copy duplicates, from a full serialized copy down to the
        /// scalar properties alone.
        /// </summary>
        public enum CopyType {
            FullObjectWithGraphsAndContextData,
            PartialObjectWithContextDataOnly,
            BasePropertiesOnly
        }

        #region private properties

        /// <summary>
        /// Stored under the name of the public property so the validation flag survives the JSON
        /// round trip used by a full Copy.
        /// </summary>
        [JsonProperty(PropertyName = "IsRunnableByValidation")]
        private bool m_IsRunnableByValidation;

        #endregion

        #region public properties

        public Guid Id { get; set; }
        public string Name { get; set; }
        public String Version { get; set; }
        public DateTime LastUpdate { get; set; }
        public List<IConditionEvalCtxData> ContextData { get; set; }
        public List<Graph> NotificationGraphs { get; set; }
        public bool Enabled { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// A group runs only when its last validation passed and it is enabled, so flipping Enabled
        /// alone never makes an unvalidated group runnable.
        /// </summary>
        public bool IsRunnable {
            get { return m_IsRunnableByValidation && Enabled; }
        }

        public string LastValidationMessage { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The parameterless constructor gives an empty Id and version, which ValidateAndExtend
        /// rejects until both are set.
        /// </summary>
        public Group() : this(Guid.Empty, String.Empty, String.Empty) { }

        public Group(Guid id, String version, String name) {
            NotificationGraphs = new List<Graph>();
            ContextData = new List<IConditionEvalCtxData>();
            Name = name;
            Id = id;
            Version = version;
        }
        #endregion
        /// <summary>
        /// Make a copy of base group with deep copy of all members.
        /// </summary>
        /// <param name="copyType">Specify whether copy contextData and graphs or only base properties.</param>
        /// <returns></returns>
        public virtual Group Copy(CopyType copyType) {
            // Delegates to the generic Copy with T as Group; derived groups call Copy<T> with
            // their own type to get a typed result.
            return Copy<Group>(copyType);
        }

        /// <summary>
        /// Make a copy of base group with deep copy of all members.
        /// </summary>
        /// <param name="copyType">Specify whether copy contextData and graphs or only base properties.</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        protected T Copy<T>(CopyType copyType) where T : Group {
            // Stays null for a CopyType value outside the three listed cases.
            T copyGroup = null;
            switch (copyType) {
                case CopyType.FullObjectWithGraphsAndContextData: {
                        //construct copy using full serialization/deserialization
                        var serializedGroup = Json.SerializeGroup((T)this);
                        // The full copy goes through JSON, so only members the serializer writes
                        // are carried over, including the stored validation flag.
                        copyGroup = Json.DeserializeGroup<T>(serializedGroup);
                        break;
                    }
                case CopyType.PartialObjectWithContextDataOnly:
                case CopyType.BasePropertiesOnly: {
                        //construct copy manually
                        copyGroup = (T)MemberwiseClone();

                        //don't copy graphs
                        copyGroup.NotificationGraphs = null;

                        //if only base properties, don't copy CtxDataCustom
                        if (copyType == CopyType.BasePropertiesOnly)
                            copyGroup.ContextData = null;
                        else
                            copyGroup.ContextData = new List<IConditionEvalCtxData>(ContextData.Select(x => x.Copy())); //deep copy of CtxDataCustom

                        // MemberwiseClone shares Name, Version, Comment and the other reference
                        // fields with the source; only ContextData is rebuilt, and only for the
                        // partial copy.
                        break;
                    }
            }
            return copyGroup;
        }

        /// <summary>
        /// Validates group before execution and extends a group with internal references
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns>True of group is valid to exute.</returns>
        public virtual bool ValidateAndExtend(out string errorMessage) {
            // Messages from every failing check are appended, so one call reports all problems
            // rather than stopping at the first.
            errorMessage = null;
            string tmpMsg = null;
            var isValid = true;

            //validate base group
            if (Id == Guid.Empty || String.IsNullOrEmpty(Version) || ContextData == null) {
                errorMessage += "NotificationGroup: groupId or version or contextData is not set; ";
                isValid = false;
            }

            //validate CtxDataCustom
            if (ContextData != null) {
                // Each context data entry is validated on its own, and its item ids must be
                // distinct, since items are looked up by id.
                foreach (var ctxDataCustom in ContextData) {
                    if (!ctxDataCustom.Validate(out tmpMsg)) {
                        errorMessage += tmpMsg;
                        isValid = false;
                    }
                    //unique ids in CtxDataCustom
                    if (ctxDataCustom.GetDataItemsCustomInReadLock().Count() != ctxDataCustom.GetDataItemsCustomInReadLock().Select(item => item.GetId()).Distinct().Count()) {
                        errorMessage += "ContextDataCustom has non unique items; ";
                        isValid = false;
                    }
                }
            }

            var graphResults = new List<bool>();

            // Graphs are validated only when the group is enabled; a disabled group adds a note
            // and leaves graphResults empty.
            if (Enabled) {
                if (NotificationGraphs == null) {
                    errorMessage += "NotificationGraphs is empty; ";
                    isValid = false;
                }
                if (NotificationGraphs != null) {
                    foreach (var graph in NotificationGraphs) {
                        // Graph validation receives this group so it can resolve and attach
                        // references into the group.
                        var graphResult = graph.ValidateAndExtend(this, false, out tmpMsg);
                        if (!graphResult)
                            errorMessage += string.Format("Graph id={0} is not valid: [{1}]", graph.Id, tmpMsg);
                        graphResults.Add(graphResult);
                    }
                }
            }
            else
                errorMessage += "Group is disabled, internal validation skipped; ";

            // With no graph results, for example a disabled group or an empty graph list, the
            // group is never runnable, even if the return value is true.
            m_IsRunnableByValidation = isValid && graphResults.Count > 0 && graphResults.All(x => x);
            LastValidationMessage = errorMessage;
            // The return value ignores an empty graph list, so a valid group with no graphs
            // returns true while IsRunnable stays false.
            return isValid && graphResults.All(x => x);
        }

        /// <summary>
        /// Get resolver data that can be referenced within this group
        /// </summary>
        /// <returns></returns>
        public virtual ResolverData GetResolverData() {
            // Every item is keyed "GROUP.<property>", for example "GROUP.Name".
            var result = new ResolverData("GROUP");

            // The string type is taken from String.Empty when the value is null, so the type is
            // recorded as string while the stored value stays null.
            result.Add(nameof(Name), (Name ?? String.Empty).GetType(), Name);
            result.Add(nameof(Version), (Version ?? String.Empty).GetType(), Version);
            result.Add(nameof(LastUpdate), LastUpdate.GetType(), LastUpdate);
            result.Add(nameof(Comment), (Comment ?? String.Empty).GetType(), Comment);

            return result;
        }
    }
}
