/*
 * Holds fixed identifiers for device discovery and connection: service and characteristic GUIDs
 * parsed once when the class is first used, the accepted manufacturer IDs, and a ten-second scan
 * length.
 */
using System;

namespace EvraVel
{
    public static class Constants
    {
        public static readonly Guid DFU_SERVICE = new Guid("0000FE59-0000-1000-8000-00805F9B34FB");
        public static readonly Guid DRARORO_SERVICE = new Guid("F0CD1400-95DA-4F4B-9AC8-AA55D312AF0C");
        public static readonly Guid DRARORO_OPEN_MEASUREMENTS = new Guid("F0CD3001-95DA-4F4B-9AC8-AA55D312AF0C");
        public static int[] DRARORO_MANUFACTURER_IDS = new int[] { 1794 };
        public static readonly TimeSpan ScanDuration = TimeSpan.FromSeconds(10);
    }
}
