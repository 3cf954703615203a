/*
 * Holds a single static MetadataDefinition field, tagged with ItemDefinition and
 * Definition(typeof(Type)) attributes.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
   static class HmiGadgetExplorerToolMetadata
   {
      [ItemDefinition]
      [Definition(typeof(Type))]
      static readonly MetadataDefinition m_HmiGadgetExplorerToolMetadata;
   }
}
