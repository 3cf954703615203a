/*
 * Decides which HMI gadget kinds may be bound to a selected target such as a variable, program,
 * controller or code unit. Each New predicate looks at the target alone, mostly at the type
 * returned by GetVariableType, and each Existing counterpart returns its New result. The template
 * pair is the exception: ExistingTemplateGadget first checks that the gadgets' template links
 * share one template type, then matches the target's kind to it. Several predicates first unwrap
 * dialog wrapper objects to reach the underlying Item, Program or model before testing it.
 */
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Linq;


namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class GadgetTargetPredicates
	{
	    public static bool ExistingValueIndicatorGadget(object target, GadgetBase[] gadgets)
	    {
	        return NewValueIndicatorGadget(target);
	    }

	    public static bool NewValueIndicatorGadget(object target)
        {
            var variableType = target.GetVariableType();

            // Strings are accepted here as well as real, integer and bool types, so a value
            // indicator covers every type the analog setter accepts, plus text.
            return variableType is RALROVO.SharkPLC.Compiler.STLib.StringType || variableType.IsRealVariableType() ||
                   variableType.IsIntegerVariableType() || variableType.IsBoolVariableType();
        }

        public static bool ExistingAnalogSetterGadget(object target, GadgetBase[] gadgets)
        {
            return NewAnalogSetterGadget(target);
        }

        public static bool NewAnalogSetterGadget(object target)
        {
            var variableType = target.GetVariableType();
            return variableType.IsRealVariableType() || variableType.IsIntegerVariableType() || variableType.IsBoolVariableType();
        }

        public static bool ExistingDigitalIndicatorGadget(object target, GadgetBase[] gadgets)
        {
            return NewDigitalIndicatorGadget(target);
        }

        public static bool NewDigitalIndicatorGadget(object target)
        {
            var variableType = target.GetVariableType();
            // Unlike the analog predicates, enumerated types are accepted and real types are not;
            // NewDigitalSetterGadget tests the same three conditions, so a target fits a digital
            // indicator exactly when it fits a digital setter.
            return variableType.IsBoolVariableType() || variableType.IsIntegerVariableType() || variableType.IsEnumeratedType();
        }

        public static bool ExistingDigitalSetterGadget(object target, GadgetBase[] gadgets)
        {
            return NewDigitalSetterGadget(target);
        }

        public static bool NewDigitalSetterGadget(object target)
        {
            var variableType = target.GetVariableType();
            return variableType.IsBoolVariableType() || variableType.IsIntegerVariableType() || variableType.IsEnumeratedType();
        }

        public static bool ExistingDateTimeIndicatorGadget(object target, GadgetBase[] gadgets)
        {
            return NewDateTimeIndicatorGadget(target);
        }

        public static bool NewDateTimeIndicatorGadget(object target)
        {
            // A dialog wrapper is replaced by the Item it holds, so the controller and data source
            // check below sees the underlying project item.
            if(target is IDialogItemWrapperWithItem)
            {
                target = (target as IDialogItemWrapperWithItem).Item;
            }
            // Controller and data source items are accepted whatever their variable type; any
            // other target needs its variable type to equal ElementaryType.Dt.
            if( target is Item && target.IsAnyItemOf("controller", "dataSource"))
            {
                return true;
            }

            return target.GetVariableType() == ElementaryType.Dt;

        }

        public static bool ExistingDateTimeSetterGadget(object target, GadgetBase[] gadgets)
        {
            return NewDateTimeSetterGadget(target);
        }

        public static bool NewDateTimeSetterGadget(object target)
        {
            // Same rules as NewDateTimeIndicatorGadget: unwrap to the Item, accept controller and
            // data source items, and otherwise require ElementaryType.Dt.
            if(target is IDialogItemWrapperWithItem)
            {
                target = (target as IDialogItemWrapperWithItem).Item;
            }
            if(target is Item && target.IsAnyItemOf("controller", "dataSource"))
            {
                return true;
            }

            return target.GetVariableType() == ElementaryType.Dt;
        }

        public static bool ExistingBoolTPGGadget(object target, GadgetBase[] gadgets)
        {
            return NewBoolTPGGadget(target);
        }

        public static bool NewBoolTPGGadget(object target)
        {
            // Acceptance rests entirely on the IsBoolTPG extension of the target's variable type;
            // the int and real variants below differ only in the extension they call.
            return target.GetVariableType().IsBoolTPG();
        }

        public static bool ExistingIntTPGGadget(object target, GadgetBase[] gadgets)
        {
            return NewIntTPGGadget(target);
        }

        public static bool NewIntTPGGadget(object target)
        {
            return target.GetVariableType().IsIntTPG();
        }

        public static bool ExistingRealTPGGadget(object target, GadgetBase[] gadgets)
        {
            return NewRealTPGGadget(target);
        }

        public static bool NewRealTPGGadget(object target)
        {
            return target.GetVariableType().IsDoubleTPG();
        }

        public static bool ExistingTextSetterGadget(object target, GadgetBase[] gadgetBase)
        {
            return NewTextSetterGadget(target);
        }

        public static bool NewTextSetterGadget(object target)
        {
            // Only a StringType qualifies; the is test is false when GetVariableType returns null.
            return target.GetVariableType() is RALROVO.SharkPLC.Compiler.STLib.StringType;
        }

        public static bool ExistingAlarmGadget(object target, GadgetBase[] gadgets)
        {
            return NewAlarmGadget(target);
        }

        public static bool NewAlarmGadget(object target)
        {
            return target.GetVariableType().IsAlarm();
        }

        /// <summary>
        /// Decides whether the target can take over the binding of gadgets that already show
        /// templates, so the target must fit the template type those gadgets use.
        /// </summary>
        public static bool ExistingTemplateGadget(object target, GadgetBase[] gadgets)
        {
            // A null target is accepted, as in NewTemplateGadget.
            if (target == null)
                return true;

            // Collects the distinct HmiGraphicTemplate objects referenced by the gadgets'
            // TemplateProperty links, skipping gadgets whose link is null.
            var variables = gadgets.Select(gadget => GadgetProperties.TemplateProperty.Get(gadget)).Where(link => link != null).Select(link => link.Template).Distinct().OfType<HmiGraphicTemplate>().ToList();

            if (!variables.Any())
            {
                // With no template in use there is nothing to match, so the answer falls back to
                // the rules for a new template gadget.
                return NewTemplateGadget(target);
            }

            var templateTypes = variables.Select(templ => templ.TemplateType).Distinct().ToList();

            // Gadgets showing templates of different types cannot all be rebound to one target;
            // for example, one Program template and one Controller template give two types, and
            // the result is false.
            if (templateTypes.Count > 1)
            {
                return false;
            }
            
            var templateType = templateTypes.First();

            // Programs, whether direct or inside a library element wrapper, and the data source
            // program kinds on the next check, match only a Program template type.
            if (target is Program || (target is IDialogItemWrapperWithLibraryElement && (target as IDialogItemWrapperWithLibraryElement).Element is Program))
            {
                return templateType == HmiTemplateType.Program;
            }

            if (target is DataSourceProgramWrapper || target is DataSourceProgramLink || target is ExecSection)
            {
                return templateType == HmiTemplateType.Program;
            }

            // Any other item wrapper is reduced to its Item before the item type checks.
            if(target is IDialogItemWrapperWithItem)
            {
                target = (target as IDialogItemWrapperWithItem).Item;
            }

            if (target is Item)
            {
                var item = target as Item;

                if (item.TypeId == "controller" || item.TypeId == "dataSource")
                {
                    return templateType == HmiTemplateType.Controller;
                }

                // For a code unit, the declared element decides: a function block needs a
                // FunctionBlock template type and a program needs a Program one.
                if (item.TypeId == "codeunit")
                {
                    var declaration = CodeUnitProperties.DeclarationReference.Get(target).Element;
                    
                    if (declaration is RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType)
                    {
                        return templateType == HmiTemplateType.FunctionBlock;
                    }

                    if (declaration is Program)
                    {
                        return templateType == HmiTemplateType.Program;
                    }

                    //Otherwise, if it's not one of this, it's a function, in which case it can't be a template.
                    return false;

                }
                
            }

            // A variable whose type is a function block matches only a FunctionBlock template
            // type, and is still rejected when any of the three TPG predicates also accepts it.
            if (target.GetVariableType() is RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType)
            {
                //Make sure that it's not also a ctrlBit, integerctrlBit or a rtg
                if (templateType != HmiTemplateType.FunctionBlock)
                    return false;

                return !NewBoolTPGGadget(target) && !NewIntTPGGadget(target) && !NewRealTPGGadget(target);
            }

            return false;
        }

        public static bool NewTemplateGadget(object target)
        {
            if (target == null)
                return true;

            // Data source program kinds, and Program targets below, are accepted without any type
            // check.
            if (target is DataSourceProgramWrapper || target is DataSourceProgramLink || target is ExecSection)
            {
                return true;
            }

            //Remove all possible wrappers: IDialogItem on top of LibraryElement on top of a VariableModel... The order is important.
            if (target is IDialogItemWrapperWithVariableModel)
            {
                // Each unwrapping step reassigns target, so the next check tests the object just
                // exposed rather than the original wrapper.
                target = (target as IDialogItemWrapperWithVariableModel).Model;
            }

            if (target is IDialogItemWrapperWithLibraryElement)
            {
                target = (target as IDialogItemWrapperWithLibraryElement).Element;
            }

            if(target is IDialogItemWrapperWithItem)
            {
                target = (target as IDialogItemWrapperWithItem).Item;
            }


            if (target is Program)
                return true;

            if (target is Item)
            {
                var item = target as Item;

                if (item.TypeId == "controller" || item.TypeId == "dataSource")
                {
                    return true;
                }
                if (item.TypeId == "codeunit")
                {
                    // A code unit is rejected when ParentsAndSelfFirstOrDefault finds no "project"
                    // item among it and its parents, before its declaration is read.
                    if (item.ParentsAndSelfFirstOrDefault("project") == null)
                    {
                        return false;
                    }
                    // Function block and program declarations are accepted; any other declaration
                    // gives false.
                    var declaration = CodeUnitProperties.DeclarationReference.Get(target).Element;

                    if (declaration is RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType)
                        return true;

                    if (declaration is Program)
                        return true;

                    return false;
                }
            }
        
            // Same function block rule as in ExistingTemplateGadget, but with no template type to
            // match; a function block type that is also a TPG type is rejected.
            if (target.GetVariableType() is RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType)
            {
                return !NewBoolTPGGadget(target) && !NewIntTPGGadget(target) && !NewRealTPGGadget(target);
            }
            return false;
        }
    }
}
