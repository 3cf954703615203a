/*
 * Holds an ordered set of value-to-text state mappings. Two collections are equal when they have
 * the same length and pairwise equal mappings, and null and empty collections count as equal.
 * Static factories build generated mappings, with the edit flag false, either from persisted TPG
 * state descriptions, from a type's default states, or from an enumerated type's values. The reset
 * check compares collections that are otherwise equal and looks only at their edit flags. Clone
 * copies every mapping.
 */
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;
using RALROVO.Core.Extensions;
using System;
using System.Linq;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base {

  [SerializationGuid("1781B941-8E6C-4C33-87A6-50353CACFA41")]
  public class HmiStateMappings : HmiStateMappingsBase<HmiStateMapping>, IHmiExtraResetCheck {

    /// <summary>
    /// Two-state default with OFF=0 and ON=1; both entries are flagged as user-edited.
    /// </summary>
    public static readonly HmiStateMappings Default = new HmiStateMappings(
      new HmiStateMapping("OFF", 0, true),
      new HmiStateMapping("ON", 1, true)
    );

    #region Constructors and Destructor

    public HmiStateMappings(IEnumerable<HmiStateMapping> mappings) : base(mappings) {
      // empty
    }

    public HmiStateMappings(params HmiStateMapping[] mappings) : base(mappings) {
      // empty
    }

    public HmiStateMappings() : base(Enumerable.Empty<HmiStateMapping>()) {
      // empty
    }

    #endregion

    public static bool operator == (HmiStateMappings x, HmiStateMappings y) {
      if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
        return ReferenceEquals(x, y); // => both null

      // A null array and a zero-length array are treated alike, so either one equals the other.
      if (x.m_Mappings == null || x.m_Mappings.Length == 0 || y.m_Mappings == null || y.m_Mappings.Length == 0) {
        return (x.m_Mappings == null || x.m_Mappings.Length == 0) && (y.m_Mappings == null || y.m_Mappings.Length == 0);
      }

      if (x.m_Mappings.Length != y.m_Mappings.Length)
        return false;

      // Order matters: {0,1} and {1,0} differ. Each pair is compared by text and value only, not
      // by edit flag.
      for (int i = 0; i < x.m_Mappings.Length; ++i) {
        if (x.m_Mappings[i] != y.m_Mappings[i])
          return false;
      }

      return true;
    }

    public static bool operator != (HmiStateMappings x, HmiStateMappings y) {
      return !(x == y);
    }

    public override bool Equals(object obj) {
      return obj != null && obj is HmiStateMappings && this == (obj as HmiStateMappings);
    }

    public override int GetHashCode() {
      if (m_Mappings == null || m_Mappings.Length == 0)
        return 0;

      // Uses only the count, which stays consistent with == because equal collections always have
      // equal lengths.
      return m_Mappings.Length;
    }

    public override string ToString() {
      if (m_Mappings == null || m_Mappings.Length == 0)
        return string.Empty;

      // Only the first three mappings are listed. With five mappings the output shows three of
      // them followed by "...".
      int propertyMaxLength = 3;

      IEnumerable<string> result = m_Mappings.Take(propertyMaxLength).Select((i) => i.ToString());

      if (result.Count() < m_Mappings.Length)
        result = result.Concat(new[] { "..." });

      return SH.Format(
        GT._("Collection ({0} items, {1})"),
        m_Mappings.Length,
        string.Join(", ", result)
      );
    }

    public virtual string GetLongestText() {
      if (m_Mappings != null) {
        // OrderByDescending is stable, so when two texts have the same length the earlier mapping
        // wins.
        var s = m_Mappings.Where((mapping) => mapping.Text != null).OrderByDescending((mapping) => mapping.Text.Length).FirstOrDefault();

        if (s != null && s.Text != null) {
          return s.Text;
        }
      }

      return string.Empty;
    }

    public static HmiStateMappings CreateFromTPG(object source) {
      // A link is replaced by the object it targets before any states are looked up.
      if (source is HmiLinkBase) {
        source = (source as HmiLinkBase).TargetObject;
      }

      if (source == null) {
        return null;
      }

      List<HmiStateMapping> statemappings = new List<HmiStateMapping>();
      // Stored state descriptions take precedence; the type's default states are used only when
      // none are stored.
      PersistentStateDescription[] stateDescriptions = LibraryModel.TemporaryPropertiesTpg.TpgStateDescriptions.Get(source);

      if (stateDescriptions != null) {
        foreach (PersistentStateDescription stateDescription in stateDescriptions) {
          // Each value is first converted to a decimal directly. If that throws, it is read as a
          // boolean, so "True" becomes 1. If both conversions fail, the entry is skipped.
          try {
            statemappings.Add(new HmiStateMapping(stateDescription.Description, Convert.ToDecimal(stateDescription.Value), false));
            continue;
          }
          catch (Exception) {}

          try {
            statemappings.Add(new HmiStateMapping(stateDescription.Description, Convert.ToDecimal(Convert.ToBoolean(stateDescription.Value)), false));
          }
          catch (Exception) {}
        }
      }
      else {
        // Returns null when the variable type or its grid descriptor cannot be resolved, not an
        // empty collection.
        RALROVO.SharkPLC.Compiler.STLib.Type type = source.GetVariableType(true);

        if (type == null) {
          return null;
        }

        ITpgTypeDescriptor descriptor = PropertyGridDescriptorManager.Current.TryGetDescriptor(type) as ITpgTypeDescriptor;

        if (descriptor == null) {
          return null;
        }

        foreach (IScheduleStateDescription state in descriptor.GetDefaultStates()) {
          try {
            statemappings.Add(new HmiStateMapping(state.Description, Convert.ToDecimal(state.Value), false));
            continue;
          }
          catch (Exception) {}

          try {
            statemappings.Add(new HmiStateMapping(state.Description, Convert.ToDecimal(Convert.ToBoolean(state.Value)), false));
          }
          catch (Exception) {}
        }
      }

      return new HmiStateMappings(statemappings.ToArray());
    }

    public static HmiStateMappings CreateFromEnumeratedType(EnumeratedType enumerated) {
      if (enumerated == null) {
        return null;
      }

      HmiStateMapping[] mappings = new HmiStateMapping[enumerated.Values.Length];

      for (int i = 0; i < mappings.Length; i++) {
        // The position becomes the value and the enumerated value becomes the text, so A,B,C give
        // 0="A", 1="B", 2="C".
        mappings[i] = new HmiStateMapping(enumerated.Values[i].Value, i, false);
      }

      return new HmiStateMappings(mappings.ToArray());
    }

    #region IHmiExtraResetCheck Members

    bool IHmiExtraResetCheck.IsViableForReset(object other) {
      // This is true only when other has the same texts and values and at least one position
      // differs in its edit flag, for example a generated set compared with the same set after the
      // user edited it.
      if (other is HmiStateMappings && (other as HmiStateMappings).Equals(this)) {
        HmiStateMappings otherHmiStateMappings = other as HmiStateMappings;
        for (int i = 0; i < m_Mappings.Length; i++) {
          if (otherHmiStateMappings.ElementAt(i).UserEdited != this.ElementAt(i).UserEdited) {
            return true;
          }
        }
      }

      return false;
    }

    #endregion

    #region ICloneable Members

    public override object Clone() {
      if (m_Mappings == null) {
        return new HmiStateMappings();
      }

      // Each mapping is cloned separately, so editing the copy's mappings leaves the original
      // unchanged. OfType drops any clone that is not an HmiStateMapping.
      return new HmiStateMappings(
        m_Mappings.Select((m) => m.Clone() as HmiStateMapping).OfType<HmiStateMapping>()
      );
    }

    #endregion

  }

}
