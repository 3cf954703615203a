using System;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.BacnetServerEditor {
   /// <summary>
   /// Interface for the BACNet server variable editor.
   /// </summary>
   public interface IBacnetServerVariablesEditorItemView : ApplicationModel.IActivable,
      ApplicationModel.IViewModel, ApplicationModel.ISelectable, ApplicationModel.IGuiContextProvider,
      ApplicationModel.ICommandable, ApplicationModel.IDeletable, ApplicationModel.IChild<Object>, IDisposable {
      /// <summary>
      /// Gets the wrapped variable or object
      /// </summary>
      /// <value>
      /// The wrapped var or object.
      /// </value>
      Object WrappedItem { get; }

      /// <summary>
      /// Gets the identifier of the state variable.
      /// </summary>
      /// <value>
      /// The identifier
      /// </value>
      UInt32 ObjectIdentifier { get; }

      /// <summary>
      /// Gets the type of the bacnet object (BI, BO...)
      /// </summary>
      /// <value>
      /// The type of the object.
      /// </value>
      BacnetDataPointType ObjectType { get; }

      /// <summary>
      /// Gets the instance of the bacnet object (BI-0, BI-1...)
      /// </summary>
      /// <value>
      /// The object instance.
      /// </value>
      UInt32 ObjectInstance { get; }

      /// <summary>
      /// Gets a value indicating whether this instance is valid.
      /// </summary>
      /// <value>
      /// <c>true</c> if the configuration is valid; otherwise, <c>false</c>.
      /// </value>
      Boolean IsObjectIdentifierValid { get; }

      /// <summary>
      /// Gets the name of the object.
      /// </summary>
      /// <value>
      /// The name of the object.
      /// </value>
      String ObjectName { get; }

      /// <summary>
      /// Gets the mapped variable within a IO instance (if any).
      /// </summary>
      /// <value>
      /// The mapped.
      /// </value>
      VariableModelReference MappedVariable { get; }

      /// <summary>
      /// Gets the units.
      /// </summary>
      /// <value>
      /// The units.
      /// </value>
      String Units { get; }

      /// <summary>
      /// Called, when the data point automatically get's assigned to a new instance.
      /// </summary>
      void UpdateInstance();
   }
}
