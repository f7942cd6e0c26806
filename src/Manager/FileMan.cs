using System;
using System.IO;
using Calvetix.XB.Epma.Types;

namespace Calvetix.XB.Epma.Manager
{
    /// <summary>
    /// ファイルの置き場所を管理するクラスです。
    /// </summary>
    public static class FileMan
    {
        /// <summary>
        /// 設定フォルダを指定する環境変数の名前です。
        /// 指定がなければ、ユーザーのローカルアプリケーションデータの下の EPMA/Config を使います。
        /// </summary>
        public const string ConfigFolderVariable = "EPMA_CONFIG_DIR";

        /// <summary>
        /// ファイルが存在するかどうかを判定します。
        /// </summary>
        /// <param name="location">置き場所を指定します。</param>
        /// <param name="type">ファイルの種類を指定します。</param>
        /// <param name="path">パスを指定します。</param>
        /// <returns>存在する場合は true を返します。</returns>
        public static bool FileExists(FileLocation location, FileType type, string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(GetFullPath(location, path));
        }

        /// <summary>
        /// 置き場所に応じたファイルのパスを取得します。
        /// FilePath は指定のパスそのもの、System と CommonSetting は設定フォルダの下の
        /// system と common フォルダにある、指定のパスのファイル名です。
        /// </summary>
        internal static string GetFullPath(FileLocation location, string path)
        {
            // Paths are written with Windows separators; this machine's separator is put in their
            // place so that the same paths resolve here.
            string localPath = path.Replace('\\', Path.DirectorySeparatorChar);
            switch (location)
            {
                case FileLocation.System:
                    return Path.Combine(GetConfigFolder(), "system", Path.GetFileName(localPath));
                case FileLocation.CommonSetting:
                    return Path.Combine(GetConfigFolder(), "common", Path.GetFileName(localPath));
                default:
                    return localPath;
            }
        }

        /// <summary>
        /// 設定フォルダを取得します。
        /// </summary>
        private static string GetConfigFolder()
        {
            string folder = Environment.GetEnvironmentVariable(ConfigFolderVariable);
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EPMA", "Config");
            }
            return folder;
        }
    }
}
