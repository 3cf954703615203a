/*
 * Document that loads itself from a Stream and stores itself to one.
 */
using System.IO;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public interface IPersistentDocument : IDocument
    {
        void LoadFrom(Stream documentData);
        void StoreTo(Stream documentData);
    }
}
