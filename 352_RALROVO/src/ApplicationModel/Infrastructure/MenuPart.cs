/*
 * Represents one node of a menu tree and builds the definitions that describe such nodes. A
 * MenuPart sits in a MenuManager at a MenuPath and finds its parent through that manager. It holds
 * an observable list of sub-parts, a metadata dictionary, a routed command, two visibility flags
 * with the predicate lists that go with them, and a weakly held parameter. The public static
 * Define overloads all end in one private Define, which fills a MenuPartDefinition. The icon
 * overloads first load four images from the calling assembly's resources. ModifyShow and
 * ModifyHide build definitions that only attach show or hide predicates to paths that are already
 * named.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using RALROVO.Core.Utility;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.Infrastructure

{
    public partial class MenuPart : PropertyChangedNotifierBase, IUpdatable<MenuPart>
    {
        public MenuManager Manager { get; private set; }
        public MenuPath Path { get; private set; }
        /// <summary>
        /// Path.ParentPath builds a new MenuPath on each read and returns null for the bare root
        /// path.
        /// </summary>
        public MenuPath ParentPath { get { return Path.ParentPath; } }
        /// <summary>
        /// Looked up through the manager on every read; the part caches nothing here.
        /// </summary>
        public MenuPart ParentPart { get { return Manager.TryGetPart( ParentPath ); } }

        private readonly IObservableList<MenuPart> m_SubParts;
        private readonly IObservableList<MenuPart> m_RoSubParts;

        public IObservableList<MenuPart> SubParts { get { return m_RoSubParts; } }
        internal IObservableList<MenuPart> SubPartsInternal { get { return m_SubParts; } }

        /// <summary>
        /// String-keyed values wrapped around a Dictionary created in the constructor; AddMetadata
        /// fills it one entry at a time.
        /// </summary>
        public ObservableDictionary<object> Metadata { get; private set; }

        private RoutedCommand m_Command;
        public RoutedCommand Command { get { return m_Command; } internal set { DoPropertyChange( ref m_Command, "Command", value ); } }

        /// <summary>
        /// Visibility and VisibilityByPredicates are separate flags, and each raises its own change
        /// notification through DoPropertyChange.
        /// </summary>
        private bool m_Visibility;
        private bool m_VisibilityByPredicates;
        internal MenuEnumerablePredicate VisibilityPredicate;
        /// <summary>
        /// Both lists start empty in the constructor and are internal, so they can only be changed
        /// from within the assembly.
        /// </summary>
        internal readonly IList<MenuEnumerablePredicate> ShowPredicates;
        internal readonly IList<MenuEnumerablePredicate> HidePredicates;
        public bool VisibilityByPredicates { get { return m_VisibilityByPredicates; } internal set { DoPropertyChange( ref m_VisibilityByPredicates, "VisibilityByPredicates", value ); } }
        public bool Visibility { get { return m_Visibility; } set { DoPropertyChange( ref m_Visibility, "Visibility", value ); } }

        /// <summary>
        /// The parameter is held through a WeakReference, so the part does not keep it alive; once
        /// it has been collected, Parameter reads null.
        /// </summary>
        private WeakReference m_WeakParameter = new WeakReference( null );
        public object Parameter
        {
            get { return m_WeakParameter.Target; }
            // PropertyChanged is raised on every set, even when the same object is assigned again,
            // because no comparison is made here.
            internal set
            {
                m_WeakParameter.Target = value;
                RaisePropertyChanged( "Parameter" );
            }
        }

        public bool IsDynamic { get; internal set; }

        private string m_InputGestureText;
        public string InputGestureText
        {
            // The first KeyGesture found is formatted and stored in m_InputGestureText. While the
            // command has no key gesture, the null result is not stored, so every read searches
            // the command's gestures again.
            get { return m_InputGestureText == null ? GetInputGestureText() : m_InputGestureText; }
        }

        /// <summary>
        /// Internal, so parts are created only within the assembly. A new part has empty sub-part,
        /// show and hide lists, empty metadata and no command, and both visibility flags are false.
        /// </summary>
        internal MenuPart( MenuPath path, MenuManager manager )
        {
            this.Metadata = new ObservableDictionary<object>() { Wrapped = new Dictionary<string, object>() };

            m_SubParts = new ObservableListWithChangeAggregation<MenuPart>();
            m_RoSubParts = m_SubParts;

            this.ShowPredicates = new List<MenuEnumerablePredicate>();
            this.HidePredicates = new List<MenuEnumerablePredicate>();

            this.Path = path;
            this.Manager = manager;
        }

        /// <summary>
        /// Adds each pair in the given order through Metadata.Add; with no arguments nothing
        /// changes.
        /// </summary>
        internal void AddMetadata( params KeyValuePair<string, object>[] meta )
        {
            foreach (var kvp in meta)
                this.Metadata.Add( kvp.Key, kvp.Value );
        }

        /// <summary>
        /// Walks the command's InputGestures in order and takes the first KeyGesture, skipping
        /// other gesture kinds. For example, gestures [MouseGesture, KeyGesture Ctrl+S] give the
        /// current culture's display string for Ctrl+S. Returns null when there is no command, no
        /// gestures or no key gesture.
        /// </summary>
        private string GetInputGestureText()
        {
            if (m_Command != null)
            {
                var gestures = m_Command.InputGestures;
                if (gestures != null && gestures.Count >= 1)
                {
                    for (int i = 0; i < gestures.Count; i++)
                    {
                        var gesture = gestures[i] as KeyGesture;
                        if (gesture != null)
                        {
                            m_InputGestureText = gesture.GetDisplayStringForCulture( System.Globalization.CultureInfo.CurrentCulture );
                            return m_InputGestureText;
                        }
                    }
                }
            }
            return null;
        }

        // diagnostics

        public override string ToString()
        {
            // Diagnostic text made of the name, the sub-part count and the visibility; a fresh
            // part at .File.Save gives "Save 0(False)".
            return Path.Name + " " + SubParts.Count().ToString() + "(" + Visibility.ToString() + ")";
        }



        /// <summary>
        /// Every public overload ends here. The arguments are copied into a new MenuPartDefinition,
        /// and the predicates go to ShowPredicates, with null replaced by an empty array.
        /// HidePredicates stays null, and DefiningPath is null when only a generator is given.
        /// </summary>
        private static MenuPartDefinition Define( MenuPath path, Func<MenuPartDefinition[]> generator, string name, string hint, object icon, bool compound, bool expanded, object parameter, RoutedCommand command, Dictionary<string, object> metadata, params MenuEnumerablePredicate[] visibilityPredicates )
        {
            var self = new MenuPartDefinition();

            self.DefiningGenerator = generator;
            self.DefiningPath = path;
            self.Name = name;
            self.Hint = hint;
            self.Icon = icon;
            self.Compound = compound;
            self.Expanded = expanded;
            self.Command = command;
            self.Parameter = parameter;
            self.Metadata = metadata;
            self.ShowPredicates = visibilityPredicates ?? new MenuEnumerablePredicate[0];

            return self;
        }

        /// <summary>
        /// Defines a menu part that represents a tab or a group of controls in the ribbon
        /// </summary>
        /// <param name="path"> mandatory </param>
        /// <param name="name"> optional </param>
        /// <param name="icon"> optional </param>
        /// <param name="compound"> yes for a group of menu items, no for a single instance of a menu item </param>
        /// <param name="visibilityPredicates"> optional </param>
        /// <returns></returns>
        public static MenuPartDefinition Define( MenuPath path, string name, string hint, object icon, bool compound, bool expanded, params MenuEnumerablePredicate[] visibilityPredicates )
        {
            // Tab or group form: no generator, parameter, command or metadata is set.
            return Define( path, null, name, hint, icon, compound, expanded, null, null, null, visibilityPredicates );
        }

        public static MenuPartDefinition Define( MenuPath path, object parameter, RoutedCommand command, string name, string hint, string iconName, params MenuEnumerablePredicate[] visibilityPredicates )
        {
            // GetCallingAssembly is read in this public method, so relative image paths resolve
            // against the assembly that called Define rather than this one.
            return Define( path, parameter, command, name, hint, iconName, System.Reflection.Assembly.GetCallingAssembly().FullName, false, false, visibilityPredicates );
        }

        // A command entry with a hint and no icon (424's Modbus scanner menu)
        public static MenuPartDefinition Define( MenuPath path, object parameter, RoutedCommand command, string name, string hint )
        {
            // Same as the icon form with no icon name, so the metadata holds only the two ribbon
            // size flags, both false.
            return Define( path, parameter, command, name, hint, null, System.Reflection.Assembly.GetCallingAssembly().FullName, false, false );
        }

        public static MenuPartDefinition Define( MenuPath path, object parameter, RoutedCommand command, string name, string hint, string iconName, bool forceFullSize = false, bool forceHalfSize = false, params MenuEnumerablePredicate[] visibilityPredicates )
        {
            // Both size flags are stored as given, even when both are true.
            return Define( path, parameter, command, name, hint, iconName, System.Reflection.Assembly.GetCallingAssembly().FullName, forceFullSize, forceHalfSize, visibilityPredicates );
        }

        /// <summary>
        /// Builds the metadata for a command entry. When an icon name is given, four images are
        /// looked up: 16 and 32 pixel, each enabled and disabled. For iconName "save", the small
        /// enabled image is Resources/Images/save_16_enabled.png under the resource assembly's pack
        /// URI. An image that cannot be loaded becomes a null entry. The two size flags are added
        /// in every case.
        /// </summary>
        private static MenuPartDefinition Define( MenuPath path, object parameter, RoutedCommand command, string name, string hint, string iconName, string resourceAssemblyFullName, bool forceFullSize = false, bool forceHalfSize = false, params MenuEnumerablePredicate[] visibilityPredicates )
        {
            var imageData = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty( iconName ))
            {
                imageData.Add( "icon_small_enabled", TryGetImage( ProcessUri( new Uri( "Resources/Images/" + iconName + "_16_enabled.png", UriKind.Relative ), resourceAssemblyFullName ) ) );
                imageData.Add( "icon_small_disabled", TryGetImage( ProcessUri( new Uri( "Resources/Images/" + iconName + "_16_disabled.png", UriKind.Relative ), resourceAssemblyFullName ) ) );
                imageData.Add( "icon_big_enabled", TryGetImage( ProcessUri( new Uri( "Resources/Images/" + iconName + "_32_enabled.png", UriKind.Relative ), resourceAssemblyFullName ) ) );
                imageData.Add( "icon_big_disabled", TryGetImage( ProcessUri( new Uri( "Resources/Images/" + iconName + "_32_disabled.png", UriKind.Relative ), resourceAssemblyFullName ) ) );
            }
            imageData.Add( "ribbon_force_full_size", forceFullSize );
            imageData.Add( "ribbon_force_half_size", forceHalfSize );

            // The icon name string itself becomes the definition's Icon, while the loaded images
            // travel only in the metadata.
            return Define( path, null, name, hint, iconName, false, false, parameter, command, imageData, visibilityPredicates );
        }

        /// <summary>
        /// View form: the metadata holds the full-size flag, true by default, and the view under
        /// ribbon_view, which may be null; no command, parameter or images are set.
        /// </summary>
        public static MenuPartDefinition Define( MenuPath path, string name, string hint, IViewModel view = null, bool forceFullSize = true, params MenuEnumerablePredicate[] visibilityPredicates )
        {
            var viewdata = new Dictionary<string, object>();
            viewdata.Add( "ribbon_force_full_size", forceFullSize );
            viewdata.Add( "ribbon_view", view );

            return Define( path, null, name, hint, null, false, false, null, null, viewdata, visibilityPredicates );

        }

        /// <summary>
        /// Defines a menu part that is represented as a command button of the ribbon
        /// </summary>
        /// <param name="path"> mandatory </param>
        /// <param name="command"> for a menu item command is mandatory, but a menu group may have null command</param>
        /// <param name="name"> optional </param>
        /// <param name="visibilityPredicates"> optional </param>
        /// <returns></returns>
        public static MenuPartDefinition Define( MenuPath path, RoutedCommand command, string name, params MenuEnumerablePredicate[] visibilityPredicates )
        {
            // These command overloads throw on a null command before any definition is built.
            if (command == null)
                throw new ArgumentNullException( "command must not be null for this overload" );

            return Define( path, null, name, string.Empty, null, false, false, null, command, null, visibilityPredicates );
        }

        /// <summary>
        /// A command entry as the FBD editor (369) names it: the command it supports, its label, the
        /// parameter it hands the command (meta), its icon, and an identifier (kept in the part's metadata as
        /// "identifier"; nothing reads it).
        /// </summary>
        public static MenuPartDefinition Define( MenuPath path, RoutedCommand supportedCommand, string label, MenuEnumerablePredicate[] predicates, object meta = null, string imageName = null, string identifier = null )
        {
            // Goes through the image-building overload with an empty hint and passes meta as the
            // command parameter. The calling assembly is read in this public method so that images
            // resolve against the caller's assembly.
            var definition = Define( path, meta, supportedCommand, label, string.Empty, imageName, System.Reflection.Assembly.GetCallingAssembly().FullName, false, false, predicates );
            return identifier == null ? definition : definition.WithMetadata( new Dictionary<string, object> { ["identifier"] = identifier } );
        }

        public static MenuPartDefinition Define( Func<MenuPartDefinition[]> generator, params MenuEnumerablePredicate[] visibilityPredicates )
        {
            // Dynamic form: no path, name or command is set. The stored generator returns an array
            // of definitions, and ToString labels such a definition DYNAMIC.
            return Define( null, generator, null, string.Empty, null, false, false, null, null, null, visibilityPredicates );
        }


        public static MenuPartDefinition Define( MenuPath path, object parameter, RoutedCommand command, string name, params MenuEnumerablePredicate[] visibilityPredicates )
        {
            if (command == null)
                throw new ArgumentNullException( "command must not be null for this overload" );

            // Same as the other command overload, but it also carries the parameter; no hint, icon
            // or metadata is set.
            return Define( path, null, name, string.Empty, null, false, false, parameter, command, null, visibilityPredicates ); ;
        }




        /// <summary>
        /// Splits the mixed arguments by type and keeps their order: MenuPath values become Paths,
        /// MenuEnumerablePredicate values become ShowPredicates, and any other object is dropped.
        /// For example, (p1, pred, p2) gives Paths [p1, p2] and one show predicate. No DefiningPath
        /// or generator is set, and ToString relies on that to label the result an override.
        /// </summary>
        public static MenuPartDefinition ModifyShow( params object[] menuAndPredicates )
        {
            var paths = menuAndPredicates.OfType<MenuPath>().ToArray();
            var preds = menuAndPredicates.OfType<MenuEnumerablePredicate>().ToArray();

            return new MenuPartDefinition()
            {
                Paths = paths,
                ShowPredicates = preds
            };
        }

        /// <summary>
        /// Same split as ModifyShow, but the predicates go to HidePredicates and ShowPredicates
        /// stays null, which makes ToString print HIDE OVERRIDE.
        /// </summary>
        public static MenuPartDefinition ModifyHide( params object[] menuAndPredicates )
        {
            var paths = menuAndPredicates.OfType<MenuPath>().ToArray();
            var preds = menuAndPredicates.OfType<MenuEnumerablePredicate>().ToArray();

            return new MenuPartDefinition()
            {
                Paths = paths,
                HidePredicates = preds
            };
        }


        private static Uri ProcessUri( Uri input, string assemblyFullName )
        {
            if (!input.IsAbsoluteUri)
            {
                input = new Uri( new Uri( $"pack://application:,,,/{assemblyFullName};component/" ), input );
            }
            else if (input.Scheme != "pack")
            {
                throw new ArgumentException( "image path has to be specified as a relative uri or as a pack scheme uri" );
            }
            return input;
        }


        /// <summary>
        /// Any exception while the BitmapImage is being created, such as a missing resource, is
        /// swallowed, and the result is null.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage TryGetImage( Uri uri )
        {
            System.Windows.Media.Imaging.BitmapImage result = null;
            try
            {
                result = new System.Windows.Media.Imaging.BitmapImage( uri );
            }
            catch (Exception)
            {

            }
            return result;
        }
    }

    /// <summary>
    /// Plain record of the fields a menu part is described by. Three shapes occur: DefiningPath set
    /// for a fixed part, DefiningGenerator set for a dynamic one, and Paths with show or hide
    /// predicates for an override.
    /// </summary>
    public sealed class MenuPartDefinition
    {
        public Func<MenuPartDefinition[]> DefiningGenerator;
        public MenuPath DefiningPath;
        public MenuPath[] Paths;
        public object Parameter;
        public string Name;
        public string Hint;
        public object Icon;
        public bool Compound;
        public bool Expanded;
        public Dictionary<string, object> Metadata;
        public RoutedCommand Command;
        public MenuEnumerablePredicate[] ShowPredicates;
        public MenuEnumerablePredicate[] HidePredicates;

        /// <summary>
        /// Adds the entries to the definition's metadata (the MenuPart copies them) and returns the
        /// definition, so it can follow a Define call.
        /// </summary>
        public MenuPartDefinition WithMetadata( Dictionary<string, object> metadata )
        {
            // Creates the dictionary when the definition has none. Existing keys are overwritten
            // through the indexer rather than rejected.
            if (Metadata == null)
                Metadata = new Dictionary<string, object>();
            foreach (var kvp in metadata)
                Metadata[kvp.Key] = kvp.Value;
            return this;
        }

        /// <summary>
        /// The diagnostic text depends on the shape. A path without a command, such as .File.Save,
        /// gives ".File.Save, False, False", with the leading dot coming from MenuPath's empty root
        /// segment.
        /// </summary>
        public override string ToString()
        {
            if (DefiningPath != null)
            {
                if (Command != null)
                {
                    return string.Join( ", ", DefiningPath, Compound, Expanded, "\t->\t" + Command.Name + ":\t" + (Parameter == null ? "" : Parameter.ToString()) );
                }
                else
                {
                    return string.Join( ", ", DefiningPath, Compound, Expanded );
                }
            }
            else
            {
                if (DefiningGenerator != null)
                {
                    return string.Join( ", ", "DYNAMIC", Compound, Expanded );
                }
                else
                {
                    // An override lists its paths, followed by SHOW OVERRIDE when ShowPredicates
                    // is set and HIDE OVERRIDE otherwise.
                    return string.Join( ", ", Paths.Concat( new object[] { ShowPredicates != null ? "SHOW OVERRIDE" : "HIDE OVERRIDE" } ) );
                }
            }
        }
    }
}
