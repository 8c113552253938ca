/*
 * Only DaNone is set explicitly, so the rest follow as 1 to 4 in order.
 */
namespace Opkraevningstjek.Classes
{
    public enum PivotDisplayArea
    {
        DaNone = 0,
        DaFilter,
        DaColumn,
        DaGroup,
        DaData
    }
}
