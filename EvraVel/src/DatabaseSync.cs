/*
 * Holds shared state for settings access: the lock that serializes DatabaseContext lifetimes, the
 * private and public settings caches, and the first error recorded.
 */
using System.Threading;
using Xamarin.Forms;

namespace EvraVel
{
    public static class DatabaseSync
    {
        public static SemaphoreSlim DataBaseSyncLock = new SemaphoreSlim(1, 1);
        public static Settings SettingsCache = null;
        public static Settings SettingsPublicCache = null;
        private static string errorMessage = "";
        public static string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                // Only the first error is kept. After "disk full", a later "access denied" is
                // ignored until an empty string is assigned to clear it.
                if (value == "" || errorMessage == "")
                    errorMessage = value;
            }
        }
    }
}
