/*
 * Orders Ejendom entries ascending by SelskabNr, then by EjendomNr. If either argument is null the
 * result is 0, so nulls compare equal to everything.
 */
using System.Collections.Generic;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.Sort;

public class EjendomComparer : IComparer<Ejendom>
{
    public int Compare(Ejendom x, Ejendom y)
    {
        if (x != null && y != null && x.SelskabNr != y.SelskabNr)
        {
            if (x.SelskabNr > y.SelskabNr)
            {
                return 1;
            }

            return -1;
        }

        if (x != null && y != null && x.EjendomNr != y.EjendomNr)
        {
            if (x.EjendomNr > y.EjendomNr)
            {
                return 1;
            }

            return -1;
        }

        return 0;
    }
}
