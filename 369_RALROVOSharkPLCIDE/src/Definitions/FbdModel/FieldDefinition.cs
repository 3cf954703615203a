/*
 * Holds one variable declared on an FBD diagram as an object that records undo steps and reports
 * its changes, and that writes and reads itself as attributes and elements. Every setter goes
 * through DoPropertyChange, so each change is announced under the property's name. Name and
 * IsResolved have no field of their own, so they are raised by hand. The Type setter moves the
 * subscription to the type's PropertyChanged from the old reference to the new one, so a type that
 * becomes resolved later still refreshes this field's IsResolved.
 */
using System;
using System.ComponentModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using ICloneable = System.ICloneable;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	/// <summary>
	/// A variable declared on an FBD diagram (never came; written from its callers in
	/// 369, 312, 262 and 340): its name, its type, its kind (local, input, output of the unit),
	/// its initial value, modifiers and persistency. The node declaring it saves it.
	/// </summary>
	[Undo]
	[SerializationGuid("76ec1c69-c554-4c14-926f-88862e74a83a")]
	public partial class FieldDefinition : PropertyChangedNotifierBase,
		IRalrovoSerializable,
		ICloneable,
		IExposedChangedNotificationMethod
	{
		/// <summary>
		/// Every attribute and element in WriteTo and ReadFrom uses this namespace, so the two stay
		/// symmetric.
		/// </summary>
		private const string Ns = FbdGraph.Namespace;

		private IIdentifier m_NameIdentifier;
		private LibraryElementReference m_Type;
		private LocalDefinitionKind m_Kind;
		private string m_InitialValue;
		private Variable.Modifiers m_Modifiers;
		private Variable.Persistency m_Persistency;

		public FieldDefinition()
		{
		}

		public FieldDefinition(IIdentifier name, LibraryElementReference type, LocalDefinitionKind kind, string initialValue = null,
			Variable.Modifiers modifiers = Variable.Modifiers.None, Variable.Persistency persistency = Variable.Persistency.Auto)
		{
			m_NameIdentifier = name;
			// Type is set through its property, not its field, so that the new reference is
			// subscribed to at once; the other fields are assigned directly and raise nothing.
			Type = type;
			m_Kind = kind;
			m_InitialValue = initialValue;
			m_Modifiers = modifiers;
			m_Persistency = persistency;
		}

		/// <summary>A field standing for what the reference names (a variable or a call), under its name.</summary>
		public FieldDefinition(DeferredReference reference, LocalDefinitionKind kind, string initialValue)
			: this(reference.GetNameIdentifier(), null, kind, initialValue)
		{
		}

		[Undo]
		public IIdentifier NameIdentifier
		{
			get { return m_NameIdentifier; }
			set
			{
				// Name is derived from the identifier, so its listeners are told separately after
				// the identifier changes.
				DoPropertyChange(ref m_NameIdentifier, "NameIdentifier", value);
				RaisePropertyChanged("Name");
			}
		}

		public string Name
		{
			// A field without an identifier has a null Name, and WriteTo then writes a null name.
			get { return m_NameIdentifier != null ? m_NameIdentifier.Value : null; }
		}

		public string FullNameEscaped
		{
			get { return m_NameIdentifier != null ? m_NameIdentifier.EscapedValue : null; }
		}

		/// <summary>The field's type; IsResolved follows it.</summary>
		[Undo]
		public LibraryElementReference Type
		{
			get { return m_Type; }
			set
			{
				// The old reference is unsubscribed first; otherwise it would go on forwarding
				// IsResolved changes to this field and keep it referenced.
				if (m_Type != null)
					m_Type.PropertyChanged -= OnTypePropertyChanged;
				DoPropertyChange(ref m_Type, "Type", value);
				if (m_Type != null)
					m_Type.PropertyChanged += OnTypePropertyChanged;
				RaisePropertyChanged("IsResolved");
			}
		}

		public bool IsResolved
		{
			get { return m_Type != null && m_Type.IsResolved; }
		}

		private void OnTypePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only IsResolved is forwarded; other changes on the type stay with the type.
			if (e.PropertyName == "IsResolved")
				RaisePropertyChanged("IsResolved");
		}

		[Undo]
		public LocalDefinitionKind Kind
		{
			get { return m_Kind; }
			set { DoPropertyChange(ref m_Kind, "Kind", value); }
		}

		[Undo]
		public string InitialValue
		{
			get { return m_InitialValue; }
			set { DoPropertyChange(ref m_InitialValue, "InitialValue", value); }
		}

		[Undo]
		public Variable.Modifiers Modifiers
		{
			get { return m_Modifiers; }
			set { DoPropertyChange(ref m_Modifiers, "Modifiers", value); }
		}

		[Undo]
		public Variable.Persistency Persistency
		{
			get { return m_Persistency; }
			set { DoPropertyChange(ref m_Persistency, "Persistency", value); }
		}

		public object Clone()
		{
			// The clone gets the same identifier and type references, not copies, and through the
			// constructor it subscribes to that same type.
			return new FieldDefinition(m_NameIdentifier, m_Type, m_Kind, m_InitialValue, m_Modifiers, m_Persistency);
		}

		#region IRalrovoSerializable

		string IRalrovoSerializable.DefaultName
		{
			get { return "field"; }
		}

		Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		void IRalrovoSerializable.WriteTo(IWriter writer)
		{
			// The plain Name is stored, not FullNameEscaped, and ReadFrom builds the identifier
			// again from that text.
			writer.WriteValueAsAttribute(Ns, "name", Name);
			writer.WriteValueAsAttribute(Ns, "kind", Kind);
			writer.WriteValueAsAttribute(Ns, "modifiers", Modifiers);
			writer.WriteValueAsAttribute(Ns, "persistency", Persistency);
			// The element is written only for a non-null value, so an absent element reads back as
			// null and the round trip keeps the null.
			if (InitialValue != null)
				writer.WriteValueAsElement(Ns, "initialValue", InitialValue);
			writer.WriteObject(Ns, "type", Type);
		}

		void IRalrovoSerializable.ReadFrom(IReader reader)
		{
			var name = reader.ReadValueAsAttribute<string>(Ns, "name", null);
			// A missing name attribute leaves the field with a null identifier.
			NameIdentifier = name != null ? name.AsIdentifier(true) : null;
			// The defaults for missing attributes are Local, None and Auto; the last two are the
			// same as the constructor's optional defaults.
			Kind = reader.ReadValueAsAttribute(Ns, "kind", LocalDefinitionKind.Local);
			Modifiers = reader.ReadValueAsAttribute(Ns, "modifiers", Variable.Modifiers.None);
			Persistency = reader.ReadValueAsAttribute(Ns, "persistency", Variable.Persistency.Auto);
			InitialValue = reader.ReadValueAsElement<string>(Ns, "initialValue", null);
			// Type is read last and set through its property, so the subscription to the loaded
			// reference is made.
			Type = reader.ReadObject<LibraryElementReference>(Ns, "type");
		}

		#endregion

		/// <summary>
		/// Callers that hold only the interface can raise a change on this field through it.
		/// </summary>
		void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}
	}
}
