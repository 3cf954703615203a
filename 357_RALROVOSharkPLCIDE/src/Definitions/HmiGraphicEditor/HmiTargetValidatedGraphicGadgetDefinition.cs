using System;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{//base class for HMI controls that are only allowed to be used in specific UI targets. This is necessary to disable
    //controls that do UI-target-specific actions

    public class HmiTargetValidatedGraphicGadgetDefinition : HmiGraphicGadgetDefinition, ITargetValidatedGadgetDefinition
	{
		/// <summary>
		/// Checks gadgets already on a page against a target, separately from the check for a new
		/// gadget.
		/// </summary>
		Func<object, GadgetBase[], bool> m_ExistingValidator;
		Func<object, bool> m_NewValidator;
		public HmiTargetValidatedGraphicGadgetDefinition(string name, string category, Uri icon, string typeId, Type type,
			Func<object, GadgetBase[], bool> existingValidator,
			Func<object, bool> newValidator) :
			base(name, category, icon, typeId, type)
		{
			m_ExistingValidator = existingValidator;
			m_NewValidator = newValidator;
		}

		public bool IsValidForTarget(object target)
		{
			// Used for a gadget about to be placed; both validators must be non-null, as calls are
			// not guarded.
			return m_NewValidator(target);
		}
		public bool IsValidForTarget(object target, GadgetBase[] gadgets)
		{
			return m_ExistingValidator(target, gadgets);
		}

		/// <summary>
		/// The cast yields null when the array's runtime type is not GadgetBase[], so the validator
		/// then receives null gadgets.
		/// </summary>
		bool ITargetValidatedGadgetDefinition.IsValidForTarget(object target, IHmiGadget[] gadgets)
		{
			return IsValidForTarget(target, gadgets as GadgetBase[]);
		}
	}
}
