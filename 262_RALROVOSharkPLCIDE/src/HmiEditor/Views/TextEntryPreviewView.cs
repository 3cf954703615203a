/*
 * One LCD preview row for a menu entry. It caches the gadget's FormatForLcd text padded to the
 * row's max length, shows the part that fits, and exposes the rest as Overlap. It listens to the
 * gadget's FormatForLcd and to the entry's own property changes, recomputes the cache in
 * UpdatePreviewString, and raises change for both display properties. UpdateOverlap lets the
 * owning preview change the max length later.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
    using System;

    public class TextEntryPreviewView : RALROVO.ApplicationModel.View.TreeModelViewModelSlim<HmiTextMenuEntry>, IHmiTextEditorPreviewView
    {
        public TextEntryPreviewView(HmiTextMenuEntry entry, int maxLength)
            : base(HmiEditorPreviewView.DefaultViewKey, entry)
        {
            // m_MaxLength must be set before UpdatePreviewString, because the padding uses it.
            this.m_MaxLength = maxLength;
            this.UpdatePreviewString();
            this.InitGadgetSubscription();
        }

        private void InitGadgetSubscription()
        {
            // The old subscription is disposed first, so after a gadget swap the row stops
            // reacting to the old gadget.
            if (this.m_GadgetSubscription != null)
            {
                this.m_GadgetSubscription.Dispose();
                this.m_GadgetSubscription = null;
            }

            var gadget = this.WrappedItem.Gadget;
            if (gadget != null)
            {
                // Gadget changes are routed through OnWrappedItemPropertyChanged under the name
                // "FormatForLcd", so they share one update path.
                m_GadgetSubscription = new CompoundDisposable<IDisposable>(
                    gadget.AddPropertyChangedHandler(
                        x => this.OnWrappedItemPropertyChanged("FormatForLcd"),
                        "FormatForLcd"));
            }
        }

        public string FullFormattingStringLcd
        {
            get
            {
                // A max length of zero or less shows nothing.
                if (this.m_MaxLength <= 0)
                {
                    return string.Empty;
                }

                //Always fill it up
                var fullText = this.m_FullFormattingStringLcd;
                // Example with max length 10 and the text "Temperature 42": an openable gadget
                // shows "Temperatu>", and otherwise the row shows "Temperatur". With no text it
                // shows 10 spaces.
                if (fullText == null)
                {
                    //no string - but make sure to display max length with whitespaces
                    return new string(' ', this.m_MaxLength);
                }

                //Calculate length of string to display
                if (this.m_HasOpenableGadget)
                {
                    //display >
                    //scrap length by one (easier handling)
                    return fullText.Substring(0, Math.Min(fullText.Length, this.m_MaxLength - 1)) + '>';
                }

                //just show normal
                return fullText.Substring(0, Math.Min(fullText.Length, this.m_MaxLength));
            }
        }

        public HmiTextMenuEntry PreviewedEntry
        {
            get
            {
                return this.WrappedItem;
            }
        }

        public bool IsMoved { get; set; }

        public string Overlap
        {
            get
            {
                // Overlap is the part cut off by FullFormattingStringLcd. With the same example it
                // is "re 42" when openable and "e 42" otherwise, and it is empty when the text
                // fits.
                if (this.m_FullFormattingStringLcd == null)
                {
                    //can happen!First detection of field length when still no preview string is available
                    return string.Empty;
                }
                else
                {
                    // The '>' takes one column, so the cut starts at max length minus 1.
                    if (this.m_HasOpenableGadget)
                    {
                        //display >
                        //scrap length by one (easier handling)
                        if (this.m_MaxLength - 1 < this.m_FullFormattingStringLcd.Length)
                        {
                            // Max guards the case of max length 0, where minus 1 would be an
                            // invalid start index.
                            return this.m_FullFormattingStringLcd.Substring(Math.Max(0, this.m_MaxLength - 1));
                        }
                    }
                    else
                    {
                        if (this.m_MaxLength < this.m_FullFormattingStringLcd.Length)
                        {
                            return this.m_FullFormattingStringLcd.Substring(this.m_MaxLength);
                        }
                    }
                }

                //default
                return string.Empty;
            }
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Change is raised only when the cached text actually differs.
            if (propertyName == "FormatForLcd")
            {
                if (this.UpdatePreviewString())
                {
                    this.RaisePropertyChanged("FullFormattingStringLcd");
                    this.RaisePropertyChanged("Overlap");
                }
            }

            // Openability moves the cut point even when the text is unchanged, so change is always
            // raised here.
            if (propertyName == "HasOpenableGadget")
            {
                this.UpdatePreviewString();
                this.RaisePropertyChanged("FullFormattingStringLcd");
                this.RaisePropertyChanged("Overlap");
            }

            // A new gadget needs a new subscription before the text is re-read, otherwise later
            // FormatForLcd changes would be missed.
            if (propertyName == HmiTextProperties.TextGadget.Name)
            {
                //gadget changed - resubscribe change event
                this.InitGadgetSubscription();

                // invoke update in any case (also when both changes come together
                if (this.UpdatePreviewString())
                {
                    this.RaisePropertyChanged("FullFormattingStringLcd");
                    this.RaisePropertyChanged("Overlap");
                }
            }
        }

        /// <summary>
        /// Returns true when the shown text may have changed. With no gadget it returns true and
        /// clears the old values.
        /// </summary>
        private bool UpdatePreviewString()
        {
            // With no gadget the cache is cleared, so the row shows only spaces and an empty
            // overlap.
            if (this.WrappedItem.Gadget == null)
            {
                this.m_FullFormattingStringLcd = null;
                this.m_HasOpenableGadget = false;
                return true;
            }

            this.m_HasOpenableGadget = this.WrappedItem.HasOpenableGadget;
            var newString = this.WrappedItem.Gadget.FormatForLcd;
            // Example: "Temp" with max length 10 becomes "Temp" plus 6 spaces, and longer text
            // stays as it is. The cached text is therefore never shorter than the max length.
            newString = newString.PadRight(Math.Max(this.m_MaxLength, newString.Length), ' ');
            // The comparison uses the padded text, so a change in length alone can count as a
            // change.
            if (newString != this.m_FullFormattingStringLcd)
            {
                this.m_FullFormattingStringLcd = newString;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update internal values to control how much of the string shall be shown
        /// </summary>
        public void UpdateOverlap(int newMaxLength)
        {
            // An unchanged length does nothing and raises no change.
            if (this.m_MaxLength != newMaxLength)
            {
                this.m_MaxLength = newMaxLength;
                // The cache is padded again to the new length before the display properties are
                // re-read.
                this.UpdatePreviewString(); //ensure string is ok with actual max length 
                this.RaisePropertyChanged("FullFormattingStringLcd");
                this.RaisePropertyChanged("Overlap");
            }
        }

        private IDisposable m_GadgetSubscription;

        private bool m_HasOpenableGadget;

        /// <summary>
        /// Padded FormatForLcd text, or null while the entry has no gadget.
        /// </summary>
        private string m_FullFormattingStringLcd;

        /// <summary>
        /// Comes from the update's warning length.
        /// </summary>
        private int m_MaxLength;
    }
}
