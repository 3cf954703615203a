/*
 * Transform with id 0 and an Invalid return type; Write emits only the id.
 */
namespace RALROVO.SharkPLC.ExecutableImage
{
    public class NoneTransform : IServerVariableTransform
    {
        public NoneTransform(SharkExecutableImage image)
            : base(image, 0, BuiltInTypeVmUids.Invalid)
        {
        }
    }
}
