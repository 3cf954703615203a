/*
 * Declares the property definitions a BACnet server data point carries in the document, plus
 * computed read-only views over them and a unit lookup. Stored properties hold the point's
 * identity, mapped variables and display settings, while temporary properties derive the packed
 * object identifier and the unit text from them. The unit chain starts at the mapped variable's
 * own unit string and runs through TryGetBacnetUnit, which resolves names or numbers against a
 * table loaded once, on first use, from the embedded Units.txt resource. That load fills both the
 * id-to-name and the name-to-id dictionaries, so code reading the name map must first touch
 * m_UnitToUnitName.Value.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using System;
using System.Collections.Generic;
using RALROVO.Core.Gettext;
using System.Linq;
using Document = RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel
{
   public class BacnetDataPointDummyProperties
   {
      public static readonly BacnetDataPointDummyProperties Empty = new BacnetDataPointDummyProperties();

      /// <summary>
      /// Each stored definition uses the same flag set, so all of them are serialized, shown in the
      /// grid and value browser, and force a rebuild when changed.
      /// </summary>
      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<BacnetDataPointType> ObjectTypeProperty = Document.PropertyDefinitions.DefineSimple(
         name: "DataPoint.BacnetServer.ObjectType",
         defaultValue: BacnetDataPointType.AnalogInput,
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<uint> ObjectInstanceProperty = Document.PropertyDefinitions.DefineSimple(
         name: "DataPoint.BacnetServer.ObjectInstance",
         defaultValue: 0u,
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<bool> IsObjectIdentifierValidProperty = Document.PropertyDefinitions.DefineSimple(
         name: "DataPoint.BacnetServer.IsObjectIdentifierValid",
         defaultValue: false,
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      /// <summary>
      /// Read-only view computed from ObjectTypeProperty and ObjectInstanceProperty on every Get;
      /// nothing of its own is stored.
      /// </summary>
      public static readonly TemporaryPropertyDefinition<uint, object> ObjectIdentifierProperty = new TemporaryPropertyDefinition<uint, object>(
         name: "Temporary.DataPoint.Bacnet.ObjectIdentifier",
         getter: x =>
         {
            var objtype = BacnetDataPointDummyProperties.ObjectTypeProperty.Get(x);
            var objinst = BacnetDataPointDummyProperties.ObjectInstanceProperty.Get(x);
            // Packs the type into bits 22 to 31 and the instance into bits 0 to 21: type value 2
            // with instance 5 gives (2 << 22) | 5 = 8388613, and an instance above 0x3FFFFF loses
            // its high bits, so 0x400001 becomes 1.
            return (objinst & 0x3FFFFF) | (((uint)objtype & 0x03FF) << 22);
         },
         setter: (x, value) =>
         {
            throw new NotImplementedException();
         });


      /// <summary>
      /// Unlike most definitions here, ObjectName, TrueText and FalseText pass no defaultValue
      /// argument.
      /// </summary>
      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<string> ObjectNameProperty = Document.PropertyDefinitions.DefineSimple<string>(
         name: "DataPoint.BacnetServer.ObjectName",
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<VariableModelReference> MappedVariableProperty = Document.PropertyDefinitions.DefineSimple<VariableModelReference>(
         name: "DataPoint.BacnetServer.MappedVariable",
         defaultValue: null,
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<VariableModelReference> AlarmPointProperty = Document.PropertyDefinitions.DefineSimple<VariableModelReference>(
         name: "DataPoint.BacnetServer.AlarmPoint",
         defaultValue: null,
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<byte> NotificationClassProperty = Document.PropertyDefinitions.DefineSimple(
         name: "DataPoint.BacnetServer.NotificationClass",
         defaultValue: (byte)0,
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<BacnetPolarity> PolarityProperty = Document.PropertyDefinitions.DefineSimple(
         name: "DataPoint.BacnetServer.Polarity",
         defaultValue: BacnetPolarity.Normal,
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<StateMappings> StateMappingsProperty = Document.PropertyDefinitions.DefineSimple<StateMappings>(
         name: "DataPoint.BacnetServer.StateMappings",
         defaultValue: null,
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<double> MinPresValueProperty = Document.PropertyDefinitions.DefineSimple(
         name: "DataPoint.BacnetServer.MinPresValue",
         defaultValue: 0.0,
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<double> MaxPresValueProperty = Document.PropertyDefinitions.DefineSimple(
         name: "DataPoint.BacnetServer.MaxPresValue",
         defaultValue: 0.0,
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<string> TrueTextProperty = Document.PropertyDefinitions.DefineSimple<string>(
         name: "DataPoint.BacnetServer.TrueText",
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      [ItemDefinition, Definition(typeof(BacnetDataPointDummyProperties))]
      public static readonly PropertyDefinitionBase<string> FalseTextProperty = Document.PropertyDefinitions.DefineSimple<string>(
         name: "DataPoint.BacnetServer.FalseText",
         flags: PropertyFlags.StronglyIndexed | PropertyFlags.ShowInValueBrowser | PropertyFlags.ShowInPropertyGrid | PropertyFlags.Serializable | PropertyFlags.RequiresRebuild);

      /// <summary>
      /// Built once, on the first Value access: maps each unit id to the first non-blank name on
      /// its line, or to null when the line holds only an id, and as a side effect creates and
      /// fills m_UnitNameToUnit.
      /// </summary>
      static Lazy<Dictionary<uint, string>> m_UnitToUnitName = new Lazy<Dictionary<uint, string>>(() =>
      {
         System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
         string resourceName = "RALROVO.SharkPLC.IDE.Resources.Units.txt";
         string content;
         using (System.IO.Stream stream = _assembly.GetManifestResourceStream(resourceName))
         using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
         {
            content = reader.ReadToEnd();
         }

         // Lines are only separated where the resource text uses the running platform's newline
         // sequence.
         var lines = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
         var result = new Dictionary<uint, string>();

         m_UnitNameToUnit = new Dictionary<string, uint>();

         foreach (var line in lines)
         {
            // A line such as "10;A;B" yields id 10 with names A and B.
            var parts = line.Split(';');
            uint unitId;
            // Lines whose first field is not an unsigned integer, such as headers, are skipped
            // entirely.
            if (uint.TryParse(parts[0], out unitId))
            {
               var unitNames = parts.Skip(1).Where(p => !string.IsNullOrWhiteSpace(p));
               foreach (var unitName in unitNames)
               {
                  uint unit;
                  // The first line that names a unit keeps it; a later line reusing the same name
                  // does not replace the mapping.
                  if (!m_UnitNameToUnit.TryGetValue(unitName, out unit))
                  {
                     m_UnitNameToUnit.Add(unitName, unitId);
                  }
               }
               // Add throws if the same id appears on two lines; unitNames is a deferred query, so
               // it is enumerated again here.
               result.Add(unitId, unitNames.FirstOrDefault());
            }
         }

         return result;
      });


      /// <summary>
      /// Case-sensitive name-to-id map; it stays null until the m_UnitToUnitName factory has run.
      /// </summary>
      static Dictionary<string, uint> m_UnitNameToUnit;

      public static readonly TemporaryPropertyDefinition<string, object> UnitsProperty = new TemporaryPropertyDefinition<string, object>(
         name: "Temporary.DataPoint.Bacnet.Units",
         getter: x =>
         {
            var v1 = BacnetDataPointDummyProperties.MappedVariableProperty.Get(x);
            // An unset or unresolved reference yields null, which BacnetUnitProperty turns into
            // the plain no-units text.
            if (v1 != null && v1.IsResolved)
            {
               return PropertyGridRulesTemporaryProperties.Unit.Get(v1.Element);
            }
            return null;
         },
         setter: (x, value) =>
         {
            throw new NotImplementedException();
         });

      /// <summary>
      /// Display form of the mapped variable's unit; with the sample line above, a unit string "B"
      /// shows as "10 A".
      /// </summary>
      public static readonly TemporaryPropertyDefinition<string, object> BacnetUnitProperty = new TemporaryPropertyDefinition<string, object>(
         name: "Temporary.DataPoint.Bacnet.BacnetUnit",
         getter: x => TryGetBacnetUnit(UnitsProperty.Get(x)),
         setter: (x, value) =>
         {
            throw new NotImplementedException();
         });

      /// <summary>
      /// Returns "&lt;id&gt; &lt;name&gt;" for a known unit, otherwise a localized no-units text
      /// that quotes the input when there was one.
      /// </summary>
      public static string TryGetBacnetUnit(string input)
      {
         if (string.IsNullOrEmpty(input))
            return GT._("95 NO-UNITS");

         uint unitId;
         if (TryGetBacnetUnit(input, out unitId))
         {
            // The lookup cannot miss, because a true result only carries an id present in this
            // map; a line with no names gives a null name, so the text ends with the id and a
            // space.
            var unitName = m_UnitToUnitName.Value[unitId];
            return SH.Format("{0} {1}", unitId, unitName);
         }
         return SH.Format(GT._("95 NO-UNITS ('{0}')"), input);
      }

      /// <summary>
      /// Loads the table on first call; a listed id whose line had no names still returns true,
      /// with a null name.
      /// </summary>
      public static bool TryGetBacnetUnitName(uint unitId, out string name)
      {
         return m_UnitToUnitName.Value.TryGetValue(unitId, out name);
      }

      /// <summary>
      /// Tries a number first, then an exact name, then a case-insensitive name scan; on every
      /// failure path unitId is set to 95.
      /// </summary>
      public static bool TryGetBacnetUnit(string input, out uint unitId)
      {
         if (!string.IsNullOrEmpty(input))
         {
            // Reading Value forces the table load, which must happen before m_UnitNameToUnit is
            // read below.
            if (m_UnitToUnitName.Value == null)
            {
               throw new System.ApplicationException();
            }
            if (uint.TryParse(input, out unitId))
            {
               string dummy;
               if (TryGetBacnetUnitName(unitId, out dummy))
               {
                  return true;
               }
               // A number that parses but is not listed is never tried as a name: it gives 95 and
               // false.
               unitId = 95;
               return false;
            }

            if (m_UnitNameToUnit.TryGetValue(input, out unitId))
            {
               return true;
            }

            // Linear fallback, so "a" matches a key "A"; when several keys differ only by case,
            // the first in the dictionary's enumeration order is used.
            foreach (var kvp in m_UnitNameToUnit)
            {
               if (kvp.Key.Equals(input, StringComparison.InvariantCultureIgnoreCase))
               {
                  unitId = kvp.Value;
                  return true;
               }
            }
         }
         unitId = 95; // 95 NO-UNITS
         return false;
      }
   }
}
