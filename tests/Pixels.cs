/*
 * Small pixel helpers that let the tests count and classify the colours of a Bitmap.
 */
using System;
using System.Drawing;

namespace PhaseAnalysis.Tests
{
    internal static class Pixels
    {
        /// <summary>Counts the pixels of a rectangle that satisfy a test.</summary>
        public static int Count(Bitmap image, Rectangle area, Func<Color, bool> test)
        {
            int n = 0;
            // The rectangle is clipped to the image, so parts outside are skipped and a rectangle
            // wholly outside gives 0.
            for (int y = Math.Max(0, area.Top); y < Math.Min(image.Height, area.Bottom); y++)
            {
                for (int x = Math.Max(0, area.Left); x < Math.Min(image.Width, area.Right); x++)
                {
                    if (test(image.GetPixel(x, y))) n++;
                }
            }
            return n;
        }

        public static int Count(Bitmap image, Func<Color, bool> test)
        {
            return Count(image, new Rectangle(Point.Empty, image.Size), test);
        }

        public static Func<Color, bool> Is(Color color)
        {
            // Comparing ARGB values makes alpha count and makes a named colour equal to the same
            // value built from numbers, which Color equality would not.
            return c => c.ToArgb() == color.ToArgb();
        }

        /// <summary>A colour of the level scale: neither grey, nor the background.</summary>
        public static bool IsLevelColour(Color c)
        {
            return c.A == 255 && !(c.R == c.G && c.G == c.B);
        }
    }
}
