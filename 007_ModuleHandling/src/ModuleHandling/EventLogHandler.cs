/*
 * Writes entries to the Windows event log and creates the event source under the chosen log when
 * it does not exist yet. Init replaces the default source and log used by the two-argument
 * overload, while the four-argument overload takes both on every call.
 */
using System.Diagnostics;

namespace ModuleHandling
{
    public class EventLogHandler
    {
        static string _source = "KonvToolbox";
        static string _log = "Application";

        public static void Init(string source, string log)
        {
            _source = source;
            _log = log;
        }

        public static void WriteToEventLog(string log, EventLogEntryType type)
        {
            // An existing source stays bound to the log it was first registered under, so _log
            // only matters when the source is created here.
            if (!EventLog.SourceExists(_source))
                EventLog.CreateEventSource(_source, _log);

            EventLog.WriteEntry(_source,
                log,
                type);
        }

        public static void WriteToEventLog(string source, string log, string logentry, EventLogEntryType type)
        {
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, log);

            EventLog.WriteEntry(source,
                logentry,
                type);
        }

    }
}
