/*
 * Registers metadata for variable models: a translated property-grid group name, editing in the
 * property grid, and one ascending sort key. GetWeight supplies that key from the variable's
 * position in its array.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Gettext;
using System;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    internal static class VariableModelMetadata
    {
        /// <summary>
        /// Accepts a variable model or a model view wrapping one. Any other object, or a view whose
        /// wrapped item is null, weighs 0.
        /// </summary>
        static int GetWeight(object o)
        {
            var model = o as VariableModel;
            if (model == null && o is RALROVO.ApplicationModel.IModelView<VariableModel>)
                model = (o as RALROVO.ApplicationModel.IModelView<VariableModel>).WrappedItem;
            if (model == null)
                return 0;

            // Array elements weigh their index and array segments their start index, so segments
            // starting at 0, 10 and 20 stay in that order. Every other role weighs 0, so variables
            // outside arrays all tie.
            var arrayElement = model.Role as VariableModel.ArrayElementRole;
            var arraySegment = model.Role as VariableModel.ArraySegmentRole;
            if (arrayElement != null)
                return arrayElement.Index;
            else if (arraySegment != null)
                return arraySegment.StartIndex;
            else
                return 0;
        }

		[ItemDefinition]
        [Definition(typeof(Type))]
		static readonly MetadataDefinition VariableModelMetadata2 = MetadataDefinition.Create(
            typeof(VariableModel),
            MetadataProperties.PropertyGridGroupName, GT._("Variable Properties"),
            MetadataProperties.EditableInPropertyGrid, true,
            MetadataProperties.Sort, new SortBase[]
            {
                new Sort<int>(x => (GetWeight(x), true)) { SortOrder = 1, SortDirection = ListSortDirection.Ascending }
            }
	    );
    }
}
