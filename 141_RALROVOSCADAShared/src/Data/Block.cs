/*
 * Keeps a data point's block definition (restrictions and optional condition), its configured
 * blocks and its current block status. UpdateBlockStatus recomputes the four block bits: each bit
 * is raised only when it is configured, its restriction allows it, and, for the conditional bits,
 * the condition holds. Any change first marks the parent data point as changed and then notifies
 * subscribers. Subscribing and unsubscribing take the parent's sync lock themselves; the other
 * members rely on the caller already holding that lock.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Contains all blocks of <see cref="DataPoint"/>.
    /// All .Block* fields may only be accessed @ <see cref="DataPoint"/> level from under <see cref="DataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints"/> lock
    /// With the only exception: .BlockCondition init @ SDB load and @ SDB save except of insert operation.
    /// </summary>
    [SerializationGuid("816E0813-804C-4505-A2E6-C6D16EF81712")]
    public class Block : IRalrovoSerializable
    {
        private const string XmlNamespace = "http://dev.example/scada/datapoints";

        private DataPoint m_ParentDataPoint;

        /// <summary>
        /// The configuration is left at its default, NoBlocks (0), until it is set or read.
        /// </summary>
        public Block(DataPoint parentDataPoint)
        {
            m_ParentDataPoint = parentDataPoint;

            m_BlockDefinition = BlockDefinition.Default;
            m_BlockStatus = BlockStatus.NoBlock;
        }

        private BlockDefinition m_BlockDefinition;

        public BlockDefinition BlockDefinition
        {
            get { return m_BlockDefinition; }
            set { m_BlockDefinition = value; }
        }

        private BlockConfiguration m_BlockConfiguration;

        /// Must be called under Block&Alarm sync-lock
        public BlockConfiguration BlockConfiguration_ReqSyncLockForAlarmAndBlockLock
        {
            get { return m_BlockConfiguration; }
            set { m_BlockConfiguration = value; }
        }

        private BlockStatus m_BlockStatus;

        /// Must be called under Block&Alarm sync-lock
        public BlockStatus BlockStatus_ReqSyncLockForAlarmAndBlockLock
        {
            get { return m_BlockStatus; }
            // Compares the state and all four set times, so a change to a time alone also raises
            // the notification.
            set
            {
                if (m_BlockStatus != value)
                {
                    m_BlockStatus = value;
                    LaunchBlockStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
                }
            }
        }

        /// Use just on startup
        public void InitStatus_UseJustOnStartup(BlockStatus status)
        {
            // Assigns the status without comparing it and without notifying the parent or
            // subscribers.
            m_BlockStatus = status;
        }

        private event BlockStatusChangedDelegate BlockStatusChangedWorker;

        /// <summary>
        /// Custom accessors serialise changes to the handler list on the parent data point's
        /// alarm-and-block lock.
        /// </summary>
        public event BlockStatusChangedDelegate BlockStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock
        {
            add
            {
                lock (m_ParentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    BlockStatusChangedWorker += value;
                }
            }
            remove
            {
                lock (m_ParentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    BlockStatusChangedWorker -= value;
                }
            }
        }

        /// <summary>
        /// SetChange on the parent runs before the subscribers are called. Handlers receive the new
        /// status while the caller still holds the lock.
        /// </summary>
        private void LaunchBlockStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock()
        {
            if (m_ParentDataPoint != null)
            {
                m_ParentDataPoint.SetChange();
            }

            if (BlockStatusChangedWorker != null)
            {
                BlockStatusChangedWorker(m_BlockStatus);
            }
        }

        /// <summary>
        /// Raises the bit only when activate is true, every bit of activateOnThisConfig is
        /// configured, and every bit of neededRestriction is allowed. For example, configuration
        /// PermanentAlarmBlock (0x1) with restrictions AlarmBlockAllowed (0x3) gives 0x1 &amp; 0x1
        /// == 0x1 and 0x1 &amp; 0x3 == 0x1, so the bit is set. If any test fails, the bit is
        /// cleared instead.
        /// </summary>
        private void SetBlock_ReqSyncLockForAlarmAndBlockLock(DateTime utcNow,
            bool activate, BlockConfiguration activateOnThisConfig, BlockRestrictions neededRestriction,
            BlockState blockState, ref DateTime blockSetTime)
        {
            if (activate &&
                (activateOnThisConfig & m_BlockConfiguration) == activateOnThisConfig && 
                (neededRestriction & m_BlockDefinition.Restrictions) == neededRestriction)
            {
                // The set time is taken only when the bit goes from off to on, so it keeps the
                // moment the block started.
                if ((m_BlockStatus.State & blockState) == 0)
                {
                    m_BlockStatus.State |= blockState;
                    blockSetTime = DateTime.UtcNow;
                }
            }
            else
            {
                ClearBlock_ReqSyncLockForAlarmAndBlockLock(blockState, ref blockSetTime);
            }
        }

        /// <summary>
        /// Acts only when every bit of blockState is set. It then removes those bits and resets
        /// their time to DateTime.MinValue.
        /// </summary>
        private void ClearBlock_ReqSyncLockForAlarmAndBlockLock(BlockState blockState, ref DateTime blockSetTime)
        {
            if ((m_BlockStatus.State & blockState) == blockState)
            {
                m_BlockStatus.State &= ~blockState;
                blockSetTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Writes the bits and times straight into m_BlockStatus instead of going through the
        /// property setter, so at most one notification is raised per call.
        /// </summary>
        public void UpdateBlockStatus_ReqSyncLockForAlarmAndBlockLock(DateTime utcNow)
        {
            BlockState oldState = m_BlockStatus.State;

            // Optimize for performance - for the beginning evaluate just the fast situation without block conditions, then the situation with block conditions
            SetBlock_ReqSyncLockForAlarmAndBlockLock(utcNow, true, BlockConfiguration.PermanentFunctionBlock,
                BlockRestrictions.PermanentFunctionBlockAllowed, BlockState.PermanentFunctionBlock, ref m_BlockStatus.PermanentFunctionBlockSetTime);
            SetBlock_ReqSyncLockForAlarmAndBlockLock(utcNow, true, BlockConfiguration.PermanentAlarmBlock, 
                BlockRestrictions.PermanentAlarmBlockAllowed, BlockState.PermanentAlarmBlock, ref m_BlockStatus.PermanentAlarmBlockSetTime);

            // Without a condition, both conditional calls are skipped, so the conditional bits
            // keep whatever value they already had.
            if (m_BlockDefinition.BlockCondition != null)
            {
                bool conditionHolds = m_BlockDefinition.BlockCondition.ConditionHolds();
                SetBlock_ReqSyncLockForAlarmAndBlockLock(utcNow, conditionHolds, BlockConfiguration.ConditionalFunctionBlock, 
                    BlockRestrictions.ConditionalFunctionBlockAllowed, BlockState.ConditionalFunctionBlock, ref m_BlockStatus.ConditionalFunctionBlockSetTime);
                SetBlock_ReqSyncLockForAlarmAndBlockLock(utcNow, conditionHolds, BlockConfiguration.ConditionalAlarmBlock, 
                    BlockRestrictions.ConditionalAlarmBlockAllowed, BlockState.ConditionalAlarmBlock, ref m_BlockStatus.ConditionalAlarmBlockSetTime);
            }

            // Only the state flags are compared here, so a change to a set time alone does not
            // notify.
            if (oldState != m_BlockStatus.State)
            {
                LaunchBlockStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
            }
        }

        /// <summary>
        /// Tells about the block status.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} [{1}]", m_BlockStatus, m_BlockDefinition);
        }

        #region Serialization support
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public string DefaultName
        {
            get
            {
                return "block";
            }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing configuration attribute reads as NoBlocks. The definition and status are
            // read as nested objects.
            m_BlockConfiguration = reader.ReadValueAsAttribute(XmlNamespace, "cfg", BlockConfiguration.NoBlocks);
            m_BlockDefinition = reader.ReadObject<BlockDefinition>(XmlNamespace, "def");
            m_BlockStatus = reader.ReadObject<BlockStatus>(XmlNamespace, "status");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(XmlNamespace, "cfg", m_BlockConfiguration, BlockConfiguration.NoBlocks);
            writer.WriteObject(XmlNamespace, "def", m_BlockDefinition);
            writer.WriteObject(XmlNamespace, "status", m_BlockStatus);
        }
        #endregion
    }
}
