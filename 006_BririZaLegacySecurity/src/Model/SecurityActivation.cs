/*
 * Named on/off switch that SecurityModule.ActivateModule applies to one filter.
 */
using BririZa.Legacy.Security.Interfaces;

namespace BririZa.Legacy.Security.Model;

public class SecurityActivation : ISecurityActivation
{
    public string Name { get; set; }
    public bool IsEnabled { get; set; }
}
