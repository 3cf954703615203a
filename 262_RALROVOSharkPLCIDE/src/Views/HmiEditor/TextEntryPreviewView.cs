/*
 * Shows one menu entry as an LCD preview row. The gadget's FormatForLcd text is cut to the row
 * width for FullFormattingStringLcd, and whatever is cut off is reported as Overlap. When the
 * entry has an openable gadget, the last column is kept for a ">" marker. UpdatePreviewString
 * keeps a copy of the text padded to at least the width. That copy is refreshed when the gadget,
 * its FormatForLcd, HasOpenableGadget or the width changes, and both strings raise change
 * notifications afterwards.
 */
using System.Linq;
using System;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public class TextEntryPreviewView : TreeModelViewModelSlim<HmiTextMenuEntry>, IHmiTextEditorPreviewView
    {
        int m_MaxLength;
        bool m_HasOpenableGadget;
        string m_FullFormattingStringLcd;
        /// <summary>
        /// Watches FormatForLcd on the entry's current gadget; it is replaced whenever the entry's
        /// TextGadget changes.
        /// </summary>
        IDisposable m_GadgetSubscription;

        public TextEntryPreviewView(HmiTextMenuEntry entry, int maxLength)
            : base(HmiEditorPreviewView.DefaultViewKey, entry)
        {
            m_MaxLength = maxLength;
            UpdatePreviewString();
            InitGadgetSubscription();
        }

        private void InitGadgetSubscription()
        {
            if (m_GadgetSubscription != null)
            {
                m_GadgetSubscription.Dispose();
                m_GadgetSubscription = null;
            }
            var gadget = WrappedItem.Gadget;
            if (gadget != null)
            {
                // Routes gadget changes into OnWrappedItemPropertyChanged under the FormatForLcd
                // name, so one handler serves both entry and gadget changes.
                m_GadgetSubscription = CompoundDisposable.Create(new[] { gadget.AddPropertyChangedHandler(x => OnWrappedItemPropertyChanged(nameof(HmiTextGadgetBase.FormatForLcd)), nameof(HmiTextGadgetBase.FormatForLcd)),
                    m_GadgetSubscription }.Where(subscription => subscription != null));
            }
        }

        /// <summary>
        /// Width 0 gives an empty string, and no gadget gives a row of spaces. With width 10,
        /// "Temperature" shows as "Temperatu&gt;" when openable and "Temperatur" otherwise.
        /// </summary>
        public string FullFormattingStringLcd
        {
            get
            {
                if (m_MaxLength <= 0)
                {
                    return string.Empty;
                }
                if (m_FullFormattingStringLcd == null)
                {
                    return new string(' ', m_MaxLength);
                }
                else
                {
                    if (m_HasOpenableGadget)
                    {
                        return m_FullFormattingStringLcd.Substring(0, Math.Min(m_FullFormattingStringLcd.Length, m_MaxLength - 1)) + ">";
                    }
                    else
                    {
                        return m_FullFormattingStringLcd.Substring(0, Math.Min(m_FullFormattingStringLcd.Length, m_MaxLength));
                    }
                }
            }
        }

        public HmiTextMenuEntry PreviewedEntry
        {
            get { return WrappedItem; }
        }

        public bool IsMoved { get; set; }

        /// <summary>
        /// This is the text beyond what FullFormattingStringLcd shows. For "Temperature" at width
        /// 10 it is "re" when openable and "e" otherwise. Because the stored text is padded to the
        /// width, Overlap is empty unless the gadget text is longer than the row.
        /// </summary>
        public string Overlap
        {
            get
            {
                if (m_FullFormattingStringLcd == null)
                {
                    return string.Empty;
                }
                if (m_HasOpenableGadget)
                {
                    if (m_MaxLength - 1 < m_FullFormattingStringLcd.Length)
                    {
                        return m_FullFormattingStringLcd.Substring(Math.Max(0, m_MaxLength - 1));
                    }
                }
                else
                {
                    if (m_MaxLength < m_FullFormattingStringLcd.Length)
                    {
                        return m_FullFormattingStringLcd.Substring(Math.Max(0, m_MaxLength));
                    }
                }
                return string.Empty;
            }
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            if (propertyName == nameof(HmiTextGadgetBase.FormatForLcd))
            {
                if (UpdatePreviewString())
                {
                    RaisePropertyChanged(nameof(FullFormattingStringLcd));
                    RaisePropertyChanged(nameof(Overlap));
                }
            }
            // Events are raised unconditionally because the flag changes the output even when the
            // stored text does not, and UpdatePreviewString reports only text changes.
            if (propertyName == nameof(HmiTextMenuEntry.HasOpenableGadget))
            {
                UpdatePreviewString();
                RaisePropertyChanged(nameof(FullFormattingStringLcd));
                RaisePropertyChanged(nameof(Overlap));
            }
            if (propertyName == HmiTextProperties.TextGadget.Name)
            {
                // Resubscribes before refreshing, so the new gadget's text and later changes are
                // both picked up.
                InitGadgetSubscription();
                if (UpdatePreviewString())
                {
                    RaisePropertyChanged(nameof(FullFormattingStringLcd));
                    RaisePropertyChanged(nameof(Overlap));
                }
            }
        }

        /// <summary>
        /// Returns true when the stored text changed, or whenever no gadget is present. A change of
        /// m_HasOpenableGadget alone returns false.
        /// </summary>
        bool UpdatePreviewString()
        {
            // With no gadget, the stored text and flag are cleared, and true asks listeners to
            // refresh.
            if (WrappedItem.Gadget == null)
            {
                m_FullFormattingStringLcd = null;
                m_HasOpenableGadget = false;
                return true;
            }
            m_HasOpenableGadget = WrappedItem.HasOpenableGadget;
            var lcdText = WrappedItem.Gadget.FormatForLcd;
            // Pads short text up to the width, so "Hi" at width 5 becomes "Hi   "; longer text is
            // kept whole so that Overlap can report the rest.
            lcdText = lcdText.PadRight(Math.Max(m_MaxLength, lcdText.Length), ' ');
            if (lcdText != m_FullFormattingStringLcd)
            {
                m_FullFormattingStringLcd = lcdText;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both events are raised even if the padded text is unchanged, because the cut point moves
        /// with the width.
        /// </summary>
        public void UpdateOverlap(int newMaxLength)
        {
            if (m_MaxLength != newMaxLength)
            {
                m_MaxLength = newMaxLength;
                UpdatePreviewString();
                RaisePropertyChanged(nameof(FullFormattingStringLcd));
                RaisePropertyChanged(nameof(Overlap));
            }
        }
    }
}
