/*
 * Exercises the licence library, key generation and event log writing without a real licence. The
 * licence checks get values that no licence matches, and each must refuse, whether it returns null
 * or a result that is not valid. The event log test points Mono's event log at a temporary folder
 * through MONO_EVENTLOG_TYPE, so entries can be read back and the folder deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ModuleHandling;
using Xunit;

namespace Libs.Tests
{
    public class ModuleHandlingTests
    {
        [Fact]
        public void TheLicenceCheckRefusesWithoutALicence()
        {
            var result = ModulHandler.IsLicenseValid("api", "LibsTestClient", "secret", "1000", 1, 42009, false, "1.0");
            // A null result counts as a refusal too.
            Assert.False(result == null ? false : result.IsValid);
            Assert.False(ModulHandler.IsLicenseExternalKeyValid("api", "LibsTestClient", "secret", "1000", 1, 42009, false, "k", "s")?.IsValid ?? false);
            Assert.Null(ModulHandler.IsUserLicenseValid("api", "LibsTestClient", "secret", "1000", 1, 42009, "user", "unit", "", false));
        }

        [Fact]
        public void ALicenceFileWithAnotherKeyDoesNotPass()
        {
            // The check looks for the file in the program's folder and reads it from the current one.
            var files = new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LibsTestWrongKey.lic"), Path.GetFullPath("LibsTestWrongKey.lic") };
            // The key is made for another customer than the "1000" checked below, so the file
            // exists in both places but must not match.
            foreach (var file in files) File.WriteAllText(file, KeyValidator.EnCryptString("other customer", "1", "23456"));
            try
            {
                var result = ModulHandler.IsLicenseValid("api", "LibsTestWrongKey", "secret", "1000", 1, 23456, true, "1.0");
                Assert.False(result?.IsValid ?? false);
            }
            finally
            {
                // Both copies are removed even when the assert fails, so no licence file is left
                // for later tests.
                foreach (var file in files) File.Delete(file);
            }
        }

        [Fact]
        public void KeysAreAChainOfSha256Hashes()
        {
            var key = KeyValidator.EnCryptString("1000", "1", "23456");
            // 64 lowercase hex digits, the length of one SHA-256 digest written as hex.
            Assert.Matches("^[0-9a-f]{64}$", key);
            Assert.Equal(key, KeyValidator.EnCryptString("1000", "1", "23456"));
            // Moving a digit from the second argument to the third changes the key, so the parts
            // are not simply concatenated before hashing.
            Assert.NotEqual(key, KeyValidator.EnCryptString("1000", "12", "3456"));
        }

        [Fact]
        public void EventLogEntriesAreWritten()
        {
            var folder = Path.Combine(Path.GetTempPath(), "libs-tests-eventlog-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            try
            {
                EventLogHandler.WriteToEventLog("Opkraevningstjek test entry", EventLogEntryType.Error);
                EventLogHandler.WriteToEventLog("LibsTests", "Application", "second entry", EventLogEntryType.Information);
                var entries = new EventLog("Application").Entries.Cast<EventLogEntry>().ToList();
                // The single-message overload writes under its own fixed source name, while the
                // other overload uses the source it is given.
                Assert.Contains(entries, e => e.Source == "KonvToolbox" && e.Message == "Opkraevningstjek test entry" && e.EntryType == EventLogEntryType.Error);
                Assert.Contains(entries, e => e.Source == "LibsTests" && e.Message == "second entry");
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
