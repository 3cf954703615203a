namespace RALROVO.SharkPLC.ImageParser
{
  /// <summary>
  /// Represents a prototoype section that identifies a program.
  /// </summary>
  public class ProgramPrototypeSection : FunctionPrototypeSection
  {
    internal override bool IsReturnTypeUidPresent => false;

    internal override void FirstPass(byte[] imageSection, Image image, ImageParserContext context)
    {
      base.FirstPass(imageSection, image, context);
      // The inherited type UID is cleared so a program is never treated as having a return type.
      ReferencedTypeUid = null; // program has no return type
    }
  }
}
