/*
 * Pairs a ValueHistoryDescriptor with the history provider that serves it.
 */
namespace RALROVO.SCADA.Shared.History
{
    public interface IValuePropertyHistoryRegister
    {
        void Add(ValueHistoryDescriptor descriptor, IValuePropertyHistoryProvider provider);
    }
}
