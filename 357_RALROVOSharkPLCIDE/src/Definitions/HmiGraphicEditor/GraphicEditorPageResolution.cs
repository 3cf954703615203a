/*
 * Holds one page's width, height and editable flag, built either from a preset
 * GraphicEditorPageResolutionDefinition or from raw values. It is saved through
 * IRalrovoSerializable as three attributes in a single namespace. The properties only have
 * getters, so the fields change only in the constructors and in ReadFrom.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public class GraphicEditorPageResolution : IRalrovoSerializable
    {
        private int m_Width;
        private int m_Height;
        private bool m_Editable;

        public bool Editable
        {
            get
            {
                return this.m_Editable;
            }
        }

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

        public string DefaultName
        {
            get
            {
                // Uses the runtime type, so a derived class reports its own full name.
                return this.GetType().FullName;
            }
        }

        public Guid TypeId
        {
            get
            {
                // GetType() rather than typeof means the GUID is looked up for the actual runtime
                // type.
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Leaves width and height at 0 and editable at false until ReadFrom fills them.
        /// </summary>
        public GraphicEditorPageResolution()
        {
        }

        public GraphicEditorPageResolution(GraphicEditorPageResolutionDefinition definition)
            : this(definition.Width, definition.Height, definition.Editable)
        {
        }

        public GraphicEditorPageResolution(int width, int height, bool editable)
        {
            this.m_Width = width;
            this.m_Height = height;
            this.m_Editable = editable;
        }

        public void ReadFrom(IReader reader)
        {
            // The third argument is the fallback: the Default preset's 800 and 480 for the sizes,
            // and true for Editable, even though the Default preset itself is not editable.
            this.m_Width = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/shark-ide-2", "Width", GraphicEditorPageResolutionDefinition.Default.Width);
            this.m_Height = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/shark-ide-2", "Height", GraphicEditorPageResolutionDefinition.Default.Height);
            this.m_Editable = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/shark-ide-2", "Editable", true);
        }

        public void WriteTo(IWriter writer)
        {
            // Writes the same three names in the same namespace that ReadFrom reads, so the values
            // written here are what ReadFrom reads back.
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/shark-ide-2", "Width", this.Width);
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/shark-ide-2", "Height", this.Height);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/shark-ide-2", "Editable", this.Editable);
        }
    }
}
