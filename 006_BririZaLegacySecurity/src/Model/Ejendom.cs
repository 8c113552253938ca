/*
 * Property rule: numbers plus a direction choosing an exact match or an open-ended bound.
 */
using BririZa.Legacy.Security.Interfaces;

namespace BririZa.Legacy.Security.Model;

public class Ejendom : IEjendom
{
    public int SelskabNr { get; set; }
    public int EjendomNr { get; set; }
    public Enum.Direction CompareDirection { get; set; }
}
