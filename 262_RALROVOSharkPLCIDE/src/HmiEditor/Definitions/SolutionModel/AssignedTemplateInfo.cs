/*
 * Pairs an HMI text template with the path it is exported to, giving the two tuple items readable
 * names.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel
{
    public class AssignedTemplateInfo : Tuple<HmiTextTemplate, string>
    {
        public HmiTextTemplate Template => this.Item1;
        public string ExportPath => this.Item2;

        public AssignedTemplateInfo(HmiTextTemplate template, string exportPath) : base(template, exportPath) { }
    }
}
