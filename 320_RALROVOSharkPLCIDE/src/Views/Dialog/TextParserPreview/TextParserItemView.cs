/*
 * One row of parser preview output: the matched text, its match index, a sub-index and a line
 * position, each raising change notifications through ViewModelBase. The regex view puts the group
 * number in SubIndex and zeros in the line fields. The JPath view passes 0 as SubIndex and hands
 * on Line and LineOffset from its match nodes.
 */
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview
{
  public class TextParserItemView : ViewModelBase
  {
    private string m_Value;
    private int m_Index;
    private int m_SubIndex;
    private int m_Line;
    private int m_LineOffset;

    public TextParserItemView(string value, int index, int subIndex, int line, int lineOffset)
    {
      Value = value;
      Index = index;
      SubIndex = subIndex;
      Line = line;
      LineOffset = lineOffset;
    }

    public string Value
    {
      get => m_Value;
      set => DoPropertyChange(ref m_Value, nameof(Value), value);
    }

    public int Index
    {
      get => m_Index;
      set => DoPropertyChange(ref m_Index, nameof(Index), value);
    }

    public int SubIndex
    {
      get => m_SubIndex;
      set => DoPropertyChange(ref m_SubIndex, nameof(SubIndex), value);
    }

    public int Line
    {
      get => m_Line;
      set => DoPropertyChange(ref m_Line, nameof(Line), value);
    }

    public int LineOffset
    {
      get => m_LineOffset;
      set => DoPropertyChange(ref m_LineOffset, nameof(LineOffset), value);
    }
  }
}
