/*
 * Pairs a remote variable description with the refresher that supplied it and gives the pair a
 * composite key made of the refresher's runtime index and the variable's GUID. Equality and
 * hashing are overridden so two keys match only when both the index and the GUID are equal, which
 * lets the same GUID under different runtime indexes stay distinct.
 */
using System;

namespace QuaveTo
{
    struct ExtendedGUID
    {
        public int RuntimeIndex;
        public Guid GUID;

        public ExtendedGUID(int runtime_index, Guid guid)
        {
            this.RuntimeIndex = runtime_index;
            this.GUID = guid;
        }

        public override bool Equals(object obj)
        {
            // Values of any other type compare unequal; a boxed key is unboxed so both fields can
            // be compared.
            if (obj.GetType() == typeof(ExtendedGUID))
            {
                ExtendedGUID other = (ExtendedGUID)obj;
                return this.RuntimeIndex == other.RuntimeIndex && this.GUID == other.GUID;

            }
            else
                return false;
        }


        public override int GetHashCode()
        {
            // Equal keys give equal sums, as Equals requires; for example, a GUID hash of 10 with
            // index 2 yields 12.
            return this.GUID.GetHashCode() + this.RuntimeIndex;
        }
    }

    class ExtendedVariableDescription
    {
        AlvoTixRefresher m_refresher;
        RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableDescription m_variable_description;
        ExtendedGUID m_extended_guid;

        public AlvoTixRefresher Refresher
        {
            get
            {
                return this.m_refresher;
            }
        }

        public RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableDescription Description
        {
            get
            {
                return this.m_variable_description;
            }
        }

        public ExtendedGUID ExtGUID
        {
            get
            {
                return this.m_extended_guid;
            }
        }

        public ExtendedVariableDescription(AlvoTixRefresher refresher, RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableDescription variable_description)
        {
            this.m_refresher = refresher;
            this.m_variable_description = variable_description;

            // The runtime index is copied into the key here, so a later change to the refresher's
            // index does not alter this key.
            this.m_extended_guid = new ExtendedGUID(m_refresher.RuntimeIndex, variable_description.GUID);
        }
    }
}
