/*
 * Pairs a numeric event id with an optional name; an int converts implicitly to an EventId with a
 * null name.
 */
namespace Microsoft.Extensions.Logging
{
    public struct EventId
    {
        private int m_Id;
        private string m_Name;

        public int Id
        {
            get { return m_Id; }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public EventId(int id, string name = null)
        {
            m_Id = id;
            m_Name = name;
        }

        public override string ToString()
        {
            // The name is printed when present, otherwise the number; new EventId(5) gives "5".
            return m_Name ?? m_Id.ToString();
        }

        public static implicit operator EventId(int i)
        {
            return new EventId(i);
        }
    }
}
