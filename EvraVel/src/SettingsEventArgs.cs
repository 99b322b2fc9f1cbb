/*
 * Carries event data saying that a system service was turned on or off, with both values fixed at
 * construction.
 */
using System;

namespace EvraVel
{
    public class SettingsEventArgs: EventArgs
    {
        public SettingsEventArgs(SysService service, bool isEnabled)
        {
            Service = service;
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; }
        public SysService Service { get; }
    }
}
