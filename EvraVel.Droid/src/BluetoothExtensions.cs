using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Plugin.BluetoothLE;

namespace EvraVel
{
    public static class BluetoothExtensions
    {
        /// <summary>
        /// Get Device name without postfix DFU
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static string RealName(this IDevice device)
        {
            string res = device.Name;
            // Only a trailing "DFU" is removed; a device name that is null would throw here.
            if (res.EndsWith("DFU"))
                res = res.Substring(0, res.Length - 3);
            return res;
        }

        /// <summary>
        /// Get the device calibration status from advertisement data
        /// </summary>
        /// <param name="scanResult"></param>
        /// <returns></returns>
        public static DeviceCalibrationStatus CalibrationStatus(this IScanResult scanResult)
        {
            byte[] customManufacturerData = scanResult.AdvertisementData.ManufacturerData;
            // Seven bytes are required here although only index 2 is read, so shorter data falls
            // back to NOT_CALIBRATED.
            if ((customManufacturerData != null) && customManufacturerData.Length >= 7)
            {
                // Bits 2 and 3 of the third manufacturer-data byte hold the status, e.g. 0x0C
                // gives 3; the cast assumes the enum values match 0 to 3.
                int advFlag = (customManufacturerData[2] & 0b00001100) >> 2;
                return (DeviceCalibrationStatus)advFlag;
            }
            return DeviceCalibrationStatus.NOT_CALIBRATED;
        }
        
        /// <summary>
        /// Test if we cab connect to a deviice during scaning
        /// </summary>
        /// <param name="scanResult"></param>
        /// <returns></returns>
        public static bool IsConnectable(this IScanResult scanResult)
        {
            // Without at least three bytes of manufacturer data the device counts as connectable.
            bool res = true;
            byte[] customManufacturerData = scanResult.AdvertisementData.ManufacturerData;
            if ((customManufacturerData != null) && customManufacturerData.Length >= 3)
            {
                // The low two bits of the third byte decide: 0 or 1 means connectable, 2 or 3
                // means not.
                res = ((customManufacturerData[2] & 0b00000011) < 2);
            }
            return res;
        }

        /// <summary>
        /// Test if device is a device in DFU mode
        /// </summary>
        /// <param name="scanResult"></param>
        /// <returns></returns>
        public static bool IsInDFUMode(this IScanResult scanResult)
        {
            byte[] customManufacturerData = scanResult.AdvertisementData.ManufacturerData;
            if ((customManufacturerData != null) && customManufacturerData.Length >= 3)
            {
                // Only bit 4 is tested, so the masked value is 0 or 16.
                return (customManufacturerData[2] & 0b00010000) > 1;
            }
            // With short or no manufacturer data, DFU mode is inferred from the advertised service
            // UUIDs instead.
            return Array.Exists(scanResult.AdvertisementData.ServiceUuids, (Guid guid) => guid == Constants.DFU_SERVICE);
        }

        /// <summary>
        /// Identify if the advertised data is an Draroro device
        /// </summary>
        /// <param name="scanResult"></param>
        /// <returns></returns>
        public static bool IsGARVERENDevice(this IScanResult scanResult)
        {
            byte[] customManufacturerData = scanResult.AdvertisementData.ManufacturerData;
            if ((customManufacturerData != null) && customManufacturerData.Length > 1)
            {
                // The first two bytes form the manufacturer id, read in the platform's byte order;
                // on little-endian, bytes 0x34 0x12 give 0x1234.
                int mid = BitConverter.ToUInt16(customManufacturerData, 0);
                return Constants.DRARORO_MANUFACTURER_IDS.Contains(mid);
            }
            return false;
        }
    }
}
