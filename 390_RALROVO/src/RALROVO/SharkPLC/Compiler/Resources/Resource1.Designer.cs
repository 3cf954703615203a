namespace RALROVO.SharkPLC.Compiler.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   (the class and its .resx never came; only the four keys StringTemplateFormatter reads.)
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource1 {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resource1() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RALROVO.SharkPLC.Compiler.Resources.Resource1", typeof(Resource1).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string LibFormatTemplate_canon {
            get {
                return ResourceManager.GetString("LibFormatTemplate_canon", resourceCulture);
            }
        }
        
        internal static string LibFormatTemplate_fullplain {
            get {
                return ResourceManager.GetString("LibFormatTemplate_fullplain", resourceCulture);
            }
        }
        
        internal static string LibFormatTemplate_plain {
            get {
                return ResourceManager.GetString("LibFormatTemplate_plain", resourceCulture);
            }
        }
        
        internal static string LibFormatTemplate_struct {
            get {
                return ResourceManager.GetString("LibFormatTemplate_struct", resourceCulture);
            }
        }
    }
}
