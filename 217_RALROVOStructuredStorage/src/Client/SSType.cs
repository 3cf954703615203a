/*
 * Three storage kinds, numbered 1 to 3. The default value 0 matches none of them.
 */
using RALROVO.StructuredStorage.Shared;

namespace RALROVO.StructuredStorage.Client {
    public enum SSType {
        Central = 1,
        Project = 2,
        Local = 3
    }
}
