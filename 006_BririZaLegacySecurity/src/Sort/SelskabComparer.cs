/*
 * Orders Selskab entries ascending by SelskabNr; a null argument on either side yields 0, treated
 * as equal.
 */
using System.Collections.Generic;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.Sort;

public class SelskabComparer : IComparer<Selskab>
{
    public int Compare(Selskab x, Selskab y)
    {
        if (x != null && y != null && x.SelskabNr != y.SelskabNr)
        {
            if (x.SelskabNr > y.SelskabNr)
            {
                return 1;
            }

            return -1;
        }

        return 0;
    }
}
