using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
  /// <summary>
  /// Provides image type section like support inside the client driver section specific section.
  /// </summary>
  public interface IDriverDependentParamsCreator
  {
    /// <summary>
    /// Creates driver specific group address.
    /// </summary>
    GroupAddress CreateGroupAddress(SharkExecutableImage image);

    /// <summary>
    /// Creates driver specific variable address.
    /// </summary>
    VariableAddress CreateVariableAddress(SharkExecutableImage image);
  }
}
