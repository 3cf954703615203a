using System.Drawing;
using RALROVO.EvaluationEngine.Macro;
using System.Windows.Forms;
using System.Reflection;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
   /// <summary>
   /// Allows access to Resource images
   /// </summary>
   public class ResourceAccess
   {
      /// <summary>
      /// Gets an image resource from the resource store
      /// </summary>
      /// <param name="file_name"></param>
      /// <returns>The requested resource</returns>
      public static Image GetImageResource( string file_name )
      {
          Assembly.GetExecutingAssembly().GetManifestResourceNames();
         // The file name is appended to a fixed namespace prefix. For example,
         // "B14_AD_TransferNode.png" is looked up as
         // "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ImageResources.B14_AD_TransferNode.png".
         using ( System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ImageResources." + file_name ) )
         {
            if ( stream == null )
            {
               // A name that is not embedded returns null instead of throwing, which is why
               // callers can end up with null images.
               return null;
            }
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            stream.CopyTo( ms );
            ms.Position = 0;
            return Image.FromStream( ms );
         }
      }
   }

}
