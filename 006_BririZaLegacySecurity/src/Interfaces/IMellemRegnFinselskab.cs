/*
 * One node of the inter-company structure tree: a unit and the units directly below it, as built
 * by MellemregningsStruktur.
 */
using System.Collections.Generic;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.Interfaces
{
    public interface IMellemRegnFinselskab
    {
        StruktureFinansEnhed Finselskab { get; set; }
        List<MellemRegnFinselskab> UnderEnheder { get; set; }
    }
}
