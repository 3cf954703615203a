/*
 * The shared contract every HMI link builds on: serializable, cloneable and raising change
 * notifications. It exposes the object the link targets and a preview string of its path.
 */
using System;
using System.ComponentModel;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public interface IHmiLinkBase : IRalrovoSerializable, INotifyPropertyChanged, INotifyPropertyChanging, ICloneable
    {
        object TargetObject { get; }

        string PathPreview { get; }
    }
}
