/*
 * Gives Model one-call CSV import and export for four kinds of content: EDE records, object types,
 * state texts and units. Each method builds a fresh importer or exporter around the model and runs
 * it once, so no state is kept between calls. Exports return the generated text; imports change
 * the given model in place and return nothing.
 */
using RALROVO.Bacnet.Ede.Export;
using RALROVO.Bacnet.Ede.Import;

namespace RALROVO.Bacnet.Ede
{
    public static class ModelExtensions
    {
        public static string CsvExportEde(this Model model)
        {
            CsvExporterEde csvExporterEde = new CsvExporterEde(model);
            return csvExporterEde.Export();
        }

        public static string CsvExportObjectTypes(this Model model)
        {
            CsvExporterObjectTypes csvExporterObjectTypes = new CsvExporterObjectTypes(model);
            return csvExporterObjectTypes.Export();
        }

        public static string CsvExportStateTexts(this Model model)
        {
            CsvExporterStateTexts csvExporterStateTexts = new CsvExporterStateTexts(model);
            return csvExporterStateTexts.Export();
        }

        public static string CsvExportUnits(this Model model)
        {
            CsvExporterUnits csvExporterUnits = new CsvExporterUnits(model);
            return csvExporterUnits.Export();
        }

        /// <summary>
        /// Adds header values and records from EDE text to the model; existing records stay, so
        /// importing the same text twice duplicates its records.
        /// </summary>
        public static void CsvImportEde(this Model model, string csvContentEde)
        {
            CsvImporterEde csvImporterEde = new CsvImporterEde(model, csvContentEde);
            csvImporterEde.Import();
        }

        /// <summary>
        /// Codes already in the model are kept; the import only fills in codes not yet present.
        /// </summary>
        public static void CsvImportObjectTypes(this Model model, string csvContentObjectTypes)
        {
            CsvImporterObjectTypes csvImporterObjectTypes = new CsvImporterObjectTypes(model, csvContentObjectTypes);
            csvImporterObjectTypes.Import();
        }

        public static void CsvImportStateTexts(this Model model, string csvContentStateTexts)
        {
            CsvImporterStateTexts csvImporterStateTexts = new CsvImporterStateTexts(model, csvContentStateTexts);
            csvImporterStateTexts.Import();
        }

        public static void CsvImportUnits(this Model model, string csvContentUnits)
        {
            CsvImporterUnits csvImporterUnits = new CsvImporterUnits(model, csvContentUnits);
            csvImporterUnits.Import();
        }
    }
}
