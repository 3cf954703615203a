/*
 * Declares an engine, set up by Init, that returns text for each TemplateMarker.
 */
namespace RALROVO.Core.TextProcessing;

public interface ITemplateMarkerReplaceEngine
{
  void Init();
  string GetText(TemplateMarker marker);
}
