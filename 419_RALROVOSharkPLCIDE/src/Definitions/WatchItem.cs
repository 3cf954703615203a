/*
 * Pairs a reference to a variable model with a reference to the target PLC, so a watch entry holds
 * references rather than the live objects. Serialization is delegated to the two references,
 * variable first and then PLC.
 */
using System;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  [SerializationGuidAttribute("36403DB6-C73F-4F52-989F-B469ED290B8D")]
  public class WatchItem : IRalrovoSerializable
  {
    public const string XML_NODE_watchItem = "watchItem";
    
    public VariableModelReference VariableModelReference { get; internal set; }
    public ItemReference TargetPlcReference { get; internal set; }

    /// <summary>
    /// Starts with empty references so ReadFrom has objects to fill.
    /// </summary>
    public WatchItem()
    {
      VariableModelReference = new VariableModelReference();
      TargetPlcReference = new ItemReference();
    }

    public WatchItem(VariableModel variableModel, Item targetPlc)
    {
      // A null variable or PLC leaves the matching reference null, and WriteTo and ReadFrom then
      // skip it through the null-conditional call.
      VariableModelReference = variableModel?.GetRefSafe();
      TargetPlcReference = targetPlc?.GetRefSafe();
    }

    public WatchItem(VariableModelReference variableModelReference, ItemReference targetPlcReference)
    {
      VariableModelReference = variableModelReference;
      TargetPlcReference = targetPlcReference;
    }

    public String DefaultName { get { return XML_NODE_watchItem; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(typeof(WatchItem)); } }

    /// <summary>
    /// Keeps the same order as ReadFrom: the variable reference first, then the PLC reference.
    /// </summary>
    public void WriteTo(IWriter writer)
    {
      ((IRalrovoSerializable)VariableModelReference)?.WriteTo(writer);
      ((IRalrovoSerializable)TargetPlcReference)?.WriteTo(writer);
    }

    public void ReadFrom(IReader reader)
    {
      ((IRalrovoSerializable)VariableModelReference)?.ReadFrom(reader);
      ((IRalrovoSerializable)TargetPlcReference)?.ReadFrom(reader);
    }
  }
}
