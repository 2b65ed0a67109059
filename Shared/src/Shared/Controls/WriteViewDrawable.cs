/*
 * Holds line segments added by WriteView and paints all of them in white, 7 units wide with round
 * caps, each time the GraphicsView redraws. Nothing new appears until the view is invalidated.
 */
using Microsoft.Maui.Graphics;
using System.Collections.Generic;

namespace Shared.Controls
{
    public class LineData
    {
        public float X1;
        public float Y1;
        public float X2;
        public float Y2;
        public LineData(float x1, float y1, float x2, float y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }
    }
    public class WriteViewDrawable : IDrawable
    {
        int count;
        List<LineData> lineDatas = new List<LineData>();
        private ICanvas canvas;

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            this.canvas = canvas;
            canvas.StrokeColor = Colors.White;
            canvas.StrokeSize = 7;
            canvas.StrokeLineCap = LineCap.Round;

            lineDatas.ForEach(o =>
            {
                canvas.DrawLine(o.X1, o.Y1, o.X2, o.Y2);
            });

        }

        /// <summary>
        /// Swaps in an empty list; segments already on screen disappear at the next redraw.
        /// </summary>
        public void ResetLines()
        {
            this.lineDatas = new List<LineData>();
        }

        public void AddLine(float x1, float y1, float x2, float y2)
        {
            this.lineDatas.Add(new LineData(x1, y1, x2, y2));
        }
    }
}
