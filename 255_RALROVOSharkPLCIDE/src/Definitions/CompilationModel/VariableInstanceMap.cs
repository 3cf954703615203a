/*
 * Maps variable references to uint instance identifiers and persists that map as an XML document.
 * LoadFrom clears the dictionary and refills it from the stream under a lock shared by every
 * instance, and StoreTo writes the entries back through two nested serializer classes.
 * InitUnresolvedCleanup snapshots the keys whose deferred references are not resolved. The next
 * StoreTo takes that snapshot out of m_UnresolvedVariables and omits entries that are still
 * unresolved, so each snapshot filters a single save.
 */
using RALROVO.ApplicationModel.Definitions.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using static RALROVO.Core.Gettext.GT;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.Core.Persistence.Xml;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
   /// <summary>
   /// Provides a map between <see cref="VariableModelReference"/>
   /// and the unique instance identifiers for a BACNet/IP project
   /// </summary>
   public class VariableInstanceMap : Dictionary<VariableModelReference, uint>, IPersistentDocument
   {
      /// <summary>
      /// Static, so a load on any map blocks loads on every other map; StoreTo does not take this
      /// lock.
      /// </summary>
      private static readonly Object temp = new Object();
      private class VariableInstanceMapSerializer : IRalrovoSerializable
      {
         private VariableInstanceMap m_Owner;
         private HashSet<VariableModelReference> m_Unresolved;
         string IRalrovoSerializable.DefaultName
         {
            get
            {
               return GetType().Name;
            }
         }

         Guid IRalrovoSerializable.TypeId
         {
            get
            {
               return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
         }

         /// <summary>
         /// On save, unresolved is the snapshot taken by StoreTo and may be null, meaning nothing
         /// is filtered.
         /// </summary>
         public VariableInstanceMapSerializer(VariableInstanceMap owner, HashSet<VariableModelReference> unresolved)
         {
            m_Owner = owner;
            m_Unresolved = unresolved;
         }

         /// <summary>
         /// Adds each pair that is read to the owner with Dictionary.Add, so a duplicate reference
         /// throws; LoadFrom then traces the error and leaves the map partly filled.
         /// </summary>
         void IRalrovoSerializable.ReadFrom(IReader reader)
         {
            var data = reader.ReadListOfObjects<VariableInstanceMapElementSerializer>("http://dev.vendor.example/shark-ide-2", "vals",
               "kvp");

            foreach (var i in data)
            {
               m_Owner.Add(i.VarModelRef, i.ObjectIdentifier);
            }
         }

         void IRalrovoSerializable.WriteTo(IWriter writer)
         {
            writer.WriteListOfObjects<VariableInstanceMapElementSerializer>("http://dev.vendor.example/shark-ide-2", "vals",
               "kvp",
               GetStorableEntries());
         }

         /// <summary>
         /// Lazy iterator over the owner that runs while WriteListOfObjects consumes it, so
         /// changing the map during a save makes the enumeration throw.
         /// </summary>
         private IEnumerable<VariableInstanceMapElementSerializer> GetStorableEntries()
         {
            foreach (var i in m_Owner)
            {
               // An entry is dropped only if its key is unresolved now and was also in the
               // snapshot. For example, a key that was unresolved at InitUnresolvedCleanup but is
               // resolved by save time is kept, and so is an unresolved key added after the
               // snapshot.
               if (((DeferredReference<VariableModel>)i.Key).IsResolved || m_Unresolved == null || !m_Unresolved.Contains(i.Key))
               {
                  // The entry depends either on a variable that is resolved
                  // OR
                  // was not resolved before saving
                  yield return new VariableInstanceMapElementSerializer()
                  {
                     VarModelRef = i.Key,
                     ObjectIdentifier = i.Value
                  };
               }
            }
         }
      }

      /// <summary>
      /// One stored pair: the reference writes itself through its own serialization, followed by
      /// the identifier as attribute v, and ReadFrom reads them back in that same order.
      /// </summary>
      private class VariableInstanceMapElementSerializer : IRalrovoSerializable
      {
         public VariableModelReference VarModelRef { get; set; }

         public uint ObjectIdentifier { get; set; }

         string IRalrovoSerializable.DefaultName
         {
            get
            {
               return GetType().Name;
            }
         }

         Guid IRalrovoSerializable.TypeId
         {
            get
            {
               return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
         }

         void IRalrovoSerializable.ReadFrom(IReader reader)
         {
            VarModelRef = new VariableModelReference();
            ((IRalrovoSerializable)VarModelRef).ReadFrom(reader);
            ObjectIdentifier = reader.ReadValueAsAttribute<uint>("http://dev.vendor.example/shark-ide-2", "v");
         }

         void IRalrovoSerializable.WriteTo(IWriter writer)
         {
            ((IRalrovoSerializable)VarModelRef).WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "v", ObjectIdentifier);
         }
      }

      public const string XML_ELEMENT_instanceMap = "instanceMap";

      /// <summary>
      /// Snapshot from InitUnresolvedCleanup that waits for the next StoreTo; null means no entry
      /// is filtered out.
      /// </summary>
      private HashSet<VariableModelReference> m_UnresolvedVariables = null;

      /// <summary>
      /// A failure is only traced, not rethrown, and the map keeps what it held at that point,
      /// which after Clear means only the pairs read so far.
      /// </summary>
      public void LoadFrom(Stream documentData)
      {
         try
         {
            Monitor.Enter(temp);
            var serializer = new RalrovoXmlSerializer(documentData);
            Clear();
            serializer.ReadRoot<VariableInstanceMapSerializer>("http://dev.vendor.example/shark-ide-2", XML_ELEMENT_instanceMap, new object[] { this, null });
         }
         catch (Exception ex)
         {
            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, _("Load"), _("Cannot load the variable instance map document for the project {0}"),
               ex.Message);
         } 
         finally
         {
            Monitor.Exit(temp);
         }
      }

      public void StoreTo(Stream documentData)
      {
         // Exchange reads and clears the snapshot in one step, so a snapshot is applied to at most
         // one save, even if InitUnresolvedCleanup runs concurrently.
         var unresolvedVars = Interlocked.Exchange(ref m_UnresolvedVariables, null);
         var serializer = new RalrovoXmlSerializer(documentData);
         serializer.WriteRoot("http://dev.vendor.example/shark-ide-2", XML_ELEMENT_instanceMap,
            new VariableInstanceMapSerializer(this, unresolvedVars));
      }

      public void InitUnresolvedCleanup()
      {
         HashSet<VariableModelReference> unresolvedVars = new HashSet<VariableModelReference>();
         foreach (var i in this)
         {
            if (!((DeferredReference<VariableModel>)i.Key).IsResolved)
            {
               unresolvedVars.Add(i.Key);
            }
         }

         // An empty set becomes null, so StoreTo skips the membership test; in either case no
         // entry would be dropped.
         if (unresolvedVars.Count == 0)
         {
            unresolvedVars = null;
         }

         Interlocked.Exchange(ref m_UnresolvedVariables, unresolvedVars);
      }
   }

}
