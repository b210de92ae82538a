/*
 * Draws drag-feedback rectangles by reversibly filling each one with gray on screen. Calling again
 * with the same rectangles restores what was underneath.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GMessageLib
{
	public class GDrawRect
	{
		private GDrawRect()
		{
		}
		
		public static void DrawDragRectangles(System.ValueType[] newRects, int indent)
		{
			if((newRects == null) || (newRects.Length <= 0))
			{
				return;
			}
			for(int i = 0; i < newRects.Length; i++)
			{
				// Each element must box a Rectangle, or this cast throws InvalidCastException.
				ControlPaint.FillReversibleRectangle((System.Drawing.Rectangle)newRects[i], System.Drawing.Color.Gray);
			}
		}
	}
}
