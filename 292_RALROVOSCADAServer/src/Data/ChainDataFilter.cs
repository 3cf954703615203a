/*
 * Combines several data filters into one by asking each filter in turn about the same data point
 * and merging their answers. In AND mode any filter that rejects the point, by returning null or a
 * null entry, rejects it for the whole chain. In OR mode the non-null results of all filters are
 * pooled. A null result means no match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Server.Data
{
    class ChainDataFilter: IDataFilter
    {
        private readonly IDataFilter[] m_Filters;
        private readonly bool m_OperationOr;

        public ChainDataFilter(IEnumerable<IDataFilter> filters, bool implementOrOperationBetweenFilter_DefaultIsAnd)
        {
            if (filters == null)
            {
                throw new ArgumentNullException("filters");
            }

            // The sequence is copied once here, so later changes to the caller's collection do not
            // alter the chain.
            m_Filters = filters.ToArray();
            m_OperationOr = implementOrOperationBetweenFilter_DefaultIsAnd;
        }

        public ISuitabilityResult[] IsSuitable(DataPoint dp)
        {
            List<ISuitabilityResult> result = null;

            for (int i = 0; i < m_Filters.Length; i++)
            {
				ISuitabilityResult[] oneResult = m_Filters[i].IsSuitable(dp);

                // AND mode stops at the first rejecting filter, so filters after it are not asked
                // at all.
                if (m_OperationOr == false)
                {
                    if (oneResult == null)
                    {
                        return null;
                    }

                    // An empty array passes this check but adds nothing, so if every filter
                    // returns an empty array the method still returns null.
                    for(int j = 0; j < oneResult.Length; j++)
                    {
                        if (oneResult[j] == null)
                        {
                            return null;
                        }

                        if (result == null)
                        {
                            result = new List<ISuitabilityResult>();
                        }

                        result.Add(oneResult[j]);
                    }
                }
                else
                {
                    // OR mode drops null entries and ignores null or empty answers instead of
                    // treating them as a veto.
                    if (oneResult != null && oneResult.Length > 0)
                    {
                        if (result == null)
                        {
                            result = new List<ISuitabilityResult>();
                        }
                        result.AddRange(oneResult.Where(r => r != null));
                    }
                }
            }

            // An empty chain also ends here with null.
            return result == null ? null : result.ToArray();
        }
    }
}
