/*
 * Maps one numeric state value to a display text and tracks whether that pair was set by the user
 * or generated. Equality and hashing use only Text and Value, so two mappings that differ only in
 * the edit flag compare equal. ReadFrom and WriteTo persist the pair as attributes, and the edit
 * flag is written only when it is false.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base {

  [SerializationGuid("24B0B653-C45D-41D5-8321-72A90F2165A4")]
  public class HmiStateMapping : IRalrovoSerializable, ICloneable {
    /// <summary>
    /// The text shown for the state value in m_Value.
    /// </summary>
    protected string m_Text;

    protected decimal m_Value;

    /// <summary>
    /// Becomes true on any write through Text or Value; generated mappings start with false.
    /// </summary>
    protected bool m_IsUserUsed;

    /// <summary>
    /// Shared instance for value 0 with text "0", marked user-edited through the constructor's
    /// default argument.
    /// </summary>
    public static HmiStateMapping Default = new HmiStateMapping("0", 0M);

    public string Text {
      get {
        return m_Text;
      }
      set {
        m_Text = value;

        if (!m_IsUserUsed) {
          m_IsUserUsed = true;
        }
      }
    }

    public decimal Value {
      get {
        return m_Value;
      }
      set {
        m_Value = value;

        if (!m_IsUserUsed) {
          m_IsUserUsed = true;
        }
      }
    }

    public bool UserEdited{ get{ return m_IsUserUsed; }}

    public HmiStateMapping() {
      // empty
    }

    /// <summary>
    /// Passing false for isUserEdited marks the mapping as generated rather than typed in by the
    /// user.
    /// </summary>
    public HmiStateMapping(string text, decimal value, bool isUserEdited = true) {
      m_Text = text;
      m_Value = value;
      m_IsUserUsed = isUserEdited;
    }

    #region IRalrovoSerializable Members

    public string DefaultName {
      get {
        return GetType().Name;
      }
    }

    public Guid TypeId {
      get {
        return SerializationGuidAttribute.GetTypeGuid(GetType());
      }
    }

    public static bool operator == (HmiStateMapping x, HmiStateMapping y) {
      if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
        return ReferenceEquals(x, null) && ReferenceEquals(y, null);

      return (
        x.Text == y.Text &&
        x.Value == y.Value
      );
    }

    public static bool operator != (HmiStateMapping x, HmiStateMapping y) {
      return !(x == y);
    }

    /// <summary>
    /// Requires the exact type, so an instance of a derived class is never Equals to a base
    /// instance even with the same text and value.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj == null)
        return false;

      if (obj.GetType() != typeof(HmiStateMapping))
        return false;

      return this == (HmiStateMapping)obj;
    }

    public override int GetHashCode() {
      // A null Text hashes like an empty string, so a null Text never throws here.
      return Value.GetHashCode() ^ (Text ?? string.Empty).GetHashCode();
    }

    /// <summary>
    /// Missing attributes fall back to value 0, text "" and edited true.
    /// </summary>
    public virtual void ReadFrom(IReader reader) {
      m_Value = reader.ReadValueAsAttribute<decimal>("http://dev.vendor.example/shark-ide-2", "value", 0);
      m_Text = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "text", "");
      m_IsUserUsed = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/shark-ide-2", "edited", true);
    }

    public virtual void WriteTo(IWriter writer) {
      writer.WriteValueAsAttribute<decimal>("http://dev.vendor.example/shark-ide-2", "value", Value);
      writer.WriteValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "text", Text);

      // Omitting the attribute when true relies on ReadFrom defaulting "edited" to true, so the
      // flag survives a write and read round trip.
      if (!UserEdited) {
        writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/shark-ide-2", "edited", UserEdited);
      }
    }

    public override string ToString() {
      // For Value 1 and Text "ON" this gives [1]="ON".
      return string.Format("[{0}]=\"{1}\"", Value, Text);
    }

    #endregion

    #region ICloneable Members

    public virtual object Clone() {
      return MemberwiseClone();
    }

    #endregion

  }
}
