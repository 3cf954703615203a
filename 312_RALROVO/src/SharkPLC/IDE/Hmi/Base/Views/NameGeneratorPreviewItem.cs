/*
 * Pairs a full path with its generated name for the preview.
 */
namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    public class NameGeneratorPreviewItem
    {
        public string FullPath { get; set; }
        public string GeneratedName { get; set; }
    }
}
