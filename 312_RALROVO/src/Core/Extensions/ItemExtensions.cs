/*
 * Reads an item's Id property as its device id, returning Guid.Empty when the item is null.
 */
namespace RALROVO.Core.Extensions
{
    using System;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.SharkPLC.IDE.Definitions;

    public static class ItemExtensions
	{
		public static Guid GetDeviceId(this Item target) => target != null ? ItemProperties.IdProperty.Get(target) : Guid.Empty;
	}
}
