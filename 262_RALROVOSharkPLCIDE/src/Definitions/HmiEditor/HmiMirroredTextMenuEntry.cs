/*
 * A locked, leaf-only kind of HMI text menu entry. It reuses HmiTextMenuEntry, overrides only the
 * structure flags, and is built through the static Create factory.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Hmi;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class HmiMirroredTextMenuEntry : HmiTextMenuEntry, IImmutable
    {
        protected HmiMirroredTextMenuEntry(HmiTextMenuEntry parent, HmiTextEntryMirror mirror, int? insertionIndex = null, bool selectOnInit = false) :
            base(parent, null, insertionIndex, selectOnInit)
        { }

        /// <summary>
        /// Always passes a concrete insertionIndex, so entries made here never take the base
        /// class's null-index default.
        /// </summary>
        public static HmiMirroredTextMenuEntry Create(HmiTextMenuEntry parentEntry, HmiTextEntryMirror mirror, int insertionIndex, bool selectOnInit)
        {
            return new HmiMirroredTextMenuEntry(parent: parentEntry, mirror: mirror, insertionIndex: insertionIndex, selectOnInit);
        }

        #region Overrides
        #region Structure
        /// <summary>
        /// Both flags are constants, so no change of state can unlock the entry or let children be
        /// added to it.
        /// </summary>
        public override bool IsLocked => true;
        public override bool CanAddChildren => false;
        #endregion
        #endregion
    }
}
