using RALROVO.ApplicationModel;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// The context in which we are currently styling gadgets (owned by the graphic designer)
    /// </summary>
    public class HmiGraphicStyleContext : ActivityContextBase
    {
        #region Properties
        /// <summary>
        /// Fixed at construction; this context never switches to another style.
        /// </summary>
        private GadgetStyles m_CurrentStyle;

        /// <summary>
        /// Indicates if the context extends the lifetime of the object OB
        /// </summary>
        public override bool ExtendsLifetime => false;

        /// <summary>
        /// No resources are held, so there is nothing to release.
        /// </summary>
        protected override void DisposeCore()
        {
        }

        #endregion

        /// <summary>
        /// Context constructor
        /// </summary>
        public HmiGraphicStyleContext(GadgetStyles style)
        {
            m_CurrentStyle = style;
        }

        /// <summary>
        /// May be null when the context was created without a style.
        /// </summary>
        public GadgetStyles Style => m_CurrentStyle;

        /// <summary>
        /// Returns the current context of gadget styling
        /// </summary>
        public static HmiGraphicStyleContext Current => ActivityContext.GetCurrent<HmiGraphicStyleContext>();

        /// <summary>
        /// Returns the current context of the style
        /// </summary>
        public static GadgetStyles CurrentStyle => Current?.Style;
    }
}
