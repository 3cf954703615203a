/*
 * Contract for a gadget that belongs to a gadget store and owns one visual box. It reports whether
 * it is selected and returns Guids for itself, its parent and its presence in the engine.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD.Variables;


namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public interface IGadget
	{		
		#region Properties

        GadgetsStore ParentGadgetsStore
        {
            get;
            set;
        }

		IPLCVisualBox VisualBox
		{
			get;
			set;
		}

		bool Selected
		{
			get;
		}
				
		#endregion
	
        System.Guid GenerateSelf();

		System.Guid GetParentGuid();
	
		System.Guid SetInEnginePresence();
	}
}
