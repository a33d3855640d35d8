using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Paint
{
    /// <summary>
    /// 设备管理类。
    /// </summary>

    public class DeviceManager
    {

        /// <summary>
        /// 设备字典
        /// </summary>
        private static Dictionary<string, DeviceEntity> devices = new Dictionary<string, DeviceEntity>();

        /// <summary>
        /// 销毁设备列表；函数功能
        /// </summary>
        public static void Dispose()
        {
            lock (devices)
            {
                foreach (KeyValuePair<string, DeviceEntity> d in devices)
                {
                    d.Value.Dispose();
                }
                devices.Clear();
            }
        }

        /// <summary>
        /// 刷新设备列表；两个功能：1：删除所有设备；2：搜索所有设备
        /// </summary>
        public static void Refresh()
        {
             Guid classGuid;//HID类型
             Native.HidD_GetHidGuid(out classGuid);

             // Only HID interfaces whose path contains this vendor and product id substring are
             // kept; the match is case-sensitive.
             string deviceString = "vid_23ff&pid_1601";
             IntPtr handle = Native.SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero,
                   Native.DIGCF_DEVICEINTERFACE | Native.DIGCF_PRESENT);//获取设备集合

             Native.DeviceInterfaceData deviceInterfaceData = new Native.DeviceInterfaceData();
             deviceInterfaceData.Size = (uint)Marshal.SizeOf(deviceInterfaceData);
             int deviceIndex = 0;
             List<string> pathList = new List<string>();  //符合条件的设备列表
             String path;

             while (Native.SetupDiEnumDeviceInterfaces(handle, 0, ref classGuid, (uint)deviceIndex, ref deviceInterfaceData))
             {
                 path = GetDevicePath(handle, ref deviceInterfaceData);  //一个一个地枚举所有设备，判断是否符合条件

                 if (path != null && path.IndexOf(deviceString) >= 0)                    //符合条件的设备放入设备列表
                 {
                     pathList.Add(path);
                 }
                 deviceIndex++;
             }
             // The info set is released before the dictionary is locked, and paths are plain
             // strings, so none of them refer to the set afterwards.
             Native.SetupDiDestroyDeviceInfoList(handle);


             lock (devices)
             {
                 foreach (string p in pathList)                                  //符合条件的设备如果不在设备列表就添加
                 {
                     if (!devices.ContainsKey(p))
                     {
                         devices[p] = new DeviceEntity(p);
                     }
                 }
                 // Keys are gathered first and removed afterwards, because removing while
                 // enumerating the dictionary would throw.
                 List<string> willRemove = new List<string>();
                 foreach (KeyValuePair<string, DeviceEntity> p in devices)      //设备列表中存的设备中，不符合条件的设备放在willRemove
                 {
                     if (!pathList.Contains(p.Key))
                     {
                         // A device that has gone is disposed before it is dropped, so its reading
                         // thread ends.
                         p.Value.Dispose();
                         willRemove.Add(p.Key);
                     }
                 }
                 foreach (string p in willRemove)
                 {
                     devices.Remove(p);                                         //从设备列表中删除不符合条件的设备
                 }
             }
        }

        /// <summary>
        /// 获取设备路径
        /// </summary>
        /// <param name="hInfoSet">要获取设备路径的一个元素句柄</param>
        /// <param name="oInterface">要获取设备路径的一个HID设备接口数据结构</param>
        /// <returns>设备路径，如果获取失败则为空</returns>
        private static String GetDevicePath(IntPtr hInfoSet, ref Native.DeviceInterfaceData oInterface)
        {
            UInt32 nRequiredSize = 0;
            // The first call is made only to learn the needed buffer size and is expected to fail.
            if (!Native.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, IntPtr.Zero, 0, ref nRequiredSize, IntPtr.Zero))
            {
                Native.DeviceInterfaceDetailData oDetail = new Native.DeviceInterfaceDetailData();
                // The detail header size depends on pointer width, 8 on 64-bit and 5 on 32-bit, as
                // SetupAPI requires; a wrong value makes the second call fail.
                if (IntPtr.Size == 8)
                {
                    oDetail.Size = 8;
                }
                else
                {
                    oDetail.Size = 5;
                }
                if (Native.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref oDetail, nRequiredSize, ref nRequiredSize, IntPtr.Zero))
                {
                    return oDetail.DevicePath;
                }
            }
            return null;
        }

        /// <summary>
        /// 得到设备列表中的所有设备
        /// </summary>
        /// <returns>设备列表中的所有设备的列表</returns>
        public static List<DeviceEntity> GetAllDevices()
        {

            lock (devices)
            {
                // A copy is returned so callers can iterate it without holding the lock.
                return new List<DeviceEntity>(devices.Values);
            }
        }

        /// <summary>
        /// 删除指定设备
        /// </summary>
        /// <param name="deviceString">要删除的设备的设备字符串·</param>
        public static void Remove(string deviceString)
        {
            lock (devices)
            {
                // The key is a device path, not a device string. The entry is dropped without
                // Dispose, and the Refresh that follows re-adds it if it is still present.
                devices.Remove(deviceString);
            }
            Refresh();
        }
    }
}
