/*
 * Holds a group's name, id and domain, all fixed at construction, plus whether that domain is the
 * default one, and orders groups by their text form.
 */
using System;

namespace RALROVO.Core.Access.Authentication
{
	public class Group : IComparable<Group>
	{

        public Group(string name, Guid id, string domain, bool isDefaultDomain)
        {
            Name = name;
            Id = id;
            Domain = domain;
            IsDefaultDomain = isDefaultDomain;
        }

        public Guid Id
	    {
	        get; private set;
	    }
        public string Name
	    {
	        get; private set;
	    }


		public string Domain
	    {
	        get; private set;
	    }
        /// <summary>
        /// True, if Domain is default designated group Domain.
        /// </summary>
		public bool IsDefaultDomain
        {
	        get; private set;
        }

        /// <summary>
        /// Orders groups by a culture-sensitive comparison of their whole Domain\Name(Id) text, not
        /// by any single field.
        /// </summary>
        public int CompareTo(Group other)
        {
            return this.ToString().CompareTo(other.ToString());
        }

        public override string ToString()
        {
            return $"{Domain}\\{Name}({Id})";
        }
    }
}
