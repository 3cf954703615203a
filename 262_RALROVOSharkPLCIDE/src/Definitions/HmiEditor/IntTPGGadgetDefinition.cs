/*
 * Describes the "TPG Int" HMI text gadget to the editor. It supplies the main category, the name,
 * the icon, the IntTPGGadget type to create and a shared empty instance. It also decides which
 * variables the gadget may bind to. A target is accepted when it is unset, or when it is a
 * function block whose property-grid descriptor is an ITpgTypeDescriptor with a ushort value type.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.Compiler.STLib;
using System.ComponentModel;
using System.CodeDom.Compiler;
using RALROVO.SharkPLC.Compiler;
  
  namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
  {

      public class IntTPGGadgetDefinition : TPGGadgetBaseDefinition, ITargetValidatedGadgetDefinition
      {
          public const string IntTPGGadgetName = "TPG Int";

          private static readonly Uri iconUri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmitext_inttpg.png", UriKind.Absolute); 

          public IntTPGGadgetDefinition()
              : base()
          { }

          public override string Category
          {
              get { return HmiTextGadgetCategoryNames.MainCategory; }
          }

          public override string Name
          {
              get { return IntTPGGadgetName; }
          }

          public override Uri Icon
          {
              get { return iconUri; }
          }

          public override System.Type Type
          {
              get
              {
                  return typeof(IntTPGGadget);
              }
          }

          /// <summary>
          /// Built on the first read of EmptyInstance and then shared by every instance of this
          /// definition. It is initialized through HmiTextGadgetManager with a null second
          /// argument.
          /// </summary>
          static readonly Lazy<IHmiTextGadget> m_Empty = new Lazy<IHmiTextGadget>(() =>
          {
              var ret = new IntTPGGadget();
              HmiTextGadgetManager.Current.InitHmiTextGadget(ret, null);
              return ret;
          });

          public override IHmiTextGadget EmptyInstance
          {
              get { return m_Empty.Value; }
          }

          public bool IsValidForTarget(object target)
          {
              if (target == null)
              {   // gadget's could have a null target to show that the target is not set
                  return true;
              }
              // Any type that is not a FunctionBlockType falls through to return false.
              RALROVO.SharkPLC.Compiler.STLib.Type type = target.GetVariableType(true);
              if (type is FunctionBlockType)
              {
                  ITpgTypeDescriptor descriptor = PropertyGridDescriptorManager.Current.TryGetDescriptor(type) as ITpgTypeDescriptor;
                  if (descriptor != null && descriptor.ValueType.Equals(typeof(ushort)))  // TPGs for byte and int appear as FBs in the program but really they are ushort
                      return true;
              }
              return false;
          }

          /// <summary>
          /// The gadgets array is not used, so the result depends only on the target.
          /// </summary>
          public bool IsValidForTarget(object target, IHmiGadget[] gadgets)
          {
              return IsValidForTarget(target);
          }
      }
  }
