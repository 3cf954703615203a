/*
 * Produces a printable flow-document Block sized to the given available Size.
 */
using System.Windows;
using System.Windows.Documents;

namespace RALROVO.ApplicationModel
{
    public interface IPrintable
    {
        Block GetPrintBlock(Size availableSize);
    }
}
