/*
 * Turns a location, a file type and a path into a DataFile, resolving the path against the
 * location first; an empty path or a required file that is absent gives null instead of an
 * exception.
 */
using System.IO;
using Calvetix.XB.Epma.Data;
using Calvetix.XB.Epma.Manager;
using Calvetix.XB.Epma.Types;

namespace Calvetix.XB.Epma.Service
{
    /// <summary>
    /// データファイルを提供するサービスです。
    /// </summary>
    public class DataService : ServiceBase<DataService>
    {
        /// <summary>
        /// データファイルを作成します。
        /// </summary>
        /// <param name="location">置き場所を指定します。</param>
        /// <param name="type">ファイルの種類を指定します。</param>
        /// <param name="path">パスを指定します。</param>
        /// <param name="mustExist">ファイルが存在しなければならないかどうかを指定します。</param>
        /// <returns>データファイルを返します。作成できない場合は null を返します。</returns>
        public DataFile Create(FileLocation location, FileType type, string path, bool mustExist)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // The path is resolved before the existence check, so a relative path is tested where
            // the location puts it, not against the working folder.
            string fullPath = FileMan.GetFullPath(location, path);
            if (mustExist && !File.Exists(fullPath))
            {
                return null;
            }
            // The resolved full path is stored, not the one passed in; with mustExist false the
            // file may not exist yet.
            return new DataFile(location, type, fullPath);
        }
    }
}
