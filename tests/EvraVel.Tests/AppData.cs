using System;
using System.IO;
using System.Runtime.CompilerServices;
using EvraVel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvraVel.Tests
{
    /// <summary>
    /// The app's data folder for the test run, as the phone gives each app its own.
    /// </summary>
    public static class AppData
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "evravel-tests-" + Environment.ProcessId);
        public static string SettingsFile => Path.Combine(Folder, "settings.json");

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        }

        /// <summary>
        /// Forgets the cached settings, so the next context reads the file again; with
        /// erase, the file goes too.
        /// </summary>
        public static void Restart(bool erase)
        {
            if (erase)
                File.Delete(SettingsFile);
            DatabaseSync.SettingsCache = null;
            DatabaseSync.SettingsPublicCache = null;
        }
    }
}
