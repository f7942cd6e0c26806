/*
 * Supplies fixed English strings for the drawing font, intensity units and table headings through
 * read-only properties, with no culture lookup.
 */
namespace Calvetix.XB.Epma.Properties
{
    /// <summary>
    /// 表示用の文字列リソースです。
    /// </summary>
    public static class Resources
    {
        /// <summary>描画に使うフォント名</summary>
        public static string DrawingFontName
        {
            // DataPHList builds its 9-point drawing font from this family name and uses it to
            // measure the label margin, so the layout depends on the font's metrics.
            get { return "DejaVu Sans"; }
        }

        /// <summary>強度単位：カウント</summary>
        public static string IntensityUnitCounts
        {
            get { return "counts"; }
        }

        /// <summary>強度単位：wt%</summary>
        public static string IntensityUnitWt
        {
            // Two separate unit labels, wt% and mass%, are kept so that each caller can choose the
            // one that applies.
            get { return "wt%"; }
        }

        /// <summary>強度単位：質量</summary>
        public static string IntensityUnitMass
        {
            get { return "mass%"; }
        }

        /// <summary>相の色の見出し</summary>
        public static string PhaseColor
        {
            get { return "Color"; }
        }

        /// <summary>名前の見出し</summary>
        public static string Name
        {
            get { return "Name"; }
        }

        /// <summary>面積比率の見出し</summary>
        public static string PercentageArea
        {
            // The heading carries its unit, so the area column needs no separate unit label.
            get { return "Area (%)"; }
        }

        /// <summary>光学像の名前</summary>
        public static string PropDataOmImage
        {
            get { return "Optical image"; }
        }
    }
}
