using RALROVO.Core.Gettext;
using GT = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Mbus.Resources
{
   /// <summary>
   ///    Contains property strings.
   /// </summary>
   public static class Strings
   {
      #region public

      /// <summary>
      /// Detection Progress:
      /// </summary>
      public static string DetectionProgressWithColon
      {
         get
         {
            // The trailing space is part of the translation key, so it must be kept in the catalog
            // entry and is there for text that follows on the same line.
            return GT._("Detection Progress: ");
         }
      }

      /// <summary>
      /// Address type
      /// </summary>
      public static string AddressType
      {
         get
         {
            // Each getter calls the gettext lookup on every access instead of caching, so the text
            // follows the current UI language when it changes.
            return GT._("Address type");
         }
      }

      /// <summary>
      /// Primary
      /// </summary>
      public static string PrimaryAddress
      {
         get
         {
            return GT._("Primary");
         }
      }

      /// <summary>
      /// Secondary
      /// </summary>
      public static string SecondaryAddress
      {
         get
         {
            return GT._("Secondary");
         }
      }

      /// <summary>
      /// Address
      /// </summary>
      public static string Address
      {
         get
         {
            return GT._("Address");
         }
      }

      /// <summary>
      /// Address range
      /// </summary>
      public static string AddressRange
      {
         get
         {
            return GT._("Address range");
         }
      }

      /// <summary>
      /// Start address:
      /// </summary>
      public static string StartAddress
      {
         get
         {
            // The colon is part of the key, so this text and a colon-free version are translated
            // separately.
            return GT._("Start address:");
         }
      }

      /// <summary>
      /// End address:
      /// </summary>
      public static string EndAddress
      {
         get
         {
            return GT._("End address:");
         }
      }
      /// <summary>
      /// Identification number
      /// </summary>
      public static string IdentNr
      {
         get
         {
            return GT._("Identification number");
         }
      }

      /// <summary>
      /// Manufacturer
      /// </summary>
      public static string Manufacturer
      {
         get
         {
            return GT._("Manufacturer");
         }
      }

      /// <summary>
      /// Medium
      /// </summary>
      public static string Medium
      {
         get
         {
            return GT._("Medium");
         }
      }

      /// <summary>
      /// Available variables
      /// </summary>
      public static string AvailableVariables
      {
         get
         {
            return GT._("Available variables");
         }
      }

      /// <summary>
      /// Available Prototype
      /// </summary>
      public static string PrototypeName
      {
         get
         {
            return GT._("Available Prototype");
         }
      }

      /// <summary>
      /// Only release status
      /// </summary>
      public static string UseOnlyReleaseStatus
      {
         get
         {
            return GT._("Only release status");
         }
      }

      /// <summary>
      /// Manufacturer (From DIF):
      /// </summary>
      public static string ManufactuerFromDifColon
      {
         get
         {
            // The property name keeps its spelling as it stands; renaming it breaks every caller
            // that uses it.
            return GT._("Manufacturer (From DIF):");
         }
      }

      /// <summary>
      /// Model (From DIF):
      /// </summary>
      public static string ModelFromDifColon
      {
         get
         {
            return GT._("Model (From DIF):");
         }
      }

      /// <summary>
      /// Version (From DIF):
      /// </summary>
      public static string VersionFromDifColon
      {
         get
         {
            return GT._("Version (From DIF):");
         }
      }

      /// <summary>
      /// Set primary address
      /// </summary>
      public static string SetPrimaryAddress
      {
         get
         {
            return GT._("Set primary address");
         }
      }

      /// <summary>
      /// Set
      /// </summary>
      public static string SetAddress
      {
         get
         {
            // This is a short key like "Set", "Create" and "Import", so it shares one translation
            // with every other use of the same word in the catalog.
            return GT._("Set");
         }
      }

      /// <summary>
      /// Create
      /// </summary>
      public static string DeviceCreate
      {
         get
         {
            return GT._("Create");
         }
      }

      /// <summary>
      /// Import
      /// </summary>
      public static string VariableImport
      {
         get
         {
            return GT._("Import");
         }
      }

      /// <summary>
      /// Info
      /// </summary>
      public static string VariableVarInfo
      {
         get
         {
            return GT._("Info");
         }
      }

      /// <summary>
      /// Function
      /// </summary>
      public static string VariableFunction
      {
         get
         {
            return GT._("Function");
         }
      }

      /// <summary>
      /// DataType
      /// </summary>
      public static string VariableDataType
      {
         get
         {
            return GT._("DataType");
         }
      }

      /// <summary>
      /// StorageNumber
      /// </summary>
      public static string VariableStorageNumber
      {
         get
         {
            return GT._("StorageNumber");
         }
      }

      /// <summary>
      /// Tariff
      /// </summary>
      public static string VariableTariff
      {
         get
         {
            return GT._("Tariff");
         }
      }

      /// <summary>
      /// Sub unit
      /// </summary>
      public static string VariableSubUnit
      {
         get
         {
            return GT._("Sub unit");
         }
      }

      /// <summary>
      /// Multiplier
      /// </summary>
      public static string VariableMultiplier
      {
         get
         {
            return GT._("Multiplier");
         }
      }
      #endregion public
   }
}
