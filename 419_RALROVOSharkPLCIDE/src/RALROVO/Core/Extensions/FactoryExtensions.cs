/*
 * Deep-copies an item through the factory, building each copy as a new Item with the source's
 * TypeId.
 */
using System.Resources;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;

namespace RALROVO.Core.Extensions
{
    public static class FactoryExtensions
    {
        public static Item DeepCopyItem(this Factory factory, Item toBeCopied)
        {
            return factory.DeepCopy(toBeCopied, t => new Item(t.TypeId), false);
        }
    }
}
