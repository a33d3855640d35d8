/*
 * Tracks one touch contact across successive reports and smooths the path drawn for it. Each Renew
 * shifts the state one step: current values move into the Old fields, the pending New values
 * become current, and the new report is stored as New. It then recomputes Point, ControlPoint and
 * Size as blends of the three, so the drawn stroke runs one report behind the input. Remove makes
 * the last shift without blending. The Generate methods return the squares around the current and
 * the previous position.
 */
using System.Drawing;

namespace Paint
{
	partial class Contact
	{
		/// <summary>
		/// Added to each reported side before it is stored, but only when the result stays
		/// positive: 10 becomes 8, while 2 would give 0 and so stays 2.
		/// </summary>
		private const int SPREAD = -2;
		internal PointF Point;
		internal SizeF Size;
		internal PointF OldPoint;
		internal SizeF OldSize;
		internal PointF NewPoint;
		internal SizeF NewSize;
		internal PointF ControlPoint;

		internal PointF OldControlPoint;
		internal SizeF TrueSize;
		internal int Type = 0;

		internal PointF ActualPoint, ActualOldPoint;
		internal float ActualRadius, ActualOldRadius;

		internal float X
		{
			get { return Point.X; }
			set { Point.X = value; }
		}
		internal float Y
		{
			get { return Point.Y; }
			set { Point.Y = value; }
		}
		internal float Width
		{
			get { return Size.Width; }
			set { Size.Width = value; }
		}
		internal float Height
		{
			get { return Size.Height; }
			set { Size.Height = value; }
		}
		internal float Bord = 1;
		internal int Status = 0; // 0 -work 1 -move 2 -dispose
		internal bool Refresh = false;


		internal Contact(float X, float Y, float Width, float Height)
		{
			Point = new PointF(X, Y);
			Size = new SizeF(Width + SPREAD > 0 ? Width + SPREAD : Width, Height + SPREAD > 0 ? Height + SPREAD : Height);
			TrueSize = new SizeF(Width, Height);
			NewPoint = Point;
			NewSize = Size;
			ControlPoint = Point;
			ActualOldPoint = Point;
			ActualPoint = Point;
			ActualOldRadius = (Width + Height) / 4;
			ActualRadius = ActualOldRadius;
			Refresh = true;
			OldPoint = Point;
			OldSize = Size;
		}
		internal Contact(float X, float Y)
			: this(X, Y, 10f, 10f)
		{
		}

		internal void Renew(float X, float Y)
		{
			Renew(X, Y, 10, 10);
		}

		internal void Renew(float X, float Y, float Width, float Height)
		{
			ActualOldPoint = ActualPoint;
			ActualPoint = new PointF(X, Y);
			ActualOldRadius = ActualRadius;
			// TrueSize still holds the previous report here, so this averages two quarter-sums: a
			// previous 10 by 10 and a new 14 by 14 give (20 + 28) / 8 = 6.
			ActualRadius = (Width + Height + TrueSize.Width + TrueSize.Height) / 8;
			OldPoint = Point;
			OldSize = Size;
			OldControlPoint = ControlPoint;
			Point = NewPoint;
			Size = NewSize;
			NewPoint = new PointF(X, Y);
			NewSize = new SizeF(Width + SPREAD > 0 ? Width + SPREAD : Width, Height + SPREAD > 0 ? Height + SPREAD : Height);
			TrueSize = new SizeF(Width, Height);
			// Adding dControl three times to OldPoint extrapolates a temporary control point along
			// the incoming direction; P1, P2 and P3 are then one-third steps along the three legs
			// and are blended twice more.
			PointF dControl = new PointF(OldPoint.X - OldControlPoint.X, OldPoint.Y - OldControlPoint.Y);
			OldControlPoint = new PointF(OldPoint.X + dControl.X * 3, OldPoint.Y + dControl.Y * 3);
			PointF P1 = new PointF(OldPoint.X * 2 / 3 + OldControlPoint.X / 3, OldPoint.Y * 2 / 3 + OldControlPoint.Y / 3);
			PointF P2 = new PointF(OldControlPoint.X * 2 / 3 + Point.X / 3, OldControlPoint.Y * 2 / 3 + Point.Y / 3);
			PointF P3 = new PointF(Point.X * 2 / 3 + NewPoint.X / 3, Point.Y * 2 / 3 + NewPoint.Y / 3);
			ControlPoint = new PointF(P1.X * 2 / 3 + P2.X / 3, P1.Y * 2 / 3 + P2.Y / 3);
			P1 = new PointF(P2.X * 2 / 3 + P3.X / 3, P2.Y * 2 / 3 + P3.Y / 3);
			Point = new PointF(ControlPoint.X * 2 / 3 + P1.X / 3, ControlPoint.Y * 2 / 3 + P1.Y / 3);
			// The stored OldControlPoint is the previous control point mirrored through OldPoint.
			OldControlPoint = new PointF(OldPoint.X + dControl.X, OldPoint.Y + dControl.Y);
			// The weights 7/12, 1/4 and 1/6 sum to one: sizes 12, 8 and 6 blend to 7 + 2 + 1 = 10.
			Size = new SizeF(OldSize.Width * 7 / 12 + Size.Width / 4 + NewSize.Width / 6, OldSize.Height * 7 / 12 + Size.Height / 4 + NewSize.Height / 6);
			Refresh = true;
			Status = 1;
		}

		internal void Remove()
		{
			OldPoint = Point;
			OldSize = Size;
			OldControlPoint = ControlPoint;
			Point = NewPoint;
			Size = NewSize;
			PointF dControl = new PointF(OldPoint.X - OldControlPoint.X, OldPoint.Y - OldControlPoint.Y);
			dControl.X *= 3;
			dControl.Y *= 3;
			OldControlPoint = new PointF(OldPoint.X + dControl.X, OldPoint.Y + dControl.Y);
			ControlPoint = Point;
			Refresh = true;
			Status = 2;
		}

		internal Rectangle GenerateRectangle()
		{
			// Half side is (W + H) / 4 plus a margin of 2 and full side is (W + H) / 2 + 5,
			// truncated to int; an 8 by 8 size starts 6 up and left and is 13 wide.
			return new Rectangle((int)(Point.X - ((Size.Width + Size.Height) / 4) - 2),
				(int)(Point.Y - ((Size.Width + Size.Height) / 4) - 2),
				(int)((Size.Width + Size.Height) / 2) + 5,
				(int)((Size.Width + Size.Height) / 2) + 5);
		}
		internal Rectangle GenerateOldRectangle()
		{
			return new Rectangle((int)(OldPoint.X - ((OldSize.Width + OldSize.Height) / 4) - 2),
				(int)(OldPoint.Y - ((OldSize.Width + OldSize.Height) / 4) - 2),
				(int)((OldSize.Width + OldSize.Height) / 2) + 5,
				(int)((OldSize.Width + OldSize.Height) / 2) + 5);
		}
     }
}
