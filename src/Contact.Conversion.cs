using System;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;

namespace Paint
{
    /// <summary>
    /// 触点类,为传感器提供抽象化的间接坐标。解决了传感器坐标与用户屏幕显示坐标不统一的问题。
    /// 用户显示坐标由 Point 和 Size 两部分组成（它们从指针位置和指针大小继承而来）只用于直接对用户显示。
    /// 电脑内部运算用坐标由 X和Width 属性存取。
    /// </summary>
    partial class Contact
    {

        /// <summary>
        /// Contact的从父类继承的构造函数
        /// </summary>
        /// <param name="Point"></param>
        /// <param name="Size"></param>
        internal Contact(PointF Point, SizeF Size)
        {
            this.Point = Point;
            this.Size = new SizeF(Size.Width + 0, Size.Height + 0);
            TrueSize = Size;
            OldPoint = Point;
            OldSize = Size;
        }

        /// <summary>
        /// 使用屏幕坐标初始化Contact对象
        /// </summary>
        /// <param name="Point">屏幕坐标对象</param>
        internal Contact(PointF Point)
        {
            this.Point = Point;
            this.Size = new System.Drawing.SizeF(10, 10);
            TrueSize = Size;
            OldPoint = Point;
            OldSize = Size;
        }

        /// <summary>
        /// 与n更新触点位置信息
        /// </summary>
        /// <param name="n">触点信息参考</param>
        internal void Renew(Contact n)
        {
            // The current values move into OldPoint and OldSize before being overwritten, so
            // GenerateOldRectangle can erase the previous mark.
            OldPoint = Point;
            OldSize = Size;
            Point = n.Point;
            Size = n.Size;
            TrueSize = n.TrueSize;
            Refresh = true;
        }

        internal static float BoardXLength = DeviceEntity.DXLength;
        internal static float BoardYLength = DeviceEntity.DYLength;
        internal static float PcHeight = Screen.PrimaryScreen.Bounds.Height;
        internal static float PcWidth = Screen.PrimaryScreen.Bounds.Width;

       /// <summary>
       /// Only the exact strings "DEVICE_HORIZONTA" and "DEVICE_VERTICAL" are matched; any other
       /// value leaves the axes unswapped and the point unrotated.
       /// </summary>
       public static string BoardPosition = "DEVICE_HORIZONTA";

       public static PointF ConvertPoint(float x, float y)
       {

           // The statics are reread on every call because DeviceEntity overwrites DXLength and
           // DYLength once a device string is parsed.
           BoardXLength = DeviceEntity.DXLength;
           BoardYLength = DeviceEntity.DYLength;
           PcHeight = Screen.PrimaryScreen.Bounds.Height;
           PcWidth = Screen.PrimaryScreen.Bounds.Width;

           if ("DEVICE_HORIZONTA".Equals(BoardPosition))
           {
               BoardXLength = DeviceEntity.DXLength;
               BoardYLength = DeviceEntity.DYLength;
           }
           else if ("DEVICE_VERTICAL".Equals(BoardPosition))
           {
               // On an upright board the axes swap, and the point is rotated a quarter turn and
               // rescaled by the screen aspect ratio before letterboxing.
               BoardXLength = DeviceEntity.DYLength;
               BoardYLength = DeviceEntity.DXLength;
               float temp = y;
               // Example on a 1920x1080 screen (ratio about 1.778): x=355.5, y=100 gives
               // y=1080-200=880 and x=177.8.
               y = PcHeight - x / (PcWidth / PcHeight);
               x = temp * (PcWidth / PcHeight);
           }
           return ConvertCoordinate(x, y, BoardXLength, BoardYLength, PcHeight, PcWidth);

       }



       /// <summary>
       /// The point is expected to be stretched already over the whole screen; this only squeezes
       /// one axis into a centred band that keeps the board's aspect ratio.
       /// </summary>
       public static PointF ConvertCoordinate(float x,float y,float BoardXLength,float BoardYLength,float PcHeight,float PcWidth)
       {
           float BoardRate = BoardXLength / BoardYLength;
           float PcRate = PcWidth / PcHeight;
           float Rx = BoardXLength / PcWidth;
           float Ry = BoardYLength / PcHeight;
           float xStart, yStart;   
          // Ratios within 0.1 of each other count as equal and the point passes through unchanged;
          // Rx and Ry are never used.
          if (BoardRate - PcRate > 0.1f)
           {
               xStart = 0;
               // Example: a 2:1 board on 1920x1080 gives yStart=(1080-960)/2=60, and y=540 maps to
               // 540*1.778/2+60=540, the centre.
               yStart = (PcHeight - PcWidth / BoardRate) / 2;
               y = y * PcRate / BoardRate + yStart;
           }
           else if (BoardRate - PcRate < -0.1f)
           {
               yStart = 0;
               xStart = (PcWidth - PcHeight * BoardRate) / 2;
               x = x * BoardRate / PcRate + xStart;
           }

           return new PointF(x, y);
       }



       public static Contact ConvertContact(Contact cur)
       {
           if ("DEVICE_HORIZONTA".Equals(BoardPosition))
           {
               BoardXLength = DeviceEntity.DXLength;
               BoardYLength = DeviceEntity.DYLength;
           }
           else if ("DEVICE_VERTICAL".Equals(BoardPosition))
           {
               BoardXLength = DeviceEntity.DYLength;
               BoardYLength = DeviceEntity.DXLength;
               // These three lines swap Width and Height without a temporary; they must run in
               // this order.
               cur.Height = cur.Height + cur.Width;
               cur.Width = cur.Height - cur.Width;
               cur.Height = cur.Height - cur.Width;
           }

           float BoardRate = BoardXLength / BoardYLength;
           float PcRate = PcWidth / PcHeight;
           float Rx = BoardXLength / PcWidth;
           float Ry = BoardYLength / PcHeight;



           // The same 0.1 tolerance as ConvertCoordinate keeps sizes and points letterboxed
           // together. The (int) casts drop fractions, and PcWidth and PcHeight are read as last
           // set by ConvertPoint.
           if (BoardRate - PcRate > 0.1f)
           {
               cur.Height = (int)((float)cur.Height / (PcWidth / BoardRate) * BoardYLength);
           }
           else if (BoardRate - PcRate < -0.1f)
           {
               cur.Width = (int)((float)cur.Width / (PcHeight * BoardRate) * BoardXLength);
           }
           return cur;
       }







    }

}
