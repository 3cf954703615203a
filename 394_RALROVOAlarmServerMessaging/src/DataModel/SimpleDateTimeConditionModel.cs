using System;

using RALROVO.Core.UndoRedo;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.WrapperViews;
using RALROVO.DataModel;

using RALROVO.Core.Persistence.Serialization;
namespace RALROVO.AlarmServer.Messaging.DataModel 
{
    /// <summary>
    /// Simple date time condition model
    /// </summary>
    [RALROVO.DataModel.UndoRedo.Undoable]
    [SinglePropertyView("FromTime")]
    [SinglePropertyView("ToTime")]
    [SinglePropertyView("DayOfWeek")]
    [SerializationGuid("1BF9231B-310C-4256-BF7B-131D3BAEA896")]
    public class SimpleDateTimeConditionModel : RALROVO.AlarmServer.Messaging.DataModel.ConditionModel
    {
        #region Private members
        private TimeSpan m_FromTime;
        private TimeSpan m_ToTime;
        private DayOfWeek m_DayOfWeek;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the time from.
        /// </summary>
        /// <value>From time.</value>
        [UndoableProperty]
        public TimeSpan FromTime
        {
            get
            {
                return this.m_FromTime;
            }
            set
            {
                // DoPropertyChange is given the property name so the undo record and change
                // notification refer to "FromTime".
                DoPropertyChange(ref this.m_FromTime, "FromTime", value);
            }
        }
        /// <summary>
        /// Gets or sets to time.
        /// </summary>
        /// <value>To time.</value>
        [UndoableProperty]
        public TimeSpan ToTime
        {
            get
            {
                return this.m_ToTime;
            }
            set
            {
                DoPropertyChange(ref this.m_ToTime, "ToTime", value);
            }
        }
        /// <summary>
        /// Gets or sets the day of week.
        /// </summary>
        /// <value>Day name.</value>
        [UndoableProperty]
        public DayOfWeek DayOfWeek
        {
            get
            {
                return this.m_DayOfWeek;
            }
            set
            {
                DoPropertyChange(ref this.m_DayOfWeek, "DayOfWeek", value);
            }
        }
        #endregion

        #region Implementation of ISerializable
        /// <summary>
        /// Reads object attributes and child nodes from <paramref name="reader"/>.
        /// </summary>
        /// <param name="reader"></param>
        protected override void ReadFromCore(IReader reader)
        {
            // Base attributes are read first so that this class reads its own attributes in the
            // same order WriteToCore writes them.
            base.ReadFromCore(reader);
            // Attribute names "from", "to" and "dow" must match those written in WriteToCore, or
            // saved values read back as their defaults.
            FromTime = reader.ReadValueAsAttribute<TimeSpan>("todo", "from",TimeSpan.Zero);
            ToTime = reader.ReadValueAsAttribute<TimeSpan>("todo", "to",TimeSpan.Zero);
            DayOfWeek = reader.ReadValueAsAttribute<DayOfWeek>("todo", "dow",DayOfWeek.Monday);
        }
        /// <summary>
        /// Writes object attributes and child nodes to <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer"></param>
        protected override void WriteToCore(IWriter writer)
        {
            base.WriteToCore(writer);
            writer.WriteValueAsAttribute<TimeSpan>("todo", "from", FromTime);
            writer.WriteValueAsAttribute<TimeSpan>("todo", "to", ToTime);
            writer.WriteValueAsAttribute<DayOfWeek>("todo", "dow", DayOfWeek);
        }
        #endregion

        #region Implementation of NodeDataModel

        /// <summary>
        /// Determines if this node can paste the specified data model.
        /// </summary>
        /// <param name="o">The data model.</param>
        /// <returns>true if paste permitted.</returns>
        public override bool CanPaste(IRalrovoSerializable o)
        {
            // A time condition has no child nodes, so nothing can ever be pasted into it.
            return false;
        }
        #endregion
    }
}
