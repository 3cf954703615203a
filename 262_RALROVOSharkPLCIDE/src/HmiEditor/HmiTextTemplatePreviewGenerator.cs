/*
 * Writes a plain-text tree of a text template's menu to a file, one line per entry, with tab
 * indents and '-', '+' or 'L' marks for first, middle and last siblings. ExportPreview handles the
 * root's direct children and hands each one to PrintEntryPreview, which recurses. An entry whose
 * gadget links another text template is expanded with that template's root children instead of its
 * own. IsTemplateCyclicallyReferenced stops that expansion when a linked template repeats one
 * already on the path. The static helpers parse text as a decimal and format it with as many
 * decimals as a format string shows.
 */
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiEditor
{
    public class HmiTextTemplatePreviewGenerator
    {
        private HmiTextTemplate m_RootTemplate;

        public HmiTextTemplatePreviewGenerator(HmiTextTemplate root)
        {
            m_RootTemplate = root;
        }

        public void ExportPreview(string filepath)
        {
            HmiTextMenuEntry[] children = m_RootTemplate.RootMenuEntry.ChildrenEx.ToArray();
            // File.CreateText overwrites any file already at filepath.
            using (TextWriter tw = File.CreateText(filepath))
            {
                char? prepend = null;
                bool parentIsOnlyOrLastChild = children.Length <= 1;
                // Top-level marks work like this: a single child gets no mark; otherwise the first
                // gets '-', middle ones '+', and the last 'L'. With three children the marks are
                // '-', '+', 'L' and the flag passed is false, false, true.
                for (int i = 1; i <= children.Length; ++i)
                {
                    if (children.Length == 1)
                        prepend = null;
                    else if (i == children.Length)
                    {
                        prepend = 'L';
                        parentIsOnlyOrLastChild = true;
                    }
                    else if (i == 1)
                        prepend = '-';
                    else
                        prepend = '+';

                    PrintEntryPreview(tw, children[i - 1], String.Empty, prepend, parentIsOnlyOrLastChild);
                }
            }
        }

        private void PrintEntryPreview(TextWriter tw, HmiTextMenuEntry entry, string indent, char? prepend, bool parentIsOnlyOrLastChild)
        {
            if (entry == null)
                return;

            HmiTextMenuEntry[] children = null;

            // A template gadget shows the linked template's root children, not the entry's own.
            // With no link, or a link to a non-text template, children stays null and nothing is
            // printed below it.
            if (entry.Gadget is HmiTemplateGadget)
            {
                HmiTemplateGadget templGadget = (HmiTemplateGadget)entry.Gadget;
                if (templGadget.TemplateLink != null)
                {
                    HmiTextTemplate template = templGadget.TemplateLink.Template as HmiTextTemplate;
                    if (template != null)
                        children = template.RootMenuEntry.ChildrenEx.ToArray();
                }

            }
            else
                children = entry.ChildrenEx.ToArray();

            // A null gadget prints nothing between the mark and ' >'. ' >' marks an openable
            // gadget, and every line written here ends with a tab.
            string printLine = indent + (prepend != null ? prepend.ToString() : "") + entry.Gadget?.GetPreviewExportString() + (entry.HasOpenableGadget ? " >" : "") + "\t";
            tw.WriteLine(printLine);
            // Children of a last or only child get a plain tab. Otherwise '-\t' keeps a
            // continuation mark under the still-open parent.
            indent += (parentIsOnlyOrLastChild ? "\t" : "-\t");
            for (int i = 1; i <= (children?.Length ?? 0); ++i)
            {
                var child = children[i - 1];
                // Below the top level the first child gets '+', not '-'; only the last child gets
                // 'L'.
                char curChar = (i == children.Length ? 'L' : '+');

                if (child.Gadget is HmiTemplateGadget)
                {
                    // A child linking a template already on the path is printed as one line, with
                    // no ' >' or trailing tab, and is not expanded, which ends the recursion
                    // there.
                    if (IsTemplateCyclicallyReferenced(entry, (child.Gadget as HmiTemplateGadget).TemplateLink?.Template as HmiTextTemplate))
                    {
                        tw.WriteLine(indent + curChar + child.Gadget.GetPreviewExportString());
                        continue;
                    }
                }

                PrintEntryPreview(tw, child, indent, curChar, (children.Length <= 1 || i == children.Length));

            }
        }

        /// <summary>
        /// Templates are compared by ParentItem: first against the root template, then against each
        /// template gadget up the ParentEntry chain, and finally against the template owning the
        /// topmost entry. Reaching the top always returns, so the final false is reached only when
        /// mirroredParent is null.
        /// </summary>
        private bool IsTemplateCyclicallyReferenced(HmiTextMenuEntry mirroredParent, HmiTextTemplate actualTemplate)
        {
            if (actualTemplate == null)
                return false;

            HmiTextMenuEntry parentEntry = mirroredParent;
            if (this.m_RootTemplate.ParentItem == actualTemplate.ParentItem)
                return true;

            while (parentEntry != null)
            {
                if (parentEntry.Gadget is HmiTemplateGadget)
                {
                    if ((parentEntry.Gadget as HmiTemplateGadget).TemplateLink?.Template is HmiTextTemplate parentTemplate
                        && parentTemplate.ParentItem == actualTemplate.ParentItem)
                        return true;
                }

                if (parentEntry.ParentEntry == null)
                {
                    return parentEntry.ParentTemplate.ParentItem == actualTemplate.ParentItem;
                }
                else
                    parentEntry = parentEntry.ParentEntry;
            }

            return false;
        }

        public static string ApplyFormatString(string formatString, string toFormat)
        {
            object value = TryGetNumericValue(toFormat);
            // Text that does not parse as a number is returned unchanged.
            if (value is decimal)
            {
                decimal numeric = (decimal)value;
                // Only the count of characters after the first '.' matters. For '0.00', length 4
                // and dot 1 make length 3 and decimals 2, giving 'F2', so 3.14159 prints as 3.14.
                // With no dot, 'F0' is used.
                int length = formatString.Length;
                int dot = formatString.IndexOf('.');
                int decimals = 0;
                if (dot >= 0)
                {
                    --length;
                    decimals = length - dot;
                }

                // Invariant culture makes the output use '.' as separator whatever the UI culture.
                return numeric.ToString("F" + decimals, CultureInfo.InvariantCulture);
            }
            else
                return toFormat;
        }

        public static object TryGetNumericValue(string val)
        {
            decimal numericVal;
            // Current culture is tried first with the default style, which rejects exponents:
            // '1e3' fails here and is then read by the invariant Float parse as 1000. The result
            // is a boxed decimal, or null when no parse succeeds.
            if (Decimal.TryParse(val, out numericVal))
                return numericVal;

            if (Decimal.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out numericVal))
                return numericVal;

            if (Decimal.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out numericVal))
                return numericVal;

            return null;
        }
    }
}
