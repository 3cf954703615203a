using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
    /// <summary>
    /// Written from its caller (TransformEditor, the data point's transformation editor):
    /// the editor of one default argument of the targets' transformation, by name. It shows the
    /// targets' common value (null when they differ); a value set is set on every target, on a copy
    /// of its transform parameters (the property keeps its values unshared, as the grid's setter does).
    /// </summary>
    public class ArgumentEditor : ViewModelBase
    {
        private readonly Item[] m_Targets;

        public string Name { get; private set; }

        public string Value
        {
            get
            {
                var values = m_Targets.Select(t => FindArgument(DataPointProperties.TransformParametersProperty.Get(t), Name))
                    .Select(a => a?.Value).Distinct().ToArray();
                return values.Length == 1 ? values[0] : null;
            }
            set
            {
                foreach (var target in m_Targets)
                {
                    var parameters = DataPointProperties.TransformParametersProperty.Get(target);
                    if (parameters == null || FindArgument(parameters, Name) == null)
                        continue;
                    var copy = (TransformParameters)parameters.Clone();
                    FindArgument(copy, Name).Value = value;
                    DataPointProperties.TransformParametersProperty.Set(target, copy);
                }
                RaisePropertyChanged("Value");
            }
        }

        private ArgumentEditor(Item[] targets, string name)
        {
            m_Targets = targets;
            Name = name;
        }

        private static ArgumentDefinition FindArgument(TransformParameters parameters, string name)
        {
            return parameters?.DefaultArguments.FirstOrDefault(a => a.Name != null && a.Name.ToString() == name);
        }

        /// <summary>
        /// One editor per default argument of the first target's transformation; none when the
        /// targets are not all items or do not share one transformation.
        /// </summary>
        public static ArgumentEditor[] Generate(object[] targets)
        {
            var items = (targets ?? new object[0]).OfType<Item>().ToArray();
            if (items.Length == 0 || items.Length != targets.Length)
                return new ArgumentEditor[0];
            var first = DataPointProperties.TransformParametersProperty.Get(items[0]);
            if (first == null || items.Any(t => !first.Equals(DataPointProperties.TransformParametersProperty.Get(t))))
                return new ArgumentEditor[0];
            return first.DefaultArguments.Where(a => a.Name != null)
                .Select(a => new ArgumentEditor(items, a.Name.ToString())).ToArray();
        }
    }
}
