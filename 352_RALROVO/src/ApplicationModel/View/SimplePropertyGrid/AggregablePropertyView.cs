namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    // The outermost layer the IDE's common property-grid rules (419) put on every
    // property view; the modules' editors (312, 424) reset its rules and target when they close.
    // What the layer shows of an aggregated value no caller tells: it adds its name ("aggregable")
    // to the view chain and passes everything else to the wrapped view.
    public class AggregablePropertyView<T> : SimplePropertyViewWrapper<T>
    {
        public AggregablePropertyView(SimplePropertyView<T> view)
            : base(view)
        {
        }

        public override string ViewName
        {
            get { return "aggregable"; }
        }
    }
}
