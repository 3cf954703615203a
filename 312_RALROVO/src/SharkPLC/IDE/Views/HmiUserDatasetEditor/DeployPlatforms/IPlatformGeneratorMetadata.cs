/*
 * Metadata naming the platforms a grid rules generator serves.
 */
namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.DeployPlatforms
{
    public interface IPlatformGeneratorMetadata
    {
        string[] Platforms { get; }
    }
}
