using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Represents all textual HMI gadgets.
    /// </summary>
    public interface IHmiTextGadget
        : IHmiGadget, System.ComponentModel.INotifyPropertyChanged
    {
        #region properties

        /// <summary>
        /// Whether child gadgets can be added to this instance.
        /// </summary>
        bool CanAddChildren { get; }

        /// <summary>
        /// Lock state of the gadget, settable by callers.
        /// </summary>
        bool IsLocked
        {
            get;
            set;
        }

        /// <summary>
        /// String used for graphical representation in device specific lcd (ex. "{:5.2f}").
        /// </summary>
        string FormatForLcd { get; }

        /// <summary>
        /// Returns the lcd format string as it would be if prop had newValue, e.g. to preview a
        /// change before it is applied.
        /// </summary>
        string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue);

        /// <summary>
        /// String used for representation into memory, text template exports, ....
        /// </summary>
        string GetPreviewExportString();

        HmiPropertyInheritanceInfo InheritanceInfo { get; }

        IHmiTextGadgetDefinition GadgetDefinition { get; }

        /// <summary>
        /// Decides per property whether copying it to targetGadget is allowed, either as a direct
        /// value or otherwise.
        /// </summary>
        bool ShouldCopyPropertyToAnotherGadget(PropertyDefinitionBase prop, IHmiTextGadget targetGadget, bool asDirectValue);

        bool CanPastePropertyFromAnotherGadget(PropertyDefinitionBase prop, IHmiTextGadget sourceGadget);

        /// <summary>
        /// Properties that hold variable links of this gadget.
        /// </summary>
        PropertyDefinitionBase[] GetLinkProperties();

        void SetParent(HmiTextMenuEntry parentEntry);

        /// <summary>
        /// Returns false when no parent entry is known.
        /// </summary>
        bool TryGetParent(out HmiTextMenuEntry parentEntry);

        #endregion
    }
}
