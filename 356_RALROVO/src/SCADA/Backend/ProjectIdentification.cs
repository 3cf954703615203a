/*
 * Mutable project identity whose equality, hashing and ordering all rest on the Guid Id alone, so
 * two instances with the same Id but a different Name or Domain count as equal and sort together.
 */
using System;

namespace RALROVO.SCADA.Backend
{
    public class ProjectIdentification : IProjectIdentification, IComparable
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Domain { get; set; }

        public ProjectIdentification(Guid id, string name, string domain)
        {
            this.Id = id;
            this.Name = name;
            this.Domain = domain;
        }

        public int CompareTo(object obj)
        {
            if (obj is ProjectIdentification other)
                return this.Id.CompareTo(other.Id);
            // Any argument that is not a ProjectIdentification, null included, sorts before this
            // instance because a positive result is returned.
            return 1;
        }

        public override bool Equals(object obj)
        {
            if (obj is ProjectIdentification other)
                return this.Id == other.Id;
            return false;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
