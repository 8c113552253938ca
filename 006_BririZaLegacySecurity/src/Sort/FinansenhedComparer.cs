/*
 * Orders FinansEnhed entries ascending by FinSelskabNr; a null on either side compares as equal,
 * and Cascade plays no part.
 */
using System.Collections.Generic;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.Sort;

public class FinansenhedComparer : IComparer<FinansEnhed>
{
    public int Compare(FinansEnhed x, FinansEnhed y)
    {
        if (x != null && y != null && x.FinSelskabNr != y.FinSelskabNr)
        {
            if (x.FinSelskabNr > y.FinSelskabNr)
            {
                return 1;
            }

            return -1;
        }

        return 0;
    }
}
