using System.Windows;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Resources.UserRightsEditor
{
    public partial class GroupsDefinitionCodeBehind : ResourceDictionary
    {
    }
}
