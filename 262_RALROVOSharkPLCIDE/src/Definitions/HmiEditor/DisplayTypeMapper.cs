/*
 * Picks a default HMI text gadget definition either for a compiled variable type or for a data
 * type section. Both methods test candidates in the same order and return the first match. TPG
 * types are matched by their value type, then alarm and alarm point, then enumerations and
 * elementary bool, real or integer kinds, then a function block that is not a TPG. Anything left
 * over gets null.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
  public static class DisplayTypeMapper
  {
    public static IHmiTextGadgetDefinition GetDefaultGadgetForVariableType(Compiler.STLib.Type variableType)
    {
      IStTypeTpgDescriptor tpg;

      // A TPG whose value type is not bool, float or ushort does not return here and falls through
      // to the later checks.
      if (variableType.IsTPG(out tpg))
      {
        System.Type tpgType = tpg.ValueType;
        if (tpgType.Equals(typeof(bool)))
        {
          return HmiTextGadgetDefinitions.BoolTPGGadget;
        }
        else if (tpgType.Equals(typeof(float)))
        {
          return HmiTextGadgetDefinitions.RealTPGGadget;
        }
        else if (tpgType.Equals(typeof(ushort)))
        {
          return HmiTextGadgetDefinitions.IntTPGGadget;
        }
      }
      if (variableType.IsAlarm())
      {
        return HmiTextGadgetDefinitions.AlarmStatusGadget;
      }
      else if (variableType.IsAlarmPoint())
      {
        return HmiTextGadgetDefinitions.AlarmPointGadget;
      }
      // Enum and elementary tests use the resolved base type, but the function block test below
      // checks variableType itself.
      Compiler.STLib.Type baseType = variableType.GetTypeBaseType();
      if (baseType.IsEnumeratedType())
      {
        return HmiTextGadgetDefinitions.DigitalIndicatorGadget;
      }
      else if (baseType is ElementaryType)
      {
        // Bool and integer kinds both get the digital indicator, and only real kinds get the
        // analog one.
        if (baseType.IsBoolVariableType())
        {
          return HmiTextGadgetDefinitions.DigitalIndicatorGadget;
        }
        else if (baseType.IsRealVariableType())
        {
          return HmiTextGadgetDefinitions.AnalogIndicatorGadget;
        }
        else if (baseType.IsIntegerVariableType())
        {
          return HmiTextGadgetDefinitions.DigitalIndicatorGadget;
        }          
      }

      // The function block test runs only after every earlier case has missed. The extra IsTPG
      // check keeps a TPG with an unmatched value type from getting the template gadget.
      if (variableType is FunctionBlockType && !variableType.IsTPG())
      {
        return HmiTextGadgetDefinitions.HmiTemplateGadget;
      }
      
      // Null means there is no default gadget, for example for an elementary kind that is neither
      // bool, real nor integer.
      return null;
    }

    internal static IHmiTextGadgetDefinition GetDefaultGadgetForTypeSection(DataTypeSection typeSection)
    {
      IStTypeTpgDescriptor tpg;

      if (typeSection.IsTPG(out tpg))
      {
        System.Type tpgType = tpg.ValueType;
        if (tpgType.Equals(typeof(bool)))
        {
          return HmiTextGadgetDefinitions.BoolTPGGadget;
        }
        else if (tpgType.Equals(typeof(float)))
        {
          return HmiTextGadgetDefinitions.RealTPGGadget;
        }
        else if (tpgType.Equals(typeof(ushort)))
        {
          return HmiTextGadgetDefinitions.IntTPGGadget;
        }
      }
      if (typeSection.IsAlarm())
      {
        return HmiTextGadgetDefinitions.AlarmStatusGadget;
      }
      else if (typeSection.IsAlarmPoint())
      {
        return HmiTextGadgetDefinitions.AlarmPointGadget;
      }

      if (typeSection.IsEnumType())
      {
        return HmiTextGadgetDefinitions.DigitalIndicatorGadget;
      }
      // The initial value is overwritten through the out parameter, and eleKind is read only when
      // TryGetElementaryTypeKind succeeds.
      ElementaryType.Kind eleKind = new ElementaryType.Kind();
      if(typeSection.TryGetElementaryTypeKind(out eleKind))
      {
        if(eleKind.IsBoolKind())
        {
          return HmiTextGadgetDefinitions.DigitalIndicatorGadget;
        }
        else if(eleKind.IsRealKind())
        {
          return HmiTextGadgetDefinitions.AnalogIndicatorGadget;
        }
        else if(eleKind.IsIntegerKind())
        {
          return HmiTextGadgetDefinitions.DigitalIndicatorGadget;
        }
      }
      // This mirrors the FunctionBlockType check of the method above, using the section kind
      // instead.
      if(typeSection is FBSection && !typeSection.IsTPG())
      {
        return HmiTextGadgetDefinitions.HmiTemplateGadget;
      }
      return null;
    }
  }
}
