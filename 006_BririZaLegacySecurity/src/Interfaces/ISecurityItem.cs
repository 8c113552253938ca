/*
 * One security rule with the columns that SecuritySql's user queries select: name, rights and a
 * cascading flag.
 */
namespace BririZa.Legacy.Security.Interfaces
{
    public interface ISecurityItem
    {
        string Name { get; set; }
        string Rights { get; set; }
        bool Cascading { get; set; }
    }
}
