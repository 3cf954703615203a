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
    /// Time elapsed condition model
    /// </summary>
    [Undoable]
    [SinglePropertyView("Delay")]
    [SerializationGuid("F4DF465F-273E-4c23-AC4C-CF9E2E7C7A33")]
    public class TimeElapsedConditionModel : RALROVO.AlarmServer.Messaging.DataModel.ConditionModel
    {
        #region Private members
        private TimeSpan m_Delay;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the delay.
        /// </summary>
        /// <value>Delay.</value>
        [UndoableProperty]
        public TimeSpan Delay
        {
            get
            {
                return this.m_Delay;
            }
            set
            {
                // Passing the name "Delay" ties the undo record and change notification to this
                // property.
                DoPropertyChange(ref this.m_Delay, "Delay", value);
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
            base.ReadFromCore(reader);
            // A missing "delay" attribute gives a zero delay, and the name must stay "delay" to
            // match WriteToCore.
            Delay = reader.ReadValueAsAttribute<TimeSpan>("todo", "delay",TimeSpan.Zero);
        }
        /// <summary>
        /// Writes object attributes and child nodes to <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer"></param>
        protected override void WriteToCore(IWriter writer)
        {
            base.WriteToCore(writer);
            writer.WriteValueAsAttribute<TimeSpan>("todo", "delay", Delay);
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
            // This condition holds only a delay value, so it never accepts pasted nodes.
            return false;
        }
        #endregion
    }
}
