namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    /// <summary>
    /// The XML names of the schema controls (view box, bar background, button, container and the
    /// controls' common properties): those the module's own copies of the same controls (234) write,
    /// and short names in their style for the common properties, which no copy writes by name.
    /// </summary>
    public static class SchemaConstants
    {
        public const string NS = ProjectSchemas.SchemasFileXmlNamespace;

        public static class AttributeNames
        {
            public const string X = "x";
            public const string Y = "y";
            public const string Z = "z";
            public const string Width = "w";
            public const string Height = "h";
            public const string Visible = "vis";
            public const string Transparent = "tr";
            public const string ForeColor = "fc";
            public const string BackColor = "bgc";
            public const string FontFamily = "ff";
            public const string FontSize = "fs";
            public const string FontStyle = "fst";
            public const string BorderStyle = "bs";
            public const string Control = "control";
            public const string BackgroundImage = "bi";
            public const string BackgroundImageTranparent = "bit";
            public const string BackgroundImageStretch = "bis";
            public const string BackgroundColor = "bc";
            public const string ControlHorizontalAlignment = "controlHorizontalAlignment";
            public const string ControlVerticalAlignment = "controlVerticalAlignment";
            public const string PressedUnconfirmedPicture = "pup";
        }

        public static class ElementNames
        {
            public const string Min = "min";
            public const string Max = "max";
            public const string BarColor = "bc";
            public const string Direction = "d";
            public const string DpResourceReference = "resRef";
            public const string DownBorderStyle = "dbs";
            public const string Invisible = "inv";
            public const string Children = "children";
        }
    }

    /// <summary>The namespace the schema list items and results are written in (the schemas file's).</summary>
    public static class SchemasService
    {
        public const string SchemNamespace = ProjectSchemas.SchemasFileXmlNamespace;
    }
}
