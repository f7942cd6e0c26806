/*
 * Builds and caches a palette bitmap that shows a colour scale with an over band at one end and an
 * under band at the other. One of the three Create overloads selects solid blocks, a two-colour
 * gradient or a fixed rainbow. GetBitmap draws the scale together with tick marks and an outline,
 * and reuses the cached bitmap while the size is unchanged. Create and SetColor clear the cache so
 * that the next GetBitmap redraws. Equals compares colours and mode, and GetHashCode is constant
 * so that equal palettes always share a hash.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Calvetix.XB.Epma.Data
{
    /// <summary>
    /// パレットを扱うクラス
    /// </summary>
    public class Palette : IDisposable
    {
	    private Bitmap bmp = null;			// パレット用ビットマップデータ
	    /// <summary>
	    /// Set by each GetBitmap draw to 1% of the bitmap's long side; it is 0 until the first
	    /// draw.
	    /// </summary>
	    private int overUnderHeight = 0;				// ビットマップ上下の極値領域の高さ

	    private Color ClrOver;				// 極値上の色
	    private Color ClrUnder;				// 極値下の色
	    private bool bRainbow;			// レインボー色指定/２色指定
	    /// <summary>
	    /// The rainbow Create leaves this unchanged. The two-colour Create stores the bottom colour
	    /// at 0 and the top colour at 1.
	    /// </summary>
	    private Color[] arrColors = null;	// レインボー時の色列
	    private bool bSolid;			// ベタ塗り指定

        /// <summary>
        /// パレット作成(ベタ塗り)
        /// </summary>
        /// <param name="under">極値の色(最小)</param>
        /// <param name="colors">ベタ塗り色配列</param>
        /// <param name="over">極値の色(最大)</param>
	    public void Create( Color under, Color[] colors, Color over )
	    {
		    // Stores the caller's array itself, so later SetColor calls change that array as well.
		    arrColors = colors;

		    ClrOver = over;
		    ClrUnder = under;
		    bmp = null;				// the next GetBitmap draws it again

		    bRainbow = false;
		    bSolid = true;
	    }

        /// <summary>
        /// パレット作成(２色グラデーション)
        /// </summary>
        /// <param name="under">極値の色(最小)</param>
        /// <param name="bottom">最小～最大の色(最小)</param>
        /// <param name="top">最小～最大の色(最大)</param>
        /// <param name="over">極値の色(最大)</param>
        public void Create( Color under, Color bottom, Color top, Color over )
	    {
		    arrColors = new Color[2];
		    arrColors[0] = bottom;
		    arrColors[1] = top;

		    ClrOver = over;
		    ClrUnder = under;
		    bmp = null;				// the next GetBitmap draws it again

		    bRainbow = false;
		    bSolid = false;
	    }

        /// <summary>
        /// パレット作成(レインボー)
        /// </summary>
        /// <param name="under">極値の色(最小)</param>
        /// <param name="over">極値の色(最大)</param>
        public void Create( Color under, Color over )
	    {
		    ClrOver = over;
		    ClrUnder = under;
		    bmp = null;				// the next GetBitmap draws it again

		    bRainbow = true;
		    bSolid = false;
	    }

        /// <summary>
        /// IDisposable メソッド
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if(disposing && bmp != null)
            {
                bmp.Dispose();
            }
        }

        /// <summary>
        /// パレットのビットマップを取得
        /// </summary>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <returns>ビットマップデータ</returns>
	    public Bitmap GetBitmap( int width, int height )
	    {
		    // Returns the cached bitmap when it was made for the same size. Any other size
		    // disposes the cached bitmap and draws a new one, one pixel larger each way so the
		    // outline at width and height fits.
		    if( width < 0 || height < 0 ) return null;

            if (bmp != null)
            {
                if (bmp.Width == width+1 && bmp.Height == height+1)
                {
                    return bmp;
                }
                else
                {
                    Dispose();
                }
            }

		    // 新しいビットマップに描画
		    bmp = new Bitmap( width+1, height+1 );
		    Graphics g = Graphics.FromImage( bmp );

		    // Wide requests are drawn as a vertical scale and rotated 90 degrees. After the swap,
		    // height is the long side, and the translation keeps the rotated drawing inside the
		    // bitmap.
		    if( height < width )
		    {
			    int wk = height;
			    height = width;
			    width = wk;

			    // 90度回転
                g.TranslateTransform(height, 0);
                g.RotateTransform(90);
		    }

		    // 極値領域の高さを大まかに算出
		    overUnderHeight = (int)(0.01*height);
		    RectangleF rcTop = new RectangleF( 0, 0, width, (overUnderHeight+1) );
		    RectangleF rcBtm = new RectangleF( 0, (height-overUnderHeight-1), width, (overUnderHeight+1) );

		    if( bSolid )
		    {
			    DrawSolid( g, width, height );
		    }
            else
		    {
			    DrawRainbow( g, width, height );
		    }

		    Brush brush;
		    using (brush = new SolidBrush(ClrUnder))
		    {
            g.FillRectangle( brush, rcBtm );
		    }
            using (brush = new SolidBrush(ClrOver))
            {
		    g.FillRectangle( brush, rcTop );
            }

		    // Tick marks are a tenth of the short side, at least one pixel long, and are drawn in
		    // from both edges.
		    int len = width/10;
		    if( len < 1 ) len = 1;

		    // 極値領域のブロックライン
            Pen pen;
            using (pen = new Pen(Color.Black, 1))
            {
		    g.DrawLine( pen, rcTop.X, rcTop.Bottom, rcTop.X + len, rcTop.Bottom );
		    g.DrawLine( pen, rcTop.X + rcTop.Width - len, rcTop.Bottom, rcTop.X + rcTop.Width, rcTop.Bottom );
		    g.DrawLine( pen, rcBtm.X, rcBtm.Top, rcBtm.X + len, rcBtm.Top );
		    g.DrawLine( pen, rcBtm.X + rcBtm.Width - len, rcBtm.Top, rcBtm.X + rcBtm.Width, rcBtm.Top );
            }

		    // Gradient palettes get 16 tick divisions. With height 300 and overUnderHeight 3, tick 1 sits at
		    // 294 * 1 / 16 = 18, drawn at y 21.
		    int nColorCount = 16;
		    // A solid palette ticks each block boundary. Gradients use 16 divisions. Solid
		    // palettes with at most two blocks go to the else branch and draw no boundary ticks.
		    if( bSolid ) nColorCount = arrColors.Length;
		    // ブロックの境界線
		    if( 2 < nColorCount )
		    {
			    for( int i=1; i<=nColorCount-1; i++ )
			    {
				    int ry;
				    if( bSolid )
				    {
					    ry = BlockEndPoint( i, height );
				    }
				    else
				    {
					    ry = (int)(i*1.0/nColorCount*(height-2*overUnderHeight));	
				    }
                    using (pen = new Pen(Color.Black, 1))
                    { 
					    g.DrawLine( pen, 0, ry + overUnderHeight, len, ry + overUnderHeight );
					    g.DrawLine( pen, width, ry + overUnderHeight, width-len, ry + overUnderHeight );
                    }
			    }
		    }
		    else
		    {
			    // When the first colour matches the over colour, the under band's lower edge is
			    // drawn again in that colour.
			    if( arrColors[0].ToArgb().Equals( ClrOver.ToArgb() ) )
			    {
                    using (pen = new Pen(ClrOver, 1))
                    {
				    g.DrawLine( pen, rcBtm.X, rcBtm.Bottom, rcBtm.X + len, rcBtm.Bottom );
				    g.DrawLine( pen, rcBtm.X + rcBtm.Width - len, rcBtm.Bottom, rcBtm.X + rcBtm.Width, rcBtm.Bottom );
                    }
			    }
		    }

		    // 上下左右の外枠線
            using (pen = new Pen(Color.Black, 1))
            {
		    g.DrawRectangle( pen, 0, 0, width, height );
            }
		    g.Dispose();

		    return bmp;
	    }

        /// <summary>
        /// ビットマップ上下の極値領域の高さを取得
        /// </summary>
        /// <returns>極値領域の高さ</returns>
	    public int BitmapOverUnderHeight
	    {
		    get { return overUnderHeight; }
	    }

        #region プライベートメソッド
        /// <summary>
        /// Block boundary within the area between the end bands. For example, 4 colours, height 300
        /// and overUnderHeight 3 put the end of block 1 at 294 * 1 / 4 = 73.
        /// </summary>
        private int BlockEndPoint(int nBlock, int height)
	    {
		    return nBlock*(height-2*overUnderHeight)/arrColors.Length;
	    }

        private void DrawSolid(Graphics g, int width, int height)
	    {
		    if( 0 < width && 0 < height )
		    {
			    for( int i=0; i<arrColors.Length; i++ )
			    {
				    // Blocks are filled from the top using the array from its last entry to its
				    // first, so element 0 ends up in the bottom block.
				    Rectangle rt = new Rectangle( 0, BlockEndPoint( i, height )+overUnderHeight, width, BlockEndPoint( i+1, height )+overUnderHeight );
				    SolidBrush b = new SolidBrush( arrColors[arrColors.Length-i-1] );
				    g.FillRectangle( b, rt );
				    b.Dispose();
			    }
		    }
	    }
        private void DrawRainbow(Graphics g, int width, int height)
        {
            if (0 < width && 0 < height)
            {
                RectangleF rect = new RectangleF(0, overUnderHeight, width, height - 2 * overUnderHeight);
                // A vertical linear gradient puts its first colour at the top; here the over
                // colour is at the top and the under colour at the bottom.
                LinearGradientBrush brush = new LinearGradientBrush(rect, ClrOver, ClrUnder, LinearGradientMode.Vertical);
                if (bRainbow)
                {
                    ColorBlend cb = new ColorBlend();
                    // The rainbow runs from red at the top through yellow, green and cyan to blue
                    // at the bottom.
                    cb.Colors = new Color[] { Color.FromArgb(255, 0, 0), Color.FromArgb(255, 255, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 255, 255), Color.FromArgb(0, 0, 255) };
                    cb.Positions = new float[] { 0.0f, 0.25f, 0.50f, 0.75f, 1f };
                    brush.InterpolationColors = cb;
                    brush.GammaCorrection = true;
                    g.FillRectangle(brush, rect);
                }
                else
                {
                    brush.Dispose();
                    // The two-colour gradient runs from element 1 at the top to element 0 at the
                    // bottom.
                    brush = new LinearGradientBrush(rect, arrColors[1], arrColors[0], LinearGradientMode.Vertical);
                    g.FillRectangle(brush, rect);
                }
                brush.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// パレットのプロパティ変更
        /// </summary>
        /// <param name="percent">変更する割合</param>
        /// <param name="newColor">変更する色</param>
	    public void SetColor( double percent, Color newColor )
	    {
		    // Maps a fraction of the scale to the colour it replaces. Zero or less sets the under
		    // colour, and 1 or more sets the over colour. Values in between set a block, a
		    // gradient end, or nothing for a rainbow.
		    if( percent <= 0 )
		    {
			    ClrUnder = newColor;
		    }
		    else if( 1 <= percent )
		    {
			    ClrOver = newColor;
		    }
            else if(bSolid)
		    {
			    // Reverses the block index because blocks are drawn from the array's end; with
			    // four colours, percent 0.3 gives 1 and then index 2.
			    int index = (int)Math.Truncate( arrColors.Length*percent );
			    if( index == arrColors.Length ) index--;
			    index = arrColors.Length-index-1;	// ビットマップ描画する時に180度回転させるので
			    // A two-block solid palette always gets the new colour in both blocks.
			    if( arrColors.Length == 2 )
			    {
				    arrColors[0] = newColor;
				    arrColors[1] = newColor;
			    }
			    else
			    {
				    arrColors[index] = newColor;
			    }
		    }
		    else if( bRainbow )
		    {
			    // The rainbow's colours are fixed; it has no colour array to change.
		    }
		    else if( 0.5 <= percent )
		    {
			    // In a two-colour gradient, a fraction of 0.5 or more replaces element 0; a lower
			    // fraction replaces element 1.
			    arrColors[0] = newColor;
		    }
		    else
		    {
			    arrColors[1] = newColor;
		    }
		    // Clears the cache so the next GetBitmap redraws with the new colour.
		    bmp = null;
	    }

        /// <summary>
        /// レインボー色を返すか
        /// </summary>
	    public bool IsRainbow
	    {
		    get { return bRainbow; }
	    }

        /// <summary>
        /// ベタ塗りかを返すか
        /// </summary>
	    public bool IsSolid
	    {
		    get { return bSolid; }
	    }

	    /// <summary>
	    /// ベタ塗りの時は分割数を、レインボーの時は 256 を返す
	    /// </summary>
	    public int ColorCount
	    {
		    get
		    {
			    // Both gradient kinds report 256.
			    if( IsSolid ) return this.arrColors.Length;
			    return 256;
		    }
	    }

        /// <summary>
        /// パレットが同じかを返すか
        /// </summary>
        /// <param name="obj">Paleteテ型のinstance</param>
        /// <returns></returns>
	    public override bool Equals(object obj)
	    {
		    Palette target = obj as Palette;
		    if (target == null)
		    {
			    return false;
		    }

		    // color props
		    if( this.ClrOver != target.ClrOver ) return false;
		    if( this.ClrUnder != target.ClrUnder ) return false;
		    if( this.bRainbow != target.bRainbow ) return false;
		    if( this.bSolid != target.bSolid ) return false;
		    // Colour arrays are compared only for non-rainbow palettes, after the counts match.
		    if( this.IsRainbow == false )
		    {
			    if( this.ColorCount != target.ColorCount ) return false;
			    for(int i=0;i<target.arrColors.Length;i++)
			    {
				    if( this.arrColors[i] != target.arrColors[i] ) return false;
			    }
		    }

		    return true;
	    }

        /// <summary>
        /// パレットの色配列取得メソッド
        /// </summary>
        /// <returns>色配列</returns>
        public Color[] GetColorArray()
        {
            return arrColors;
        }

        /// <summary>
        /// パレットの色でもっとも大きい値を表す色を返すメソッド
        /// </summary>
        /// <returns></returns>
        public Color GetTopColor()
        {
            return ClrOver; 
        }

        /// <summary>
        /// パレットの色でもっとも小さい値を表す色を返すメソッド
        /// </summary>
        /// <returns></returns>
        public Color GetBottomColor()
        {
            return ClrUnder;
        }

        /// <summary>
        /// コードのハッシュカを生成
        /// </summary>
        /// <returns>コードのハッシュカ</returns>
        public override int GetHashCode()
        {
            // A constant hash agrees with Equals while the colours change through SetColor.
            return 0;
        }
    }
}
