/*
 * Immutable pair of a controller type name and its default channel, set once in the constructor
 * and only readable afterwards.
 */
using System;

namespace RALROVO.NotificationLibrary.Shared.Action {
    public class ActionControllerInitializer {

        #region public properties

        public String Type { get; private set; }

        public String DefaultChannel { get; private set; }
        #endregion


        public ActionControllerInitializer(String type, String defaultChannel) {
            Type = type;
            DefaultChannel = defaultChannel;
        }
    }
}
