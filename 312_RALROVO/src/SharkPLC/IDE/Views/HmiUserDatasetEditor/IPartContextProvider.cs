/*
 * Contract exposing a read-only list of virtual property definitions for parts.
 */
using System.Collections.Generic;

using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    public interface IPartContextProvider
    {
        IReadOnlyList<PropertyDefinitionBase> VirtualProperties { get; }
    }
}
