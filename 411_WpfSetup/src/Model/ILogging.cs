/*
 * Contract exposing a name and its service log model.
 */
using WpfSetup.Model.Service;

namespace WpfSetup.Model
{
    public interface ILogging
    {
        string Name { get; }
        SeviceLogModel SeviceLogModel { get; }
    }
}
