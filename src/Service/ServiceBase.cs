using System;

namespace Calvetix.XB.Epma.Service
{
    /// <summary>
    /// サービスの基底クラスです。各サービスのインスタンスは一つで、最初の使用時に作成されます。
    /// </summary>
    /// <typeparam name="T">サービスの型です。</typeparam>
    public abstract class ServiceBase<T> where T : ServiceBase<T>, new()
    {
        /// <summary>
        /// サービスのインスタンスです。
        /// </summary>
        private static readonly Lazy<T> _provider = new Lazy<T>(() => new T());

        /// <summary>
        /// サービスのインスタンスを取得します。
        /// </summary>
        public static T Provider
        {
            get { return _provider.Value; }
        }
    }
}
