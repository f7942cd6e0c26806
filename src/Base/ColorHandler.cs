/*
 * Converts a hue, saturation and value triple into an RGB Color using the six-sector HSV formula,
 * with hue on a 240-step circle of 40 steps per sector.
 */
using System;
using System.Drawing;

namespace Calvetix.XB.Epma.Base
{
    /// <summary>
    /// 色の変換を行うクラスです。
    /// </summary>
    public static class ColorHandler
    {
        /// <summary>
        /// HSV 値を色に変換します。
        /// 色相は 0～240 (0 が赤、80 が緑、160 が青)、彩度と明度は 0～255 で指定します。
        /// </summary>
        /// <param name="h">色相を指定します。</param>
        /// <param name="s">彩度を指定します。</param>
        /// <param name="v">明度を指定します。</param>
        /// <returns>色を返します。</returns>
        public static Color HSVtoColor(int h, int s, int v)
        {
            // Wraps any hue, negative ones included, into 0..239; for example, -40 becomes 200.
            // The result is then scaled to 0..6, so every 40 steps is one sector.
            double hue = ((h % 240 + 240) % 240) / 40.0;
            double sat = s / 255.0;
            double val = v / 255.0;

            int sector = (int)Math.Floor(hue);
            double f = hue - sector;
            double p = val * (1.0 - sat);
            double q = val * (1.0 - sat * f);
            double t = val * (1.0 - sat * (1.0 - f));

            double r, g, b;
            // Example: h 80 with s and v 255 gives hue 2.0, sector 2, f 0, p 0 and t 0, so the
            // color is (0, 255, 0). An s or v above 255 pushes a component past 255, and FromArgb
            // then throws.
            switch (sector)
            {
                case 0: r = val; g = t; b = p; break;
                case 1: r = q; g = val; b = p; break;
                case 2: r = p; g = val; b = t; break;
                case 3: r = p; g = q; b = val; break;
                case 4: r = t; g = p; b = val; break;
                default: r = val; g = p; b = q; break;
            }
            return Color.FromArgb((int)Math.Round(r * 255), (int)Math.Round(g * 255), (int)Math.Round(b * 255));
        }
    }
}
