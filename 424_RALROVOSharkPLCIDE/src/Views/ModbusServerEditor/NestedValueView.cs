/*
 * A factory that builds a NestedValueView typed to a property's runtime value type.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;


namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
    public static class NestedValueView
    {
        public static IViewModel Create(object o, PropertyDefinitionBase property)
        {
            // Closes the generic over PropertyValueType and passes o and property to its
            // constructor; the as-cast yields null if the result isn't an IViewModel.
            IViewModel nestedView = Activator.CreateInstance(typeof(NestedValueView<>).MakeGenericType(property.PropertyValueType), o, property) as IViewModel;

            return nestedView;
        }
    }
}
