using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor
{
    /// <summary>
    /// The message of the system date/time gadget's connection check (its connection has to be a
    /// controller's variable reached through the device).
    /// </summary>
    public static class DeviceLinkValidationErrors
    {
        public static string EntryHasToBeOfTypeControllerVariable => GT._("The connection has to be a variable of a controller.");
    }

    /// <summary>
    /// A link to a template, which the connection check refuses; no link of the HMI modules is one.
    /// </summary>
    public interface IHmiTemplateLink
    {
    }
}
