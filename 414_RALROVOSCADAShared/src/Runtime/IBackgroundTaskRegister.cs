/*
 * Pairs a Task with a text description in a struct, and declares a register that accepts such
 * pairs.
 */
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Runtime
{
    public struct BackgroundTaskItem
    {
        public Task Task;
        public string TaskDescription;
    }

    public interface IBackgroundTaskRegister
    {
        void Register(BackgroundTaskItem item);
    }
}
