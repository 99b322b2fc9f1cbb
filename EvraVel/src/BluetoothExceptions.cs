/*
 * Exception types that carry only a message, for Bluetooth or location being turned off and for a
 * sensor that refuses a characteristic read; none adds fields to Exception.
 */
using System;

namespace EvraVel
{
    /// <summary>
    /// The sensor refused to have its characteristic read.
    /// </summary>
    public class ReadNotPermittedException : Exception
    {
        public ReadNotPermittedException(string message) : base(message) { }
    }

    public class BluetoothDisabledException : Exception
    {
        public BluetoothDisabledException(string message) : base(message) { }
    }

    public class LocationDisabledException : Exception
    {
        public LocationDisabledException(string message) : base(message) { }
    }
}
