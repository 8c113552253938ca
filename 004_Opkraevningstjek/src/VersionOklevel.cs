/*
 * Fail is 0, so an unset VersionOklevel value reads as Fail.
 */
using DevExpress.XtraEditors;

namespace Opkraevningstjek
{
    public enum VersionOklevel
    {
        Fail = 0,
        Ok = 1,
        Valdafen = 2,
        Warn = 3,
        Outdated = 4
    }
}
