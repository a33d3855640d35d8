/*
 * Converts touch points given in device coordinates into primary-screen pixels and tests them
 * against nine fixed buttons. AdaptCanvas fits a rectangle with the device's aspect ratio into the
 * screen and stores it in CanvasRectangle. ToPixel then turns a point into the current orientation
 * with TransformCoordinate and scales it into that rectangle with AdaptBoard, which reads
 * CanvasRectangle's offset, so AdaptCanvas should run first. InitialButtonSize and
 * InitialButtonPosition fill the static button records, which ButtonType scans through ButtonCheck
 * to tag a touch with the id of the first button it hits. All state is static and shared by every
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Paint
{
    public static class PaintPoint
    {
        /// <summary>
        /// One touch sample, passed by value, so TransformCoordinate, AdaptBoard and ButtonCheck
        /// change only their own copy and hand results back by return value or ref.
        /// </summary>
        public struct PointInfo
        {
            /// <summary>
            /// /触摸坐标位置
            /// </summary>
            public PointF Point;   
            /// <summary>
            /// 触摸面积信息
            /// </summary>
            public SizeF Size;     
            /// <summary>
            /// AdaptBoard sets this to 0 once the point and size have been scaled to screen pixels.
            /// </summary>
            public int Unit;       
            /// <summary>
            /// 触摸用户ID，频繁变化
            /// </summary>
            public int Id;         
            /// <summary>
            /// Status上标记是（0），Move（1），上抬（2）
            /// </summary>
            public int Status;     
            public int Depth;      
            public int Color;      
            public int Type;       
            /// <summary>
            /// 时间戳
            /// </summary>
            public long TimeStamp;
            /// <summary>
            /// 截图路径
            /// </summary>
            public string imgPath;
            /// <summary>
            /// 按键id
            /// </summary>
            public int buttonId;
            /// <summary>
            /// //设备/上报屏方向 0-横屏   1-竖屏
            /// </summary>
            public int Position;
            /// <summary>
            /// 设备长边的有效触摸区域
            /// </summary>
            public float DeviceWidth;
            /// <summary>
            /// 设备短边的有效触摸区域
            /// </summary>
            public float DeviceHeight;
        }
        /// <summary>
        /// Hit area of one button: ButtonCheck uses buttonPoint and buttonSize as a rectangle when
        /// buttonType is 0, and radiusPoint as a circle centre when buttonType is 1.
        /// </summary>
        public struct BUTTONINFO
        {
            public SizeF buttonSize;
            public PointF buttonPoint;
            /// <summary>
            /// Circle centre in the unrotated frame; ButtonCheck mirrors or swaps it to match
            /// PositonAngle before measuring distance.
            /// </summary>
            public PointF radiusPoint;
            public int buttonId;
            public string name;
        }

        public static Queue<PointInfo> PointList = new Queue<PointInfo>(); //发送队列
        public static Queue<PointInfo> PointSendList = new Queue<PointInfo>(); //发送队列
        public static Dictionary<int, PointInfo> Contacts = new Dictionary<int, PointInfo>(); //现有点的集合
        public static Dictionary<int, PointInfo> LastContacts = new Dictionary<int, PointInfo>(); //上一次点的集合
        /// <summary>
        /// Starts as the whole primary screen; AdaptCanvas overwrites it in place, and AdaptBoard
        /// adds its X or Y as the letterbox offset.
        /// </summary>
        public static RectangleF CanvasRectangle = new RectangleF(new PointF(0, 0), new SizeF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height));
        /// <summary>
        /// These ids are copied into each button's buttonId by InitialButtonSize and are what
        /// ButtonType returns; -1 means no button.
        /// </summary>
        public const int CLEARCONTENTBUTTON = 0;
        public const int SAVEUIPAINTBUTTON = 1;
        public const int SWITCHUIPAINTTBUTTON = 2;
        public const int PREVIOUSBUTTON = 3;
        public const int NEXTBUTTON = 4;
        public const int REDPENBUTTON = 5;
        public const int BLUEPENBUTTON = 6;
        public const int BLACKBUTTON = 7;
        public const int FUNCTIONBUTTON = 8;
        /// <summary>
        /// AdaptCanvas swaps canvas width and height when this is 1 or 2, and ButtonCheck compares
        /// it with the PositionType values to pick a mapping.
        /// </summary>
        public static int PositonAngle = 0; //画布的方向
        public static Color PenColor = Color.Black;
        /// <summary>
        /// Any value other than 0 or 1 makes ButtonCheck return false for every button.
        /// </summary>
        public static int buttonType = 0; //0-BUTTON  1-EDGEBUTTON
        public static int fenbimodle = 0;
        /// <summary>
        /// Hit radius for circular buttons, in the same units as the touch point; ButtonCheck
        /// compares squared distances against its square.
        /// </summary>
        public static float radius = 16.7f;
        public static bool UipaintShown = true;
        /// <summary>
        /// When false, ButtonType skips all checks and returns -1.
        /// </summary>
        public static bool ButtonSwitch = true;
        public static BUTTONINFO ClearContentButton = new BUTTONINFO();
        public static BUTTONINFO SaveUipaintButton = new BUTTONINFO();
        public static BUTTONINFO SwitchUipaintButton = new BUTTONINFO();
        public static BUTTONINFO PreviousButton = new BUTTONINFO();
        public static BUTTONINFO NextButton = new BUTTONINFO();
        public static BUTTONINFO RedPenButton = new BUTTONINFO();
        public static BUTTONINFO BluePenButton = new BUTTONINFO();
        public static BUTTONINFO BlackPenButton = new BUTTONINFO();
        public static BUTTONINFO FunctionButton = new BUTTONINFO();
        //计算屏幕比
        public static float ScreenScale
        {
            // Worked out on each read from the primary screen, for example 1920 by 1080 gives
            // about 1.778.
            get
            {
                return (float)Screen.PrimaryScreen.Bounds.Width / (float)Screen.PrimaryScreen.Bounds.Height;
            }
        }//适应屏幕最大范围
        /// <summary>
        /// Canvas size comes from DeviceEntity's XLength and YLength times LEDWidth times 0.001,
        /// falling back to screen pixels for any length that is not positive. The canvas is then
        /// centred at full height when the screen is wider, or at full width when it is taller.
        /// Example: on a 1920 by 1080 screen, a 4:3 canvas gives 1.778 minus 1.333, which is above
        /// 0.1. That yields width 1080 times 1.333, so 1440, and X of (1920 minus 1440) / 2, so
        /// 240.
        /// </summary>
        public static RectangleF AdaptCanvas()
        {
            float canvasWidth,canvasHeight;
            canvasWidth=DeviceEntity.XLength > 0? (float)(DeviceEntity.XLength * DeviceEntity.LEDWidth * 0.001f):(float)Screen.PrimaryScreen.Bounds.Width;
            canvasHeight = DeviceEntity.YLength > 0 ? (float)(DeviceEntity.YLength * DeviceEntity.LEDWidth * 0.001f) : (float)Screen.PrimaryScreen.Bounds.Height;

            // Orientations 1 and 2 rotate the canvas a quarter turn, so the long and short sides
            // trade places before the aspect ratio is taken.
            if (PositonAngle == 1 || PositonAngle == 2)
            {
                canvasHeight = DeviceEntity.XLength > 0 ? (float)(DeviceEntity.XLength * DeviceEntity.LEDWidth * 0.001f) : (float)Screen.PrimaryScreen.Bounds.Width;
                canvasWidth = DeviceEntity.YLength > 0 ? (float)(DeviceEntity.YLength * DeviceEntity.LEDWidth * 0.001f) : (float)Screen.PrimaryScreen.Bounds.Height;
            }
            float canvasScale = canvasWidth / canvasHeight;
            // A 0.1 tolerance: ratios this close just fill the whole screen with slight stretching
            // instead of adding thin bars.
            if (ScreenScale - canvasScale > 0.1)
            {
                CanvasRectangle.X = (Screen.PrimaryScreen.Bounds.Width - Screen.PrimaryScreen.Bounds.Height * canvasScale) / 2;
                CanvasRectangle.Y = 0;
                CanvasRectangle.Width = Screen.PrimaryScreen.Bounds.Height * canvasScale;
                CanvasRectangle.Height = Screen.PrimaryScreen.Bounds.Height;
            }
            else if (ScreenScale - canvasScale < -0.1)
            {
                CanvasRectangle.X = 0;
                // Example: a canvas ratio of 2.0 on a 1.778 screen gives height 1920 / 2 = 960 and
                // Y of (1080 minus 960) / 2 = 60.
                CanvasRectangle.Y = (Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.Bounds.Width / canvasScale) / 2;
                CanvasRectangle.Width = Screen.PrimaryScreen.Bounds.Width;
                CanvasRectangle.Height = Screen.PrimaryScreen.Bounds.Width / canvasScale;
            }
            else
            {
                CanvasRectangle.X = 0;
                CanvasRectangle.Y = 0;
                CanvasRectangle.Width = Screen.PrimaryScreen.Bounds.Width;
                CanvasRectangle.Height = Screen.PrimaryScreen.Bounds.Height;
            }
            // RectangleF is a struct, so the caller gets a copy and the stored CanvasRectangle
            // stays the one AdaptBoard reads.
            return CanvasRectangle;
        }
        /// <summary>
        /// Rotates a point by its own Position value. Cases 1 and 2 swap DeviceWidth with
        /// DeviceHeight and Size width with height by add and subtract, then turn the point.
        /// Example: device 400 by 300 with point (100,50). Case 1 gives (50, 400 minus 100) =
        /// (50,300). Case 2 gives (300 minus 50, 100) = (250,100). Case 3 keeps the dimensions and
        /// mirrors the point to (300,250). Position 0 and any unknown value leave the point
        /// unchanged.
        /// </summary>
        public static PointInfo TransformCoordinate(PointInfo pointInfo)//将点转化为64设备使用坐标
        {
            switch (pointInfo.Position)
            {
                case 0:
                    break;
                case 1:
                    pointInfo.DeviceWidth += pointInfo.DeviceHeight;
                    // Together with the lines above and below, this swaps the two values without a
                    // temporary: after it DeviceHeight holds the old width.
                    pointInfo.DeviceHeight = pointInfo.DeviceWidth - pointInfo.DeviceHeight;
                    pointInfo.DeviceWidth -= pointInfo.DeviceHeight;
                    pointInfo.Size.Width += pointInfo.Size.Height;
                    pointInfo.Size.Height = pointInfo.Size.Width - pointInfo.Size.Height;
                    pointInfo.Size.Width -= pointInfo.Size.Height;
                    float deviceTmp=pointInfo.Point.X;
                    pointInfo.Point.X = pointInfo.Point.Y;
                    // Read after the swap, so DeviceHeight here is the old DeviceWidth.
                    pointInfo.Point.Y = pointInfo.DeviceHeight - deviceTmp;
                    break;
                case 2:
                    pointInfo.DeviceWidth += pointInfo.DeviceHeight;
                    pointInfo.DeviceHeight = pointInfo.DeviceWidth - pointInfo.DeviceHeight;
                    pointInfo.DeviceWidth -= pointInfo.DeviceHeight;
                    pointInfo.Size.Width += pointInfo.Size.Height;
                    pointInfo.Size.Height = pointInfo.Size.Width - pointInfo.Size.Height;
                    pointInfo.Size.Width -= pointInfo.Size.Height;
                    float canvasTmp = pointInfo.Point.Y;
                    pointInfo.Point.Y = pointInfo.Point.X;
                    pointInfo.Point.X = pointInfo.DeviceWidth - canvasTmp;
                    break;
                case 3:
                    pointInfo.Point.X = pointInfo.DeviceWidth - pointInfo.Point.X;
                    pointInfo.Point.Y = pointInfo.DeviceHeight - pointInfo.Point.Y;
                    break;
                default:
                    break;
            }
            return pointInfo;
        }
        /// <summary>
        /// Scales a point and its contact size from device units to screen pixels, using the same
        /// ratio test and 0.1 tolerance as AdaptCanvas. A zero DeviceWidth or DeviceHeight makes
        /// the float divisions give infinity or NaN rather than throw.
        /// </summary>
        public static PointInfo AdaptBoard(PointInfo pointInfo) //设备比屏幕
        {
            float deviceScale = pointInfo.DeviceWidth / pointInfo.DeviceHeight;
            float deviceScaleWidth = (float)Screen.PrimaryScreen.Bounds.Width / pointInfo.DeviceWidth;   
            float deviceScaleHeight = (float)Screen.PrimaryScreen.Bounds.Height / pointInfo.DeviceHeight;
            if (ScreenScale - deviceScale > 0.1)                //计算备课板的坐标转换为屏幕坐标
            {
                // This factor reduces to screen height divided by DeviceHeight, so X scales like Y
                // and the aspect ratio is kept. Example: device 400 by 300 on 1920 by 1080 gives
                // 4.8 times 1440 / 1920 = 3.6 for both axes, plus the CanvasRectangle.X offset.
                pointInfo.Point.X = CanvasRectangle.X + pointInfo.Point.X * deviceScaleWidth * (Screen.PrimaryScreen.Bounds.Height * deviceScale) / Screen.PrimaryScreen.Bounds.Width;
                pointInfo.Point.Y = pointInfo.Point.Y * deviceScaleHeight;
                pointInfo.Size.Width = pointInfo.Size.Width * deviceScaleWidth * (Screen.PrimaryScreen.Bounds.Height * deviceScale) / Screen.PrimaryScreen.Bounds.Width;
                pointInfo.Size.Height = pointInfo.Size.Height * deviceScaleHeight;
            }
            else if (ScreenScale - deviceScale < -0.1)
            {
                pointInfo.Point.X = pointInfo.Point.X * deviceScaleWidth;
                // Mirror of the wider-screen case: Y uses the width-based factor so both axes
                // scale equally, then the vertical bar offset is added.
                pointInfo.Point.Y = CanvasRectangle.Y + pointInfo.Point.Y * deviceScaleHeight * (Screen.PrimaryScreen.Bounds.Width / deviceScale) / Screen.PrimaryScreen.Bounds.Height;
                pointInfo.Size.Width = pointInfo.Size.Width * deviceScaleWidth;
                pointInfo.Size.Height = pointInfo.Size.Height * deviceScaleHeight * (Screen.PrimaryScreen.Bounds.Width / deviceScale) / Screen.PrimaryScreen.Bounds.Height;
            }
            else
            {
                pointInfo.Point.X = pointInfo.Point.X * deviceScaleWidth;
                pointInfo.Point.Y = pointInfo.Point.Y * deviceScaleHeight;
                pointInfo.Size.Width = pointInfo.Size.Width * deviceScaleWidth;
                pointInfo.Size.Height = pointInfo.Size.Height * deviceScaleHeight;
            }
            pointInfo.Unit = 0;
            return pointInfo;
        }
        public static PointInfo ToPixel(PointInfo pointInfo)
        {
            // Order matters: AdaptBoard reads the DeviceWidth and DeviceHeight that
            // TransformCoordinate may have swapped, so rotation must come first.
            return AdaptBoard(TransformCoordinate(pointInfo));
        }
        /// <summary>
        /// Builds a multi-line dump of the numeric fields for logging; imgPath and buttonId are not
        /// included.
        /// </summary>
        public static string ToString(PointInfo pointInfo)
        {
            string text = "";
            text += "====================================================================";
            text += "pointInfo.Color:" + pointInfo.Color + "\n";
            text += "pointInfo.Depth:" + pointInfo.Depth + "\n";
            text += "pointInfo.DeviceHeight:" + pointInfo.DeviceHeight + "\n";
            text += "pointInfo.DeviceWidth:" + pointInfo.DeviceWidth + "\n";
            text += "pointInfo.Id:" + pointInfo.Id + "\n";
            text += "pointInfo.Point.X:" + pointInfo.Point.X + "\n";
            text += "pointInfo.Point.Y:" + pointInfo.Point.Y + "\n";
            text += "pointInfo.Position:" + pointInfo.Position + "\n";
            text += "pointInfo.Size.Width:" + pointInfo.Size.Width + "\n";
            text += "pointInfo.Size.Height:" + pointInfo.Size.Height + "\n";
            text += "pointInfo.Status:" + pointInfo.Status + "\n";
            text += "pointInfo.TimeStamp:" + pointInfo.TimeStamp + "\n";
            text += "pointInfo.Type:" + pointInfo.Type + "\n";
            text += "pointInfo.Unit:" + pointInfo.Unit + "\n";
            text += "====================================================================";
            return text;
        }
        /// <summary>
        /// Tests the buttons in a fixed order and stops at the first hit, so if areas overlap the
        /// earlier button wins. The id is written into touch through ref and also returned; -1 when
        /// nothing is hit or ButtonSwitch is off. Ids are the constants only after
        /// InitialButtonSize has run.
        /// </summary>
        public static int ButtonType(ref PointInfo touch)
        {
            if (ButtonSwitch)
            {
                if (ButtonCheck(touch, ClearContentButton))
                {
                    touch.buttonId = ClearContentButton.buttonId;
                }
                else if (ButtonCheck(touch, SaveUipaintButton))
                {
                    touch.buttonId = SaveUipaintButton.buttonId;
                }
                else if (ButtonCheck(touch, SwitchUipaintButton))
                {
                    touch.buttonId = SwitchUipaintButton.buttonId;
                }
                else if (ButtonCheck(touch, PreviousButton))
                {
                    touch.buttonId = PreviousButton.buttonId;
                }
                else if (ButtonCheck(touch, NextButton))
                {
                    touch.buttonId = NextButton.buttonId;
                }
                else if (ButtonCheck(touch, RedPenButton))
                {
                    touch.buttonId = RedPenButton.buttonId;
                }
                else if (ButtonCheck(touch, BluePenButton))
                {
                    touch.buttonId = BluePenButton.buttonId;
                }
                else if (ButtonCheck(touch, BlackPenButton))
                {
                    touch.buttonId = BlackPenButton.buttonId;
                }
                else if (ButtonCheck(touch, FunctionButton))
                {
                    touch.buttonId = FunctionButton.buttonId;
                }
                else
                {
                    touch.buttonId = -1;
                }
            }
            else
            {
                touch.buttonId = -1;
            }
            return touch.buttonId;
        }
        /// <summary>
        /// Both arguments are copies, so the remapping of radiusPoint or touch.Point below affects
        /// only this check and never the stored button or the caller's touch.
        /// </summary>
        public static bool ButtonCheck(PointInfo touch, BUTTONINFO button)
        {
            bool checkResult = false;
            if (buttonType == 1)//圆形按钮
            {
                switch (PositonAngle)
                {
                    case (int)PositionType.HorizonPosition:
                        // Mirrors the centre against the device's full X and Y extents, the same
                        // product of length, LEDWidth and 0.001 that AdaptCanvas uses.
                        button.radiusPoint.X = (float)(DeviceEntity.XLength * DeviceEntity.LEDWidth * 0.001f) - button.radiusPoint.X;
                        button.radiusPoint.Y = (float)(DeviceEntity.YLength * DeviceEntity.LEDWidth * 0.001f) - button.radiusPoint.Y;
                        break;
                    case (int)PositionType.VerticalPosition:
                        // Quarter-turn mapping: the old Y becomes X, and the old X is measured
                        // back from the device's Y extent.
                        float tmpWidth = button.radiusPoint.X;
                        button.radiusPoint.X = button.radiusPoint.Y;//圆心X轴坐标,反推设备尺寸和坐标关系
                        button.radiusPoint.Y = (float)(DeviceEntity.YLength * DeviceEntity.LEDWidth * 0.001f) - tmpWidth;//圆心Y轴坐标
                        break;
                    case (int)PositionType.InvertVerticalPosition:
                        float tmpheight = button.radiusPoint.X;
                        button.radiusPoint.X = (float)(DeviceEntity.XLength * DeviceEntity.LEDWidth * 0.001f) - button.radiusPoint.Y;//圆心X轴坐标,反推设备尺寸和坐标关系
                        button.radiusPoint.Y = tmpheight;//圆心Y轴坐标
                        break;
                    case (int)PositionType.PortraitPosition:
                        break;
                    default:
                        break;
                }
                // Inside means squared distance strictly below radius squared. Example: with
                // radius 16.7 the bound is about 278.89, so a touch 10 away (100) hits and one 17
                // away (289) misses.
                checkResult = (touch.Point.X - button.radiusPoint.X) * (touch.Point.X - button.radiusPoint.X) + (touch.Point.Y - button.radiusPoint.Y) * (touch.Point.Y - button.radiusPoint.Y) < PaintPoint.radius * PaintPoint.radius;
            }
            else if (buttonType == 0)
            {
                switch (PositonAngle)
                {
                    case (int)PositionType.HorizonPosition:
                        break;
                    case (int)PositionType.VerticalPosition:
                        break;
                    case (int)PositionType.InvertVerticalPosition:
                    case (int)PositionType.PortraitPosition:
                        // For these two orientations the touch is mirrored against the device
                        // extents, instead of the button, before the rectangle test.
                        touch.Point.X = (float)(DeviceEntity.XLength * DeviceEntity.LEDWidth / 1000d) - touch.Point.X;
                        touch.Point.Y = (float)(DeviceEntity.YLength * DeviceEntity.LEDWidth / 1000d) - touch.Point.Y;
                        break;
                    default:
                        break;
                }
                // A hit needs the whole contact box inside the button box: the point strictly past
                // the button's top-left, and point plus contact size strictly before its far
                // edges. Example: a button at (100,200) size (50,40) and a touch at (110,210) size
                // (5,5) give 10 + 5 - 50 = -35 and 10 + 5 - 40 = -25, both below zero, so it hits.
                checkResult = ((touch.Point.X - button.buttonPoint.X > 0 && touch.Point.Y - button.buttonPoint.Y > 0 ) && (touch.Point.X - button.buttonPoint.X + touch.Size.Width - button.buttonSize.Width < 0 ) && (touch.Point.Y - button.buttonPoint.Y + touch.Size.Height - button.buttonSize.Height < 0 ));
            }
            return checkResult;
            
        }
        /// <summary>
        /// Unpacks one int: the low 16 bits give X and the bits above give Y, for example
        /// 0x00C80064 gives X 100 and Y 200. The shift is arithmetic, so a negative value yields a
        /// negative Y. Passing a static button by ref updates that field directly. Always returns
        /// true.
        /// </summary>
        public static bool InitialButtonPosition(ref BUTTONINFO buttonName, int positon)
        {
            buttonName.buttonPoint = new PointF((float)(positon & 0x00ffff), (float)(positon >> 16));
            return true;
        }
        /// <summary>
        /// Gives all nine buttons the same rectangle size and sets each one's fixed circle centre,
        /// name and id constant. Call it before ButtonType, whose returned ids come from here.
        /// Always returns true.
        /// </summary>
        public static bool InitialButtonSize(float width, float height)
        {
            SizeF initialButtonSize = new SizeF(width, height);
            ClearContentButton.buttonSize = initialButtonSize;
            ClearContentButton.radiusPoint = new PointF(83.1f, 26.5f);
            ClearContentButton.name = "ClearContentButton";
            ClearContentButton.buttonId = CLEARCONTENTBUTTON;

            SaveUipaintButton.buttonSize = initialButtonSize;
            SaveUipaintButton.radiusPoint = new PointF(63.3f, 63.3f);
            SaveUipaintButton.name = "SaveUipaintButton";
            SaveUipaintButton.buttonId = SAVEUIPAINTBUTTON;

            SwitchUipaintButton.buttonSize = initialButtonSize;
            SwitchUipaintButton.radiusPoint = new PointF(26.4f, 83.5f);
            SwitchUipaintButton.name = "SwitchUipaintButton";
            SwitchUipaintButton.buttonId = SWITCHUIPAINTTBUTTON;

            PreviousButton.buttonSize = initialButtonSize;
            PreviousButton.radiusPoint = new PointF(135.7f, 26.5f);
            PreviousButton.name = "PreviousButton";
            PreviousButton.buttonId = PREVIOUSBUTTON;

            NextButton.buttonSize = initialButtonSize;
            NextButton.radiusPoint = new PointF(26.4f, 135.7f);
            NextButton.name = "NextButton";
            NextButton.buttonId = NEXTBUTTON;

            RedPenButton.buttonSize = initialButtonSize;
            RedPenButton.radiusPoint = new PointF(123.6f, 66f);
            RedPenButton.name = "RedPenButton";
            RedPenButton.buttonId = REDPENBUTTON;

            BluePenButton.buttonSize = initialButtonSize;
            BluePenButton.radiusPoint = new PointF(100f, 100f);
            BluePenButton.name = "BluePenButton";
            BluePenButton.buttonId = BLUEPENBUTTON;

            BlackPenButton.buttonSize = initialButtonSize;
            BlackPenButton.radiusPoint = new PointF(66f, 123.6f);
            BlackPenButton.name = "BlackPenButton";
            BlackPenButton.buttonId = BLACKBUTTON;

            FunctionButton.buttonSize = initialButtonSize;
            FunctionButton.radiusPoint = new PointF(26.4f, 26.4f);
            FunctionButton.name = "FunctionButton";
            FunctionButton.buttonId = FUNCTIONBUTTON;
            return true;
        }
    }
}
