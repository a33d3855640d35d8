using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
namespace Paint
{
    /// <summary>
    /// 设备实体。
    /// </summary>
    public partial class DeviceEntity : HIDDevice
    {

        /// <summary>
        /// 触摸框的X长度
        /// </summary>
        public static float DXLength = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

        /// <summary>
        /// 触摸框的Y长度
        /// </summary>
        public static float DYLength = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
    }
}
