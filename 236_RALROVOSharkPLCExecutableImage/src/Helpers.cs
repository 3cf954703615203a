/*
 * Maps each elementary structured-text target type to its storage size in bytes: 1 for the 8-bit
 * types and Bool, 2 for the 16-bit types, 4 for the 32-bit types and Real, and 8 for the 64-bit
 * types, Lreal and the time and date types.
 */
namespace RALROVO.SharkPLC.ExecutableImage
{
    public class Helpers
    {
        public static uint GetStTargetTypeSize(StTargetType type)
        {

            switch (type)
            {
                case StTargetType.Sint:
                case StTargetType.Usint:
                case StTargetType.Bool:
                case StTargetType.Byte:
                    return 1;

                case StTargetType.Int:
                case StTargetType.Uint:
                case StTargetType.Word:
                    return 2;

                case StTargetType.Dint:
                case StTargetType.Udint:
                case StTargetType.Dword:
                case StTargetType.Real:
                    return 4;

                case StTargetType.Lint:
                case StTargetType.Ulint:
                case StTargetType.Lword:
                case StTargetType.Lreal:
                case StTargetType.Time:
                case StTargetType.Date:
                case StTargetType.Tod:
                case StTargetType.DT:
                    return 8;
                // Any enum value not listed yields 0 rather than throwing, so callers get no size
                // for it.
                default:
                    return 0;

            }
        }
    }
}
