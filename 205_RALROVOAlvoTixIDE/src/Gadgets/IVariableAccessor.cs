using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.Gadgets
{

	/// <summary>
	/// Raised with the accessor that changed.
	/// </summary>
	public delegate void VariableAccessorChangedDelegate(IVariableAccessor variable_accessor);

	// Interface class for variable accessors (this interface is located in PLC Gadgets Engine
	// because without it it is impossible to base the IDE programming over the engine structures)
	public interface IVariableAccessor
	{
		event VariableAccessorChangedDelegate OnVariableAccessorChanged;
		event VariableAccessorChangedDelegate VariableAccessorChanged;

		/// <summary>
		/// Raises the change events for this accessor.
		/// </summary>
		void Changed();

		VariableItem AccessedVariableItem { get; }

		string Name { get; }
	
		Guid GUID { get; }

		Type UnderlyingType { get; }

		Type GetVariableType();

		/// <summary>
		/// Fake accessors serve in-schema use with no project variable behind them.
		/// </summary>
		VariableOrigin VariableOrigin { get; }

		IVariable EngineVariable { get; }

		ValueQuality VariableValueQuality { get; }

		bool Fake { get; }

		/// <summary>
		/// Free marker for callers walking the variables.
		/// </summary>
		bool Flag { get; set; }

		int EvaluationOrder { get; set; }

		///////////////////////////////////////
		// Reference counting functions
		///////////////////////////////////////

		int IncrementReferenceCount();

		int DecrementReferenceCount();

		//////////////////////////////////////////////
		// Access for the manual forcing mode mechanism
		//////////////////////////////////////////////

		void SetManualMode(bool how);

		bool IsInManualMode { get; }

		//////////////////////////////////////////////
		// Value access (boolean|scalar|char|)
		//////////////////////////////////////////////

		string GetValue();

		bool GetBoolValue();

		double GetDoubleValue();

		long GetInt64Value();

		string GetStringValue();

		//////////////////////////////////////////////
		// Querying extended attributes
		//////////////////////////////////////////////

		string HWAddress { get; }
		/// <summary>
		/// True when the variable stands on the left ladder side.
		/// </summary>
		bool LeftSide { get; }

		///////////////////////////////////////
		// File system 
		///////////////////////////////////////

		bool SaveToXML(XmlTextWriter writer);
		/// <summary>
		/// fullSchemaName records in which schema the variable was saved.
		/// </summary>
		bool SaveToXML(XmlTextWriter writer, string fullSchemaName);
		bool LoadFromXML(XmlReader reader);
	}
}
