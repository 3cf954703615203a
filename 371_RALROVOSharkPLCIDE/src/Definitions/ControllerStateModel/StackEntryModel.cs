/*
 * One call-stack frame of a controller, holding the executing and caller unit ids and offsets, the
 * source location (code unit, file and line), the called library element, debug info and the
 * variable scope. Each setter goes through DoPropertyChange. Update copies every frame field from
 * another entry but never the controller link, which is why InterruptedStateModel creates each new
 * entry with its own Controller before filling it.
 */
using System.Xml.Serialization;

using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   public class StackEntryModel: PropertyChangedNotifierBase, IUpdatable<StackEntryModel>
   {
      /// <summary>
      /// Set only by the constructor. The parameterless constructor passes null, in which case
      /// Controller returns null.
      /// </summary>
      readonly ItemReference m_Controller = null;

      uint m_ExecUid;
      uint m_ExecOffset;
      uint m_CallerUid;
      uint m_CallerOffset;
      int m_Line;
      ItemReference m_CodeUnit;
      string m_SourceFile;
      LibraryElementReference m_Call = null;
      /// <summary>
      /// Null until debug info is assigned, either directly or by Update.
      /// </summary>
      DebugInfo? m_DebugInfo = null;
      VariableModelReference m_Scope = null;

      public RALROVO.ApplicationModel.Infrastructure.Document.Item Controller
      {
         get { return m_Controller == null ? null : m_Controller.Element; }
      }

      public LibraryElementReference Call
      {
         get { return m_Call; }
         set { DoPropertyChange(ref m_Call, value); }
      }

      public VariableModelReference Scope
      {
         get { return m_Scope; }
         set { DoPropertyChange(ref m_Scope, value); }
      }

      public ItemReference CodeUnit
      {
         get { return m_CodeUnit; }
         set { DoPropertyChange(ref m_CodeUnit, value); }
      }

      public int Line
      {
         get { return m_Line; }
         set { DoPropertyChange(ref m_Line, value); }
      }

      public string SourceFile
      {
         get { return m_SourceFile; }
         set { DoPropertyChange(ref m_SourceFile, value); }
      }


      public uint ExecUid
      {
         get { return m_ExecUid; }
         set { DoPropertyChange(ref m_ExecUid, value); }
      }

      public uint ExecOffset
      {
         get { return m_ExecOffset; }
         set { DoPropertyChange(ref m_ExecOffset, value); }
      }
      
      public uint CallerUid
      {
         get { return m_CallerUid; }
         set { DoPropertyChange(ref m_CallerUid, value); }
      }

      public uint CallerOffset
      {
         get { return m_CallerOffset; }
         set { DoPropertyChange(ref m_CallerOffset, value); }
      }

      public DebugInfo? DebugInfo
      {
         get { return m_DebugInfo; }
         set { DoPropertyChange(ref m_DebugInfo, value); }
      }

      /// <summary>
      /// The controller is kept as the reference GetRefSafe returns and cannot change afterwards.
      /// </summary>
      internal StackEntryModel(RALROVO.ApplicationModel.Infrastructure.Document.Item controller)
      {
         m_Controller = controller.GetRefSafe();
      }

      /// <summary>
      /// Creates a frame with no controller by passing null to the internal constructor.
      /// </summary>
      public StackEntryModel(): this(null) { }

      /// <summary>
      /// Copies all ten frame fields, each through its setter, and always returns true. A null
      /// source throws when its properties are read.
      /// </summary>
      bool IUpdatable<StackEntryModel>.Update(StackEntryModel source)
      {
         this.CallerUid = source.CallerUid;
         this.CallerOffset = source.CallerOffset;
         this.Call = source.Call;
         this.CodeUnit = source.CodeUnit;
         this.SourceFile = source.SourceFile;
         this.DebugInfo = source.DebugInfo;
         this.ExecUid = source.ExecUid;
         this.ExecOffset = source.ExecOffset;
         this.Line = source.Line;
         this.Scope = source.Scope;

         return true;
      }

   }
}
