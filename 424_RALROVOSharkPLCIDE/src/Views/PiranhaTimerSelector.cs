/*
 * Pairs a timer with a Selected flag that raises change notification. Generate creates one
 * selector per timer and marks those whose Id is in selectedIds. ToSelectedId turns selectors back
 * into ids in collection order, and ids without a matching timer are dropped. Clone copies the
 * flag but shares the same Timer instance.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class PiranhaTimerSelector : ViewModelBase, ICloneable
    {
        private bool m_Selected = false;
        public bool Selected { get { return m_Selected; } set { DoPropertyChange(ref m_Selected, nameof(Selected), value); } }
        public PiranhaTimer Timer { get; private set; }

        /// <summary>
        /// Only Generate and Clone create instances.
        /// </summary>
        private PiranhaTimerSelector()
        {
        }

        public static PiranhaTimerSelector[] Generate(int[] selectedIds, PiranhaTimer[] timerCollection)
        {
            return timerCollection.Select(timer => new PiranhaTimerSelector
            {
                Timer = timer,
                Selected = selectedIds.Contains(timer.Id)
            }).ToArray();
        }

        /// <summary>
        /// For example, timers with ids 1, 2 and 3, where 3 and 1 are selected, give [1, 3].
        /// </summary>
        public static int[] ToSelectedId(PiranhaTimerSelector[] infos)
        {
            return infos.Where(info => info.Selected).Select(info => info.Timer.Id).ToArray();
        }

        public object Clone()
        {
            return new PiranhaTimerSelector()
            {
                Timer = Timer,
                Selected = Selected
            };
        }
    }
}
