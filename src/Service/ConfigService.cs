/*
 * Holds the system environment settings and the element table, both built in the constructor;
 * through ServiceBase, one shared instance is created on the first read of Provider, so the
 * element table is loaded at that moment.
 */
using Calvetix.XB.Epma.Config.ConfigProps;

namespace Calvetix.XB.Epma.Service
{
    /// <summary>
    /// 設定と元素表を提供するサービスです。
    /// </summary>
    public class ConfigService : ServiceBase<ConfigService>
    {
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public ConfigService()
        {
            this.SysEnv = new SysEnvProp();
            this.Elements = ElementTable.Load();
        }

        /// <summary>
        /// システム環境設定を取得します。
        /// </summary>
        public SysEnvProp SysEnv { get; private set; }

        /// <summary>
        /// 元素表を取得します。
        /// </summary>
        public ElementTable Elements { get; private set; }
    }
}
