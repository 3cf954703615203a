using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// The factory of document items (written from its callers, e.g. 419's
    /// Factory.Current.Create("terminal", NameProperty, "Terminal")): every type id makes an Item
    /// of that id (exported through Factory's InheritedExport).
    /// </summary>
    public class ItemFactory : Factory
    {
        protected internal override Type GetTypeFromId(string id)
        {
            return typeof(Item);
        }
    }
}
