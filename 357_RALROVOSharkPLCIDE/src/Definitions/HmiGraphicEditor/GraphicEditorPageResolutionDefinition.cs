/*
 * Lists the named page sizes the graphic editor offers, and lets a stored
 * GraphicEditorPageResolution be matched back to one of them. Each preset is a static readonly
 * instance marked [Export], so a MEF container can gather the whole set. Default points at the
 * 800x480 entry, which GraphicEditorPageResolution.ReadFrom uses for missing sizes. Matching goes
 * through IEquatable<GraphicEditorPageResolution> and compares width and height only. Display text
 * comes from Name, which ToString returns.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public class GraphicEditorPageResolutionDefinition : IEquatable<GraphicEditorPageResolution>
    {
        private int m_Width;
        private int m_Height;
        /// <summary>
        /// m_Name holds literal display text. When m_GtName is not null it takes priority, and Name
        /// passes it through GT._ on every read.
        /// </summary>
        private string m_Name;
        private string m_GtName;
        private bool m_Editable;

        public int Width
        {
            get
            {
                return this.m_Width;
            }
        }

        public int Height
        {
            get
            {
                return this.m_Height;
            }
        }

        public string Name
        {
            get
            {
                // Because the lookup happens at read time, the text follows what GT._ returns when
                // Name is called rather than when the static field was created. For Custom this
                // overrides the m_Name captured during type initialization.
                if (this.m_GtName != null)
                    return GT._(this.m_GtName);
                return this.m_Name;
            }
        }

        public bool Editable
        {
            get
            {
                return this.m_Editable;
            }
        }

        /// <summary>
        /// Every fixed preset is built with editable false. The names ending in mobile, and the
        /// nine entries between WQHDm and Custom, all have a height greater than their width. For
        /// example, FHDm is FHD's 1920x1080 turned to 1080x1920.
        /// </summary>
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition WVGA = new GraphicEditorPageResolutionDefinition(800, 480, "WVGA 5:3 (800x480) (HT200)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition VGA = new GraphicEditorPageResolutionDefinition(800, 600, "VGA 4:3 (800x600)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition WSVGA = new GraphicEditorPageResolutionDefinition(1024, 600, "WSVGA 5:3 (1024x600) (HT300)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition WXGA = new GraphicEditorPageResolutionDefinition(1280, 720, "WXGA 16:9 (1280x720)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition WXGAm = new GraphicEditorPageResolutionDefinition(720, 1280, "WXGA mobile 9:16 (720x1280)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition WXGA2 = new GraphicEditorPageResolutionDefinition(1280, 800, "WXGA 16:10 (1280x800) (HT310)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition WXGA2m = new GraphicEditorPageResolutionDefinition(800, 1280, "WXGA mobile 10:16 (800x1280)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition HD = new GraphicEditorPageResolutionDefinition(1366, 768, "HD 16:9 (1366x768)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition HDm = new GraphicEditorPageResolutionDefinition(768, 1366, "HD mobile 9:16 (768x1366)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition HDp = new GraphicEditorPageResolutionDefinition(1600, 900, "HD+ 16:9 (1600x900)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition HDpm = new GraphicEditorPageResolutionDefinition(900, 1600, "HD+ mobile 9:16 (900x1600)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition FHD = new GraphicEditorPageResolutionDefinition(1920, 1080, "FHD 16:9 (1920x1080) (HT315)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition FHDm = new GraphicEditorPageResolutionDefinition(1080, 1920, "FHD mobile 9:16 (1080x1920)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition WQHD = new GraphicEditorPageResolutionDefinition(2560, 1440, "WQHD 16:9 (2560x1440)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition WQHDm = new GraphicEditorPageResolutionDefinition(1440, 2560, "WQHD mobile 9:16 (1440x2560)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition IphoneX_Xs_11Pro = new GraphicEditorPageResolutionDefinition(1125, 2436, "iPhone X/XS/11 Pro (1125x2436)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition IphoneXsMax_11ProMax = new GraphicEditorPageResolutionDefinition(1242, 2688, "iPhone XS Max/11 Pro Max (1242x2688)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition IphoneXr_11 = new GraphicEditorPageResolutionDefinition(828, 1792, "iPhone XR/11 (828x1792)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition Iphone_SE_2ndgen_SE_3ndgen = new GraphicEditorPageResolutionDefinition(750, 1334, "iPhone SE (2nd/3rd generation) (750x1334)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition Iphone_12mini_13mini = new GraphicEditorPageResolutionDefinition(1080, 2340, "iPhone 12 mini/13 mini (1080x2340)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition Iphone_12_12pro_13_13pro_14 = new GraphicEditorPageResolutionDefinition(1170, 2532, "iPhone 12/12 Pro/13/13 Pro/14 (1170x2532)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition Iphone_12promax_13promax_14plus = new GraphicEditorPageResolutionDefinition(1284, 2778, "iPhone 12 Pro Max/13 Pro Max/14 Plus (1284x2778)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition Iphone_14pro_15_15pro = new GraphicEditorPageResolutionDefinition(1179, 2556, "iPhone 14 Pro/15/15 Pro (1179x2556)", false, (string) null);
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition Iphone_14promax_15plus_15promax = new GraphicEditorPageResolutionDefinition(1290, 2796, "iPhone 14 Pro Max/15 Plus/15 Pro Max (1290x2796)", false, (string) null);

        /// <summary>
        /// Custom is the only preset built with editable true, and it has width and height 0. It
        /// passes gtName, so its Name is looked up again on each read. Since matching compares
        /// sizes only, Custom equals just a 0x0 resolution, and a stored size such as 1000x700
        /// equals no preset at all.
        /// </summary>
        [Export]
        public static readonly GraphicEditorPageResolutionDefinition Custom = new GraphicEditorPageResolutionDefinition(0, 0, GT._("Custom"), true, "Custom");


        /// <summary>
        /// WVGA is already built when this line runs, because static initializers run in textual
        /// order. If this field were placed above WVGA it would hold null, and reading
        /// Default.Width in GraphicEditorPageResolution.ReadFrom would throw
        /// NullReferenceException.
        /// </summary>
        public static readonly GraphicEditorPageResolutionDefinition Default = GraphicEditorPageResolutionDefinition.WVGA;

        /// <summary>
        /// With the optional parameters a caller can pass only size and name. Every preset above
        /// still passes editable and gtName explicitly.
        /// </summary>
        public GraphicEditorPageResolutionDefinition(int width, int height, string name, bool editable = false, string gtName = null)
        {
            this.m_Width = width;
            this.m_Height = height;
            this.m_Name = name;
            this.m_GtName = gtName;
            this.m_Editable = editable;
        }

        public override int GetHashCode()
        {
            // Combines the sizes with XOR. For 800x480, 800 ^ 480 = 704, and swapping the sides
            // gives the same value, so each landscape preset shares a hash code with its mobile
            // counterpart. Equal hashes do not imply equality; Equals still compares width and
            // height separately.
            return this.Width.GetHashCode() ^ this.Height.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A resolution argument is compared by size. Any other object, including another
            // definition, goes to object.Equals, which means reference identity, so two separate
            // definitions with equal sizes are not equal.
            GraphicEditorPageResolution other = obj as GraphicEditorPageResolution;

            if (other != null)
                return this.Equals(other);

            return base.Equals(obj);
        }

        /// <summary>
        /// Editable is not compared. WVGA equals new GraphicEditorPageResolution(800, 480, true)
        /// even though WVGA itself is not editable. A null argument returns false.
        /// </summary>
        public bool Equals(GraphicEditorPageResolution other)
        {
            if (other == null)
                return false;

            return other.Width == this.Width && other.Height == this.Height;
        }

        public override string ToString()
        {
            // Returns Name, so formatting a preset as text shows the same, possibly translated,
            // name.
            return this.Name;
        }
    }
}
