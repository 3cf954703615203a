/*
 * Describes the data point table as one kind of HMI display: a localized name and tooltip, a
 * single allowed template type in both normal and simple mode, a name-uniqueness check for new
 * templates, and a fresh parameters object for the new-template dialog. One shared instance is
 * exported through MEF as an HmiDisplayType, so the host finds it alongside the other display
 * types. All state is static and read-only.
 */
using System;
using Lists = System.Collections.Generic;
using Linq = System.Linq;
using Tuple = System.Tuple;
using Text = System.Text;
using ComponentModel = System.ComponentModel;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using GT = RALROVO.Core.Gettext.GT;
using RALROVO.Core.Utility;
using System.Windows;
using Xaml = System.Windows.Markup.XamlReader;
using UI = System.Windows.Controls;
using Window = System.Windows.Window;
using SysIo = System.IO;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class DpTableDisplayType : HmiDisplayType
    {
        public override string Name
        {
            get { return GT._("Data Point Table"); }
        }

        public override string Tooltip
        {
            get { return GT._("Data Point Table - Template for Data Point SCADA Export"); }
        }

        /// <summary>
        /// Always false, so HMI import is not offered for this display type.
        /// </summary>
        public bool CanUseHmiImport
        {
            get { return false;}
        }

        /// <summary>
        /// Both allowed-type lists hold the same single entry, so only the SCADA data point table
        /// template is accepted whichever mode is active. They are static, so every call returns
        /// the same array.
        /// </summary>
        private static readonly Lists.IEnumerable<HmiTemplateType> m_AllowedTemplateTypes =
            new HmiTemplateType[] { HmiTemplateType.ExportImportScada_DataPointTable };

        public override Lists.IEnumerable<HmiTemplateType> AllowedTypes
        {
            get { return m_AllowedTemplateTypes; }
        }

        private static readonly Lists.IEnumerable<HmiTemplateType> m_AllowedTemplateTypesSimpleMode =
            new HmiTemplateType[] { HmiTemplateType.ExportImportScada_DataPointTable };
        public override Lists.IEnumerable<HmiTemplateType> AllowedTypesSimpleMode
        {
            get { return m_AllowedTemplateTypesSimpleMode; }
        }

        /// <summary>
        /// Creates uniqueness predicate for the template.
        /// </summary>
        /// <returns></returns>
        public override Func<string, Tuple<bool, string>> CreateTemplateNamePredicate(Item parentScope)
        {
            // Each call of the returned predicate checks the name against the name property of
            // items of kind dp_table_template under parentScope. It pairs the result with the
            // message to show. The message is present even when the name is unique, so callers
            // must read the bool first.
            return (name) => Tuple.Create(
                SolutionRules.IsUnique<string>(
                    name,
                    ItemProperties.NameProperty,
                    "dp_table_template",
                    parentScope,
                    null),
                    GT._("There already exists template with the given name."));
        }


        /// <summary>
        /// The new-template dialog edits these (whether the SCADA-import variables are added to the new table).
        /// </summary>
        public override HmiDisplayTypeParameters CreateDisplayTypeParameters()
        {
            // A new object on each call, so values edited in one dialog never leak into the next.
            return new DpTableDisplayTypeParameters();
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        [ComponentModel.Composition.Export(typeof(HmiDisplayType))]
        public static readonly DpTableDisplayType Type = new DpTableDisplayType();

    }
}
