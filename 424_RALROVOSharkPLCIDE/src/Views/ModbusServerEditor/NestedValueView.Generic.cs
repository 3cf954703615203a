using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
    /// <summary>
    /// (written from NestedValueView.Create, which makes one for a grid row and a property of the row's data
    /// point parameters): the view of that property's value on the parameters nested in the row's data point.
    /// </summary>
    public class NestedValueView<T> : SimplePropertyView<T>
    {
        public NestedValueView(object row, PropertyDefinitionBase property)
            : base(DataPointProperties.DataPointParameters.Get(row), (PropertyDefinitionBase<T>)property)
        {
        }
    }
}
