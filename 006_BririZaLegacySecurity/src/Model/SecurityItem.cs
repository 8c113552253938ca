/*
 * Rights entry whose constructor decodes the encoded string once via RightsDecode; the filters
 * parse the decoded Rights, while Cascading and Name are kept as given.
 */
using BririZa.Legacy.Security.Interfaces;
using BririZa.Legacy.Security.Helpers;

namespace BririZa.Legacy.Security.Model;

public class SecurityItem : ISecurityItem
{
    public string Name { get; set; }

    public SecurityItem(string encodedRights, bool cascading, string name)
    {
        Rights = RightsDecode.Decode(encodedRights);
        Cascading = cascading;
        Name = name;
    }

    public string Rights { get; set; }
    public bool Cascading { get; set; }
}
