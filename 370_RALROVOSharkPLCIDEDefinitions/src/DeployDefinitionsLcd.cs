/*
 * Defines one public byte constant, set to 1, for the LCD menu section version.
 */
using System.Diagnostics.CodeAnalysis;
using RALROVO.SharkPLC.ImageParser.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions
{
 public static class DeployDefinitionsLcd
 {
  public const byte ExecutableImageLcdMenuSectionVersion = 1;
 } // class DeployDefinitionsLcd
} // namespace
