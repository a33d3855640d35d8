/*
 * Keeps a static registry of touch frames keyed by HID device path. Refresh enumerates the present
 * HID interfaces through SetupAPI and keeps paths containing a fixed vendor and product substring.
 * It then creates a DeviceEntity for each new path and disposes and drops any entity whose path
 * has vanished. Every read or change of the dictionary happens under a lock on the dictionary
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Paint
{
    public class DeviceManager
    {
        private static Dictionary<string, DeviceEntity> devices = new Dictionary<string, DeviceEntity>();

        public static void Dispose()
        {
            lock (DeviceManager.devices)
            {
                foreach (KeyValuePair<string, DeviceEntity> pair in DeviceManager.devices)
                {
                    pair.Value.Dispose();
                }
                DeviceManager.devices.Clear();
            }
        }

        public static void Refresh()
        {
            Guid hid;
            Native.HidD_GetHidGuid(out hid);

            // Only interface paths containing this substring are kept; the match is
            // case-sensitive.
            string HIDPath = "vid_23ff&pid_1601";

            // Requests the HID interface class, limited to devices currently present.
            IntPtr hInfoSet = Native.SetupDiGetClassDevs(ref hid, null, IntPtr.Zero, Native.DIGCF_PRESENT | Native.DIGCF_DEVICEINTERFACE);

            Native.DeviceInterfaceData oInterface = new Native.DeviceInterfaceData();
            // The size field must be set before SetupDiEnumDeviceInterfaces will fill the struct.
            oInterface.Size = (uint)Marshal.SizeOf(oInterface);

            int index = 0;
            List<string> currentDevices = new List<string>();
            // Enumeration ends at the first index the call rejects; index counts every interface,
            // matched or not.
            while (Native.SetupDiEnumDeviceInterfaces(hInfoSet, 0, ref hid, (uint)index, ref oInterface))
            {
                string devicePath = GetDevicePath(hInfoSet, ref oInterface);
                if (devicePath != null && devicePath.IndexOf(HIDPath) >= 0)
                {
                    currentDevices.Add(devicePath);
                }
                index++;
            }
            Native.SetupDiDestroyDeviceInfoList(hInfoSet);
            lock (DeviceManager.devices)
            {
                foreach (string device in currentDevices)
                {
                    if (!DeviceManager.devices.ContainsKey(device))
                    {
                        DeviceManager.devices[device] = new DeviceEntity(device);
                    }
                }
                // Vanished paths are collected first and removed after the loop, since a
                // Dictionary cannot change while it is enumerated.
                List<string> removedDevices = new List<string>();
                foreach (KeyValuePair<string, DeviceEntity> pair in DeviceManager.devices)
                {
                    if (!currentDevices.Contains(pair.Key))
                    {
                        pair.Value.Dispose();
                        removedDevices.Add(pair.Key);
                    }
                }
                foreach (string device in removedDevices)
                {
                    DeviceManager.devices.Remove(device);
                }
            }
        }


        private static string GetDevicePath(IntPtr hInfoSet, ref Native.DeviceInterfaceData oInterface)
        {
            uint size = 0;
            // This call passes no buffer and is expected to fail while writing the required size;
            // if it succeeds, null is returned.
            bool result = Native.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, IntPtr.Zero, 0, ref size, IntPtr.Zero);
            if (!result)
            {
                Native.DeviceInterfaceDetailData oDetail = new Native.DeviceInterfaceDetailData();
                // cbSize must describe the fixed part of the detail struct: 8 with 64-bit
                // pointers, 5 with 32-bit packing.
                if (IntPtr.Size == 8)
                    oDetail.Size = 8;
                else
                    oDetail.Size = 5;

                result = Native.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref oDetail, size, ref size, IntPtr.Zero);
                if (result)
                {
                    return oDetail.DevicePath;
                }
            }
            return null;
        }

        public static List<DeviceEntity> GetAllDevices()
        {
            List<DeviceEntity> list;
            lock (DeviceManager.devices)
            {
                // Returns a snapshot, so callers can iterate while Refresh changes the dictionary.
                list = new List<DeviceEntity>(DeviceManager.devices.Values);
            }
            return list;
        }

        public static void Remove(string deviceString)
        {
            lock (DeviceManager.devices)
            {
                // The entry is disposed and dropped. If the path is still present, the Refresh below
                // creates a new DeviceEntity for it.
                if (DeviceManager.devices.ContainsKey(deviceString))
                    DeviceManager.devices[deviceString].Dispose();
                DeviceManager.devices.Remove(deviceString);
            }
            DeviceManager.Refresh();
        }
    }
}
