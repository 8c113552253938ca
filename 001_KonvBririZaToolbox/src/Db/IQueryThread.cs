using System.Data;

namespace KonvBririZaToolbox.Db
{
    public delegate void OnDebugEvent(string message);

    /// <summary>
    /// 0 for success, 1 for an exception, 2 for stopped.
    /// </summary>
    public delegate void OnDoneEvent(int status);

    public delegate void OnDoneDSEvent(int status, DataSet dataSet);

    public interface IQueryThread
    {
    }
}
