using System.Collections.Generic;
using BririZa.Legacy.Security.Mellemregning;

namespace BririZa.Legacy.Security.Model;

//aktuelle structur brugt til finansenheder er de der skal være lov at vise.
public class MellemRegnFinselskab
{
    /// <summary>
    /// Node of the finance-unit tree. UnderEnheder starts empty, so leaf nodes need no null checks.
    /// </summary>
    public StruktureFinansEnhed Finselskab { get; set; }

    public List<MellemRegnFinselskab> UnderEnheder { get; set; } = new();
}
