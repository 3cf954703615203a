#region USING_DIRECTIVES

using System;

#endregion

namespace RALROVO.SCADA.Modules.Notifications.Data
{
    /// <summary>
    /// Both store flags can be set independently; nothing here stops a data point from being marked
    /// for adding and removal at once.
    /// </summary>
    internal class SubscriptionDp
    {
        #region PUBLIC_DATA

        /// <summary>
        ///     Indica all'Alarmng_Server che questo campione deve essere aggiunto allo store
        /// </summary>
        public bool DpToAddToStoreWhenUpdate;

        /// <summary>
        ///     Indica all'Alarmng_Server che questo campione deve essere rimosso dallo store
        /// </summary>
        public bool DpToRemFromStoreWhenUpdate;

        /// <summary>
        ///     Id dp [PK]
        /// </summary>
        public Guid DpId;

        /// <summary>
        /// Id is separate from DpId, which identifies the data point itself.
        /// </summary>
        public int Id;

        #endregion
    }
}
