/*
 * Reads an item's Guid through ItemProperties.IdProperty, returning Guid.Empty for a null item
 * instead of throwing.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;
using System;

namespace RALROVO.Core.Extensions.HmiEditor
{
    public static class ItemExtensions
    {
        public static Guid GetDeviceId(this Item target)
        {
            return target != null ? (((PropertyDefinitionBase<Guid>)ItemProperties.IdProperty).Get(target)) : Guid.Empty;
        }
    }
}
