/*
 * Command metadata; SupportsCancellation defaults to true when the export leaves it out.
 */
using System.ComponentModel;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    public interface ICommandMetadata
    {
        [DefaultValue(true)]
        bool SupportsCancellation { get; }
    }
}
