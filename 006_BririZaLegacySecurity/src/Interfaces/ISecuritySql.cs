/*
 * Supplies SQL text for loading activation settings and a user's property or financial-unit
 * security items, with the user inlined or left as a parameter.
 */
namespace BririZa.Legacy.Security.Interfaces
{
    public interface ISecuritySql
    {
        string GetActivationSql();

        string GetUserEjendomSecuritySql(string userInit, bool parameterized = false);
        string GetUserFinansEnhedSecuritySql(string userInit, bool parameterized = false);
    }
}
