/*
 * Exposes a non-generic sequence of items for a view.
 */
using System.Collections;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    interface ICollectionView
    {
        IEnumerable Items { get; }
    }
}
