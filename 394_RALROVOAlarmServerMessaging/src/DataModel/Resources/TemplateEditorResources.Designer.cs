namespace RALROVO.AlarmServer.Messaging.DataModel.Resources {
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class TemplateEditorResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("RALROVO.AlarmServer.Messaging.DataModel.Resources.TemplateEditorResources", typeof(TemplateEditorResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   The alarm server configuration (alarm trees) the template editor previews with when no
        ///   server configuration is loaded.
        /// </summary>
        internal static string alarm_points_and_trees {
            get {
                return ResourceManager.GetString("alarm_points_and_trees", null);
            }
        }
    }
}
