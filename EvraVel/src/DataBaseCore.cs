/*
 * Stores the app settings as one JSON file in local application data and hands them out through a
 * disposable context backed by shared caches in DatabaseSync. DataBaseCore does the file reads and
 * writes under its own semaphore. DatabaseContext holds the DatabaseSync lock from construction
 * until Dispose, loads the file once into the caches, and writes changes back when disposed.
 * Callers open a context, change its settings and then dispose it; errors are not thrown but
 * recorded in DatabaseSync.ErrorMessage.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;
using Xamarin.Forms;

namespace EvraVel
{
    public class DataBaseCore
    {
        /// <summary>
        /// Guards only the file access itself, separately from the context lock, so one Read or
        /// Update cannot overlap another.
        /// </summary>
        private static SemaphoreSlim access = new SemaphoreSlim(1, 1);
        private static readonly string DataBasePath = GetDatabasePath();

        /// <summary>
        /// Returns an empty path in the designer or when the folder lookup fails. In that case Read
        /// finds no file and returns defaults, and Update's failed write is only recorded as an
        /// error.
        /// </summary>
        static string GetDatabasePath()
        {
            try
            {
                if (DesignMode.IsDesignModeEnabled)
                    return "";
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "settings.json");
            }
            catch (Exception ex)
            {
                DatabaseSync.ErrorMessage = ex.Message;
                return "";
            }
        }

        public static void Update(Settings settings)
        {
            // Serializing before taking the semaphore keeps it held only for the write itself.
            string serializedsettings = JsonConvert.SerializeObject(settings);
            access.Wait();
            try
            {
                File.WriteAllText(DataBasePath, serializedsettings);
            }
            catch (Exception ex)
            {
                DatabaseSync.ErrorMessage = ex.Message;
            }
            finally
            {
                access.Release();
            }
        }

        public static Settings Read()
        {
            access.Wait();
            Settings settings = null;
            try
            {
                if (File.Exists(DataBasePath))
                    settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(DataBasePath));
            }
            catch (Exception ex)
            {
                DatabaseSync.ErrorMessage = ex.Message;
            }
            finally
            {
                access.Release();
            }

            // A missing or unreadable file, or JSON that holds null, yields a fresh default
            // Settings, so Read never returns null.
            if (settings == null)
                settings = new Settings();

            return settings;
        }
    }

    public class DatabaseContext : IDisposable
    {
        public Settings settings;

        /// <summary>
        /// Blocks until every other context has been disposed. SemaphoreSlim is not reentrant, so
        /// opening a second context on the same thread before disposing the first waits forever.
        /// </summary>
        public DatabaseContext()
        {
            if (DesignMode.IsDesignModeEnabled)
            {
                settings = new Settings();
                return;
            }
            DatabaseSync.DataBaseSyncLock.Wait();
            if (DatabaseSync.SettingsCache == null)
            {
                DatabaseSync.SettingsCache = DataBaseCore.Read();
                // The private cache keeps the values as last written, while callers get a separate
                // JSON clone to edit.
                DatabaseSync.SettingsPublicCache = CloneSettings(DatabaseSync.SettingsCache);
            }
            settings = DatabaseSync.SettingsPublicCache;
        }

        /// <summary>
        /// Makes a deep copy by a JSON round trip, so only what Json.NET serializes is carried
        /// over.
        /// </summary>
        private Settings CloneSettings(Settings sett)
        {
            return JsonConvert.DeserializeObject<Settings>(JsonConvert.SerializeObject(sett));
        }

        public void Dispose()
        {
            if (!DesignMode.IsDesignModeEnabled)
            {
                // This compares references, not contents. Because settings is the public clone,
                // the check succeeds whenever that object is not the cache itself. The edited copy
                // then becomes the cache, and a new clone becomes the public copy for the next
                // context.
                if (DatabaseSync.SettingsCache != settings)
                {
                    DataBaseCore.Update(settings);
                    DatabaseSync.SettingsCache = settings;
                    DatabaseSync.SettingsPublicCache = CloneSettings(DatabaseSync.SettingsCache);
                }
                // The lock is released last so no other context can read the caches while they are
                // being swapped.
                DatabaseSync.DataBaseSyncLock.Release();
            }
        }
    }
}
