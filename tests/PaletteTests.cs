/*
 * Checks how Palette builds colour scales and renders them as bitmaps. Create has three forms:
 * bottom, a list of colours and top gives a solid palette of those entries; bottom, two colours
 * and top gives a 256-entry gradient; bottom and top alone give a rainbow. GetBitmap draws the
 * entries between bands for the bottom and top colours. SetColor takes a position from 0 to 1, and
 * Equals compares the mode together with the colours.
 */
using System.Drawing;
using Calvetix.XB.Epma.Data;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class PaletteTests
    {
        [Fact]
        public void SolidPaletteDrawsTheLastColourAtTheTopBetweenTheEndBands()
        {
            using (Palette palette = new Palette())
            {
                palette.Create(Color.Black, new[] { Color.Red, Color.Lime, Color.Blue }, Color.White);
                Assert.True(palette.IsSolid);
                Assert.Equal(3, palette.ColorCount);
                // The bitmap is one pixel larger than asked in each direction: 20 x 300 gives 21 x
                // 301.
                Bitmap bmp = palette.GetBitmap(20, 300);
                Assert.Equal(new Size(21, 301), bmp.Size);
                // The end bands are 3 rows high, so row 1 shows the top colour and row 298 the
                // bottom colour.
                Assert.Equal(3, palette.BitmapOverUnderHeight);
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(10, 1).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(10, 298).ToArgb());
                // The last entry is drawn at the top and the first at the bottom: blue near row
                // 50, lime near 150, red near 250.
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(10, 50).ToArgb());
                Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(10, 150).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(10, 250).ToArgb());
                // A palette one pixel larger is drawn too, not left blank.
                Bitmap larger = palette.GetBitmap(21, 301);
                Assert.Equal(new Size(22, 302), larger.Size);
                Assert.Equal(Color.Blue.ToArgb(), larger.GetPixel(10, 50).ToArgb());

                // The index is reversed to match the drawing: 0.2 is the bottom block, entry 2.
                palette.SetColor(0.2, Color.Yellow);
                // Positions 0 and 1 set the bottom and top end colours, not a palette entry.
                palette.SetColor(0, Color.Gray);
                palette.SetColor(1, Color.Navy);
                Assert.Equal(new[] { Color.Red, Color.Lime, Color.Yellow }, palette.GetColorArray());
                Assert.Equal(Color.Gray, palette.GetBottomColor());
                Assert.Equal(Color.Navy, palette.GetTopColor());
            }
        }

        [Fact]
        public void GradientAndRainbowPalettes()
        {
            using (Palette two = new Palette())
            using (Palette rainbow = new Palette())
            {
                two.Create(Color.Black, Color.Blue, Color.Red, Color.White);
                // A gradient always has 256 entries; here red shows at the top of the bitmap and
                // blue at the bottom.
                Assert.Equal(256, two.ColorCount);
                Bitmap bmp = two.GetBitmap(20, 300);
                Assert.True(bmp.GetPixel(10, 10).R > 200 && bmp.GetPixel(10, 290).B > 200);
                two.SetColor(0.7, Color.Lime);
                // Position 0.7 lands on entry 0 of the gradient's array.
                Assert.Equal(Color.Lime, two.GetColorArray()[0]);

                rainbow.Create(Color.Black, Color.White);
                Assert.True(rainbow.IsRainbow);
                // A width larger than the height lays the rainbow out horizontally, with blue at
                // the left end and red at the right end.
                Bitmap wide = rainbow.GetBitmap(300, 20);
                Assert.Equal(new Size(301, 21), wide.Size);
                Color high = wide.GetPixel(290, 10), low = wide.GetPixel(10, 10);
                Assert.True(high.R > 200 && high.B < 50, high.ToString());
                Assert.True(low.B > 200 && low.R < 50, low.ToString());
                // The rainbow's colours are fixed; only its ends can be set.
                rainbow.SetColor(0.5, Color.Lime);
                rainbow.SetColor(1, Color.Navy);
                Assert.Equal(Color.Navy, rainbow.GetTopColor());
                // A negative width gives null rather than a bitmap.
                Assert.Null(rainbow.GetBitmap(-1, 20));
            }
        }

        [Fact]
        public void PalettesAreEqualWhenTheirModesAndColoursAre()
        {
            Palette a = new Palette(), b = new Palette();
            a.Create(Color.Black, new[] { Color.Red, Color.Blue }, Color.White);
            b.Create(Color.Black, new[] { Color.Red, Color.Blue }, Color.White);
            Assert.True(a.Equals(b));
            // Replacing a single entry is enough to make the two palettes unequal.
            b.SetColor(0.9, Color.Green);
            Assert.False(a.Equals(b));
            b.Create(Color.Black, Color.White);
            // A rainbow never equals a solid palette, even when both share the same end colours.
            Assert.False(a.Equals(b));
            a.Create(Color.Black, Color.White);
            Assert.True(a.Equals(b));
            Assert.False(a.Equals("palette"));
        }
    }
}
