// Stands in for Android (Mono.Android) graphics: a canvas that keeps the text drawn on it, which the
// console phone (Host) shows for custom views.
using System.Collections.Generic;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
        }

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color SaddleBrown { get { return new Color(139, 69, 19); } }
    }

    public class Typeface
    {
        public static readonly Typeface SansSerif = new Typeface();
    }

    public class RectF
    {
        public RectF(float left, float top, float right, float bottom)
        {
        }
    }

    public class Paint
    {
        public enum Align
        {
            Left,
            Center,
            Right,
        }

        public Color Color { get; set; }
        public float TextSize { get; set; }
        public Align TextAlign { get; set; }
        public float StrokeWidth { get; set; }

        public Typeface SetTypeface(Typeface typeface)
        {
            return typeface;
        }
    }

    public class Canvas
    {
        internal readonly List<string> Texts = new List<string>();

        /// <summary>
        /// Keeps only the text and drops position and paint, and the rect and line calls below draw
        /// nothing, unlike Android, which paints every call onto its bitmap.
        /// </summary>
        public void DrawText(string text, float x, float y, Paint paint)
        {
            Texts.Add(text);
        }

        public void DrawRect(RectF rect, Paint paint)
        {
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }
}
