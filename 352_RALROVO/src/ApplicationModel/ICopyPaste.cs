/*
 * Copy and paste of IRalrovoSerializable objects, with CanCopy and CanPaste as the matching query
 * methods.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.ApplicationModel
{
    public interface ICopyPaste
    {
        IRalrovoSerializable Copy();

        bool CanCopy();

        void Paste(IRalrovoSerializable o);

        bool CanPaste(IRalrovoSerializable o);
    }
}
