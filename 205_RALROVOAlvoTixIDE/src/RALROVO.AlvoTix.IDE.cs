/*
 * Reads embedded resources from the executing assembly by name prefix: images, raw streams and
 * time-transformation definitions. An image is copied into memory before its resource stream is
 * disposed, while general streams go to the caller open.
 */
namespace RALROVO.AlvoTix.IDE {
    
    
    /// <summary>
    ///     Gives access to resources that are part of the RALROVO.AlvoTix.IDE assembly.
    /// </summary>
    public abstract class ResourceAccess {
        
        /// <summary>
        /// Returns null if no resource named with the ImageRes prefix plus file_name exists.
        /// </summary>
        public static System.Drawing.Image GetImageResource(string file_name) {
            using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("RALROVO.AlvoTix.IDE.ImageRes." + file_name)) {
                if ((stream == null)) {
                    return null;
                }
                // The copy keeps the image readable after the using block disposes the resource
                // stream.
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                stream.CopyTo(ms);
                // CopyTo leaves the position at the end, so it is rewound before decoding.
                ms.Position = 0;
                return System.Drawing.Image.FromStream(ms);
            }
        }
        
        /// <summary>
        /// The caller must dispose the returned stream, which is null when the name is absent.
        /// </summary>
        public static System.IO.Stream GetGeneralResource(string file_name) {
            return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("RALROVO.AlvoTix.IDE.GeneralResources." + file_name);
        }
        
        /// <summary>
        /// Parses each resource under the TimeZoneResources prefix with LoadFromXML, in the order
        /// GetManifestResourceNames returns them; with no matches the result is empty.
        /// </summary>
        public static RALROVO.JalmeDor.SCADA.Runtime.Shared.TimeTransformations[] GetTimeTransformationsDefinitions() {
            string[] resource_names = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
            System.Collections.ArrayList literal_arr = new System.Collections.ArrayList();
            foreach (string resource_name in resource_names) {
                if (resource_name.StartsWith("RALROVO.AlvoTix.IDE.TimeZoneResources.")) {
                    using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resource_name)) {
                        if ((stream != null)) {
                            RALROVO.JalmeDor.SCADA.Runtime.Shared.TimeTransformations tmp = RALROVO.JalmeDor.SCADA.Runtime.Shared.TimeTransformations.LoadFromXML(stream);
                            literal_arr.Add(tmp);
                        }
                    }
                }
            }
            return literal_arr.ToArray(typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.TimeTransformations)) as RALROVO.JalmeDor.SCADA.Runtime.Shared.TimeTransformations[];
        }
    }
}
