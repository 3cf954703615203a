/*
 * Gives a sub view for a key, using a factory that takes an object and returns a view model.
 */
using RALROVO.ApplicationModel;
using System;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
    public interface ISubViewContainer
    {
        IViewModel GetCreateSubView(object key, Func<object, IViewModel> subViewFactory);
    }
}
