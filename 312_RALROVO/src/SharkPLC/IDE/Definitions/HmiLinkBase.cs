/*
 * Provides the abstract base for HMI links. Concrete links supply the target object,
 * serialization, cloning and path previews. The base derives a default name, a type id and the
 * string form from these and from the runtime type.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.ApplicationModel;
using Dictionary = RALROVO.Core.Extensions.Dictionary;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// This class is the parent for link classes. It implements common functionality.
    /// Also, this class encapsulates the path of the referenced member. 
    /// </summary>
    public abstract class HmiLinkBase : PropertyChangedNotifierBase, IHmiLinkBase
    {
        #region Common functionality

        public abstract object TargetObject { get; }

        public virtual string DefaultName
        {
            // Defaults to the runtime class name, so each subclass gets its own name without
            // overriding.
            get { return GetType().Name; }
        }

        public Guid TypeId
        {
            // Read from the SerializationGuid attribute of the runtime type, not of this base
            // class.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public override string ToString()
        {
            // The string form is the full path preview, and HmiExportOffsetCache builds its keys
            // from it. Unless a subclass overrides ToString, two links with the same preview
            // therefore share cache entries for a controller.
            return FullPathPreview;
        }

        #endregion

        #region IRalrovoSerializable impl

        public abstract void ReadFrom(IReader reader);
        public abstract void WriteTo(IWriter writer);
        public abstract object Clone();

        public abstract string PathPreview { get; }
        public abstract string FullPathPreview { get; }

        #endregion
    }
}
