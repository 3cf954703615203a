/*
 * Named shortcuts for ModeManager's two keyed current-mode slots, "editing" and "gui". They also
 * provide a test for whether a mode is current in either slot of the global ModeManager.
 */
using RALROVO.ApplicationModel.Infrastructure;
using System;

namespace RALROVO.Core.Extensions
{
    public static class ModeManagerExtensions
    {

        public static ModeIdentity GetEditingMode(this ModeManager manager)
        {
            return manager.GetCurrent("editing");
        }

        public static void SetEditingMode(this ModeManager manager, ModeIdentity mode)
        {
            manager.SetCurrent("editing", mode);
        }

        public static ModeIdentity GetGuiMode(this ModeManager manager)
        {
            return manager.GetCurrent("gui");
        }

        public static void SetGuiMode(this ModeManager manager, ModeIdentity mode)
        {
            manager.SetCurrent("gui", mode);
        }

        /// <summary>
        /// Checks GlobalContext.ModeManager, not a passed manager, and is true when mode equals the
        /// current gui mode or the current editing mode; Object.Equals also handles null values.
        /// </summary>
        public static bool IsCurrent(this ModeIdentity mode)
        {
            return Object.Equals(GlobalContext.ModeManager.GetCurrent("gui"), mode)
                || Object.Equals(GlobalContext.ModeManager.GetCurrent("editing"), mode);
        }
    }



}
