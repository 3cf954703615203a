namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

/// <summary>
/// XML names of the user dataset model: the namespace its nodes are read and written in and the
/// element names of each node kind.
/// </summary>
public static class SharkIdeSchema
{
    public const string Effective = "http://dev.jalmedor.eu/shark-ide-2";

    public const string TypeNode = "typeNode";
    public const string TypeNodeReference = "typeNodeReference";
    public const string FieldNode = "fieldNode";
    public const string MemberNode = "memberNode";
    public const string StructTypeNode = "structTypeNode";
    public const string EnumTypeNode = "enumTypeNode";
    public const string TransformTypeNode = "transformTypeNode";
    public const string LinearTransformArgs = "linearTransformArgs";
    public const string UnresolvedType = "unresolvedType";
}
