/*
 * One on/off setting, shaped like the rows returned by SecuritySql.GetActivationSql.
 */
namespace BririZa.Legacy.Security.Interfaces
{
    public interface ISecurityActivation
    {
        string Name { get; set; }
        bool IsEnabled { get; set; }
    }
}
