namespace Calvetix.XB.Epma.Types
{
    /// <summary>
    /// ファイルの置き場所です。
    /// </summary>
    public enum FileLocation
    {
        /// <summary>指定されたパスそのもの</summary>
        FilePath,
        /// <summary>システムフォルダ</summary>
        System,
        /// <summary>共通設定フォルダ</summary>
        CommonSetting,
    }

    /// <summary>
    /// ファイルの種類です。
    /// </summary>
    public enum FileType
    {
        /// <summary>測定データファイル</summary>
        Normal,
        /// <summary>相解析ファイル</summary>
        PH,
        /// <summary>画像ファイル</summary>
        BitmapFile,
    }

    /// <summary>
    /// 測定データの種類です。
    /// </summary>
    public enum MeasureDataType
    {
        /// <summary>光学像（モノクロ）</summary>
        MDTYPEOMIMG,
        /// <summary>光学像（カラー）</summary>
        MDTYPEOMCOLORIMG,
    }
}
