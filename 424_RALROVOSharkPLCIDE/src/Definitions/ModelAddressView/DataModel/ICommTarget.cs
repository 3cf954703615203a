/*
 * A cloneable, serializable communication target that exposes text for display.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
    public interface ICommTarget : ICloneable, IRalrovoSerializable
    {
        string DisplayValue { get; }
    }
}
