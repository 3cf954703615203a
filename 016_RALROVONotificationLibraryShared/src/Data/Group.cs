/*
 * Describes a group of notification graphs with shared context data and decides through
 * ValidateAndExtend whether the group may run. Validation checks the group's own fields and each
 * context data entry. Then, only when the group is enabled, it validates every graph against this
 * group and stores the outcome and collected messages. Copy round-trips the group through JSON,
 * and GetResolverData exposes selected fields under the "GROUP" prefix.
 */
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using RALROVO.NotificationLibrary.Shared.Persistence;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.NotificationLibrary.Shared.Data
{
    public abstract class Group:IJsonType
    {
        /// <summary>
        /// Private but serialized through JsonProperty, so a copy keeps the validation result;
        /// false until ValidateAndExtend sets it.
        /// </summary>
        [JsonProperty(PropertyName = "IsRunnableByValidation")]
        private bool m_IsRunnableByValidation;

        public Guid Id { get; set; }

        public String Name { get; set; }

        public String Version { get; set; }

        public DateTime LastUpdate { get; set; }
                
        public List<IConditionEvalCtxData> ContextData { get; set; }

        public List<Graph> NotificationGraphs { get; set; }

        public bool Enabled { get; set; }
        
        public string Comment { get; set; }


        /// <summary>
        /// Turning Enabled off after validation makes this false without revalidating.
        /// </summary>
        public bool IsRunnable { get { return m_IsRunnableByValidation && this.Enabled; } }

        public string LastValidationMessage { get; private set; }

        #region ctor
        /// <summary>
        /// Id Guid.Empty and an empty Version are both rejected by ValidateAndExtend until set.
        /// </summary>
        public Group() : this(Guid.Empty, String.Empty, String.Empty)
        {

        }
        public Group(Guid id, String version, String name)
        {
            this.NotificationGraphs = new List<Graph>();
            this.ContextData = new List<IConditionEvalCtxData>();
            this.Name = name;
            this.Id = id;
            this.Version = version;
        }
        #endregion
        public virtual Group Copy()
        {
            return this.Copy<Group>();
        }

        /// <summary>
        /// The cast throws InvalidCastException when this instance is not a T.
        /// </summary>
        protected T Copy<T>() where T: Group
        {
            var serGroup = Json.SerializeGroup((T)this);
            return Json.DeserializeGroup<T>(serGroup);
        }

        #region Validation
        /// <summary>
        /// Messages are appended to errorMessage, which starts null. The return value needs valid
        /// group fields and no failed graph, but runnability also needs at least one graph.
        /// Example: an enabled, valid group with no graphs returns true yet stays not runnable, and
        /// a disabled valid group returns true with the skipped message.
        /// </summary>
        public virtual Boolean ValidateAndExtend(out String errorMessage)
        {
            String tmpErrorMessage = null;
            errorMessage = null;
            var isGroupValid = true;
            var isGraphsValids = new List<bool>();

            if (this.Id == Guid.Empty || String.IsNullOrEmpty(this.Version) || this.ContextData == null)
            {
                errorMessage += "NotificationGroup: groupId or version or contextData is not set; ";
                isGroupValid = false;
            }

            if (this.ContextData != null)
            {
                foreach (var conditionCtxData in this.ContextData)
                {
                    if (!conditionCtxData.Validate(out tmpErrorMessage))
                    {
                        errorMessage += tmpErrorMessage;
                        isGroupValid = false;
                    }

                    // Example: custom item ids [a, b, a] give a count of 3 against 2 distinct ids
                    // and mark the group invalid.
                    if (conditionCtxData.GetDataItemsCustomInReadLock().Count() != conditionCtxData.GetDataItemsCustomInReadLock().Select(item => item.GetId()).Distinct().Count())
                    {
                        errorMessage += "ContextDataCustom has non unique items; ";
                        isGroupValid = false;
                    }
                }
            }

            if (this.Enabled)
            {
                if (this.NotificationGraphs == null)
                {
                    errorMessage += "NotificationGraphs is emty; ";
                    isGroupValid = false;
                }

                if (this.NotificationGraphs != null)
                {   //test all NotificationGraphs
                    foreach (var notificationGraphGroup in this.NotificationGraphs)
                    {
                        // Every graph is validated even after one fails, so all their messages are
                        // collected.
                        var bIsGraphValid = notificationGraphGroup.ValidateAndExtend(this, false, out tmpErrorMessage);
                        if (!bIsGraphValid)
                        {
                            errorMessage += String.Format("Graph id={0} is not valid: [{1}]", notificationGraphGroup.Id, tmpErrorMessage);
                        }
                        isGraphsValids.Add(bIsGraphValid);
                    }
                }
            }
            else
            {
                errorMessage += "Group is disabled, internal validation skipped; ";
            }


            this.m_IsRunnableByValidation = isGroupValid && isGraphsValids.Count > 0 && isGraphsValids.All(x => x == true);
            this.LastValidationMessage = errorMessage;

            if (isGroupValid)
            {
                return isGraphsValids.All(x => x == true);
            }

            return false;
        }
        #endregion

        #region resolved data
        /// <summary>
        /// Keys become "GROUP.Name" and so on; LastUpdate is registered under its runtime type,
        /// DateTime.
        /// </summary>
        public virtual ResolverData GetResolverData()
        {
            var ret = new ResolverData("GROUP");
            ret.Add("Name", typeof(string), this.Name);
            ret.Add("Version", typeof(string), this.Version);
            ret.Add("LastUpdate", this.LastUpdate.GetType(), this.LastUpdate);
            ret.Add("Comment", typeof(string), this.Comment);

            return ret;
        }
        #endregion
    }
}
