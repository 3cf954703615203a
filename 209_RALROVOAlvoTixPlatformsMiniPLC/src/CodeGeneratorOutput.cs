namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    /// <summary>
    /// Wraps the image produced by the generator. A null image means compilation failed.
    /// </summary>
    class CodeGeneratorOutput : IDEExtension.ICodeGeneratorOutput
    {
        private byte[] m_code_image;

        public CodeGeneratorOutput(byte[] code_image)
        {
            m_code_image = code_image;
        }

        public byte[] CodeImage { get { return m_code_image; } }
        public bool CodeSuccessfullyCompiled { get { return (m_code_image != null); } }
    }
}
