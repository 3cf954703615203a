/*
 * Holds one monitored value under a fixed id, with an optional unit; the value can be any object
 * and stays null with the id-only constructor, while the unit always starts as an empty string.
 */
namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItem
    {
      private string m_Id;
      private object m_Value;
      private string m_Unit;

      public string Id
      {
        get { return this.m_Id; }
      }

      /// <summary>
      /// Virtual so that rate items can recompute their result on every read instead of returning a
      /// stored value.
      /// </summary>
      public virtual object Value
      {
        get
        {
          return this.m_Value;
        }

        set
        {
          this.m_Value = value;
        }
      }

      public string Unit
      {
        get
        {
          return this.m_Unit;
        }

        set
        {
          this.m_Unit = value;
        }
      }

      public ValueItem(string id)
      {
        this.m_Id = id;
        this.m_Unit = string.Empty;
      }

      public ValueItem(string id, double value)
      {
        this.m_Id = id;
        this.m_Value = value;
        this.m_Unit = string.Empty;
      }
    }
}
