/*
 * Action that carries a Canvas as popup content plus an integer width, height and x, y position,
 * all persisted after the base action's data. WriteTo emits the canvas element and then the four
 * attributes, and ReadFrom consumes them in the same order.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("42C00C7B-EADB-4948-A1F2-8E148A4E21D6")]
    public class ShowPopupAction : OnEventAction
    {
        public const string XML_ELEMENT_showPopupAction = "showPopupAction";
        public const string XML_ATTRIBUTE_x = "x";
        public const string XML_ATTRIBUTE_y = "y";


        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_showPopupAction;

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteAbstractObject(HmiNamespace.NAMESPACE, "canvas", Content);
            writer.WriteValueAsAttribute<int>(HmiNamespace.NAMESPACE, "width", Width);
            writer.WriteValueAsAttribute<int>(HmiNamespace.NAMESPACE, "height", Height);
            writer.WriteValueAsAttribute<int>(HmiNamespace.NAMESPACE, "x", X);
            writer.WriteValueAsAttribute<int>(HmiNamespace.NAMESPACE, "y", Y);
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // The as cast leaves Content null, instead of throwing, when the reader returns null
            // or an object that is not a Canvas.
            Content = reader.ReadAbstractObject(HmiNamespace.NAMESPACE, "canvas") as Canvas;
            // Missing size or position attributes read as 0.
            Width = reader.ReadValueAsAttribute<int>(HmiNamespace.NAMESPACE, "width", 0);
            Height = reader.ReadValueAsAttribute<int>(HmiNamespace.NAMESPACE, "height", 0);
            X = reader.ReadValueAsAttribute<int>(HmiNamespace.NAMESPACE, "x", 0);
            Y = reader.ReadValueAsAttribute<int>(HmiNamespace.NAMESPACE, "y", 0);
        }

        #endregion IRalrovoSerializable Members

        public Canvas Content { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}
