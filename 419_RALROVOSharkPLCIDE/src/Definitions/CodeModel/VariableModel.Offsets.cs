using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    public sealed partial class VariableModel
    {
        /// <summary>
        /// (written from its callers, the deploy metadata exports of 340 and 282): the offset and
        /// type, within the type <paramref name="root"/>, of the value the models lead to, each model one
        /// step of the path (its own part of FieldPath: ".field", ".base", "[i]"), as GetOffsetAndLength looks
        /// a model up in its root's section; false when the path does not lead through the type.
        /// </summary>
        public static bool TryCalculateOffset(ReadOnlySpan<VariableModel> path, DataTypeSection root, out uint offset, out DataTypeSection type)
        {
            var sb = new StringBuilder();
            foreach (var model in path)
                sb.Append(model.FieldPath.Substring(model.Parent?.FieldPath.Length ?? 0));
            return Image.TryCalculateOffsetByPath(sb.ToString().AsSpan(), root, out offset, out _, out type);
        }

        /// <summary>
        /// (the server deploys of 255, 149 and 151 pass the deploy's compiled image): GetOffsetAndLength
        /// within the image's section of the model's root variable.
        /// </summary>
        public bool GetOffsetAndLength(Image image, out bool readOnly, out uint offset, out uint length)
        {
            var key = VariableModelParentOrSelf.GetSectionMapKey();
            var section = image?.Variables.FirstOrDefault(variable => SectionMapKey.Create(variable).Equals(key));
            var sectionMap = new Dictionary<SectionMapKey, ProgramPartSection>();
            if (section != null)
                sectionMap.Add(key, section);
            return GetOffsetAndLength(sectionMap, out readOnly, out offset, out length);
        }
    }
}
