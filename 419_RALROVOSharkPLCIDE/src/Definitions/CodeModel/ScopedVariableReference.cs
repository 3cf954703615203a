#region Using directives

using System;
using System.Collections.Concurrent;
using System.Diagnostics;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Extensions;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel {

	[DebuggerDisplay("ScopedVariableReference : Name = {Name}, Element = {Element}, IsResolved = {IsResolved}")]
	public sealed class ScopedVariableReference : DeferredReference, IEquatable<ScopedVariableReference> {

		#region Public Properties
		/// <summary>
		///		The declared variable name that is being referenced.
		/// </summary>
		public string Name {
			get {
				return m_NameIdentifier.Value;
			}
		}

		/// <summary>
		///		The declared variable name identifier that is being referenced.
		///		This is used in the lexer/parser to capture the source code position of the identifier.
		/// </summary>
		public IIdentifier NameIdentifier {
			get {
				return m_NameIdentifier;
			}
			set {
				// Name is derived from NameIdentifier, so listeners of Name are notified here as
				// well.
				DoPropertyChange(ref m_NameIdentifier, nameof(NameIdentifier), value);
				RaisePropertyChanged(nameof(Name));
			}
		}

		/// <summary>
		///		Always returns true.
		/// </summary>
		public override Boolean IsResolved => true;
		#endregion

		#region Constructors
		public ScopedVariableReference () {
		}

		/// <summary>
		/// Throws on null, since Name and GetHashCode both dereference the identifier.
		/// </summary>
		public static ScopedVariableReference Create (IIdentifier nameIdentifier) {
			if (nameIdentifier == null) {
				throw new ArgumentNullException(nameof(nameIdentifier));
			}

			return new ScopedVariableReference() {
				NameIdentifier = nameIdentifier,
			};
		}

		public static ScopedVariableReference Create (String name) {
			if (name == null) {
				throw new ArgumentNullException(nameof(name));
			}

			return new ScopedVariableReference() {
				NameIdentifier = name.AsIdentifier(true),
			};
		}
		#endregion

		#region Private Fields
		private const String SerializationNamespace = "http://dev.vendor.example/shark-ide-2";

		private Int32 m_Hashcode;
		private IIdentifier m_NameIdentifier;
		#endregion

		#region Overridden Methods
		/// <summary>
		///		This method does nothing as the type is always valid
		/// </summary>
		internal override void UpdateReference (CompoundTable table, ConcurrentDictionary<String, Object> computedValues) {
			// Do Nothing
		}

		/// <summary>
		/// The hash is computed lazily from NameIdentifier on first call and never recomputed, so
		/// changing NameIdentifier afterwards leaves a stale hash; set the name before using this
		/// object as a dictionary or set key.
		/// </summary>
		public override int GetHashCode() {
			Int32 result = m_Hashcode;
			if(result == 0) {
				// m_Hashcode = 0 is interpreted as no cached hashcode, we want to know if we have tried to calculate this in the past
				// so just coerce the hashcode from 0 to 1 if it happens to evaluate to 0.
				result = NameIdentifier.GetHashCode();
				if(result == 0) {
					result = 1;
				}
				m_Hashcode = result;
			}
			return result;
		}

		public override bool Equals (object obj) {
			return Equals(obj as ScopedVariableReference);
		}

		public bool Equals(ScopedVariableReference other) {
			if(ReferenceEquals(this, other)) {
				return true;
			}
			if(other is null) {
				return false;
			}

			// Two references are equal when they share the same non-null Element, or otherwise
			// when their hashes match and their identifiers compare equal; the cheap hash
			// comparison runs before the identifier comparison.
			return Element == other.Element && Element != null || 
				   GetHashCode() == other.GetHashCode() && ((IEquatable<IIdentifier>)NameIdentifier).Equals(other.NameIdentifier);
		}

		protected override void WriteTo (IWriter writer) {
			// The empty default passed here matches the default used when reading, so both sides
			// of the file format agree.
			writer.WriteValueAsAttribute(SerializationNamespace, "name", Name, String.Empty);
		}

		protected override void ReadFrom (IReader reader) {
			// A missing attribute reads as an empty string, so a loaded reference always gets a
			// non-null identifier.
			NameIdentifier = reader.ReadValueAsAttribute(SerializationNamespace, "name", String.Empty).AsIdentifier(true);
		}
		#endregion
	}
}
