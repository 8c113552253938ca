/*
 * Granted financial unit number plus the flag SecFinansEnhed uses to include sub-units.
 */
using BririZa.Legacy.Security.Interfaces;

namespace BririZa.Legacy.Security.Model;

public class FinansEnhed : IFinansEnhed
{
    public int FinSelskabNr { get; set; }
    public bool Cascade { get; set; }
}
