using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using ICloneable = System.ICloneable;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	/// <summary>
	/// The settings of a port of a call box (never came; written from its callers in 369):
	/// whether the port shows (Visible; a hidden port loses its links), whether its value is negated,
	/// the value it takes while unlinked (DefaultValue, as ST text) and whether it is a public input or
	/// output of the unit. Name and VariableKind are those of the port's parameter (the settings grid
	/// groups and sorts by them). Saved inside its port.
	/// </summary>
	[Undo]
	[SerializationGuid("be6f15b0-26dc-4fe0-a33e-3c8d8778bb37")]
	public class ParameterSetting : PropertyChangedNotifierBase,
		IRalrovoSerializable,
		ICloneable,
		IExposedChangedNotificationMethod
	{
		private const string Ns = FbdGraph.Namespace;

		private bool m_Visible = true;
		private bool m_Negated;
		private string m_DefaultValue;
		private bool m_IsPublicInputOutput;

		/// <summary>The port the settings belong to (set when the port takes them).</summary>
		public FbdPort Port { get; internal set; }

		public string Name
		{
			get { return Port != null && Port.Variable != null ? Port.Variable.GetNameIdentifier()?.Value : null; }
		}

		public Variable.Kind? VariableKind
		{
			get { return (Port?.Variable?.Element as Variable)?.VarKind; }
		}

		[Undo]
		public bool Visible
		{
			get { return m_Visible; }
			set { DoPropertyChange(ref m_Visible, "Visible", value); }
		}

		[Undo]
		public bool Negated
		{
			get { return m_Negated; }
			set { DoPropertyChange(ref m_Negated, "Negated", value); }
		}

		[Undo]
		public string DefaultValue
		{
			get { return m_DefaultValue; }
			set { DoPropertyChange(ref m_DefaultValue, "DefaultValue", value); }
		}

		[Undo]
		public bool IsPublicInputOutput
		{
			get { return m_IsPublicInputOutput; }
			set { DoPropertyChange(ref m_IsPublicInputOutput, "IsPublicInputOutput", value); }
		}

		/// <summary>Gives the other settings these values (a box replaced by another version keeps its ports' settings).</summary>
		public void CloneParametersToAnotherSetting(ParameterSetting other)
		{
			if (other == null)
				return;
			other.Visible = Visible;
			other.Negated = Negated;
			other.DefaultValue = DefaultValue;
			other.IsPublicInputOutput = IsPublicInputOutput;
		}

		public object Clone()
		{
			var clone = new ParameterSetting();
			CloneParametersToAnotherSetting(clone);
			return clone;
		}

		#region IRalrovoSerializable

		string IRalrovoSerializable.DefaultName
		{
			get { return "setting"; }
		}

		Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		void IRalrovoSerializable.WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(Ns, "visible", Visible);
			writer.WriteValueAsAttribute(Ns, "negated", Negated);
			writer.WriteValueAsAttribute(Ns, "public", IsPublicInputOutput);
			if (DefaultValue != null)
				writer.WriteValueAsElement(Ns, "defaultValue", DefaultValue);
		}

		void IRalrovoSerializable.ReadFrom(IReader reader)
		{
			Visible = reader.ReadValueAsAttribute(Ns, "visible", true);
			Negated = reader.ReadValueAsAttribute(Ns, "negated", false);
			IsPublicInputOutput = reader.ReadValueAsAttribute(Ns, "public", false);
			DefaultValue = reader.ReadValueAsElement<string>(Ns, "defaultValue", null);
		}

		#endregion

		void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}
	}
}
