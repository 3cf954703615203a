/*
 * Declares a validation hook that receives a path string and a SimpleValidator.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public interface ISimpleValidatable
    {
        void SimpleValidate(string path, SimpleValidator validator);
    }
}
